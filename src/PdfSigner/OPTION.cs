/*
 * Plain container of integer option switches; every field starts at 0 except nMessageBox, which
 * starts at 1, and nothing here reads or checks their values.
 */
namespace PdfSigner
{
    public class OPTION
    {
        public int nChangeSealFlag;
        public int nAutoCoverSeal;
        public int nLockDocument;
        public int nSameSealEnable;
        public int nAddSealEnable;
        public int nDeleteSealEnable;
        public int nDownLoadEnable;        
        public int nPictureHint;
        public int nSignType;
        public int nExpiredEnableSign;
        public int nSealOnlyFromMemory;
        public int nHasQiFengSeal;
        public int nPrintQiFengSeal;
        public int nUploadSealEnable = 0;
        //增加控件是否出消息框的参数
        public int nMessageBox = 1;
      
    }
}
