/*
 * Binds the single Pdf2Image export of Hx_Pdf2Image.dll, which takes byte-array paths, a
 * zero-based page, a zoom and a rotation.
 */
using System;
using System.Runtime.InteropServices;

namespace MupdfSharp2
{
	/// <summary>
	/// 对外部方法的引用
	/// 加上有关联的结构和数据类型
	/// </summary>
    public class Pdf2ImageNativeMethods
    {
        const string DLL = "Hx_Pdf2Image.dll";
        //将pdf指定页(从0开始)转换为图像文件
		[DllImport(DLL,EntryPoint="Pdf2Image")]
        public extern static int Pdf2Image(Byte[] pbFilepath,Byte[] pbImagePath,Int32 page_number,float zoom,float rotate);	
    }
}
