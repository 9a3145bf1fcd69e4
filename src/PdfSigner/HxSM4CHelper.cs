using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;


namespace PdfSigner
{
    /// <summary>
    /// Wraps the native sm4c.dll SM4 routines with PKCS7 padding and Base64 ciphertext; keys are 16
    /// bytes.
    /// </summary>
    class HxSM4CHelper
    {
        public const int SM4_ENCRYPT = 1;
        public const int SM4_DECRYPT = 0;

        /// <summary>
        /// Layout must match the native context: an int mode, then 32 inline round keys held in a
        /// fixed buffer.
        /// </summary>
        public unsafe struct sm4_context
        {
            public int mode;   //1 表示加密, 0 表示解密. 
            public fixed UInt32 sk[32];   //轮密钥 
        }

        [DllImport("sm4c.dll")]
        public static extern void sm4_setkey_enc(ref sm4_context ctx, byte[] key);

        /** 设置SM4解密所用的轮密钥，解密密钥和加密密钥使用相同的密钥
         * \param ctx   SM4上下文
         * \param key   密钥 
         */
        [DllImport("sm4c.dll")]
        public static extern void sm4_setkey_dec(ref sm4_context ctx, byte[] key);

        /** SM4-ECB块加密/解密
         * \param ctx     SM4上下文 
         * \param mode    加密/解密  SM4_ENCRYPT/SM4_DECRYPT
         * \param length  明文/密文的字节长度 
         * \param input   明文/密文， 长度是16字节的整数倍         
         * \param output  明文/密文，长度是16字节的整数倍
         */
        [DllImport("sm4c.dll")]
        public static extern void sm4_crypt_ecb(ref sm4_context ctx, int mode, int length, byte[] input, byte[] output);

        /** SM4-CBC块加密/解密
         * \param ctx     SM4上下文 
         * \param mode    加密/解密  SM4_ENCRYPT/SM4_DECRYPT
         * \param length  明文/密文的字节长度 
         * \param iv      IV参数,长度是固定的16字节
         * \param input   明文/密文， 长度是16字节的整数倍         
         * \param output  明文/密文，长度是16字节的整数倍
         */
        [DllImport("sm4c.dll")]
        public static extern void sm4_crypt_cbc(ref sm4_context ctx, int mode, int length, byte[] iv, byte[] input, byte[] output);
        /// <summary>
        /// 根据PKCS7 填充数据
        /// </summary>
        /// <param name="input">输入数据</param>
        /// <param name="mode">加密还是解密</param>
        /// <returns>返回原始数据或补位数据</returns>
        public static byte[] SM4_Padding(byte[] input, int mode)  //输出字节长度是16字节整数倍，过长时要分组输入  
        {
            if (input == null)
                return null;

            byte[] output = null;

            if (mode == SM4_ENCRYPT)
            {
                // Always pads 1 to 16 bytes, e.g. 20 bytes gives 12 and a 32-byte result; 16 bytes
                // gains a full block of value 16.
                int padValue = 16-input.Length % 16;

                output = new byte[input.Length+padValue];

                Array.Copy(input, 0, output, 0, input.Length);

                for (int i=0;i<padValue;i++)
                {
                    output[input.Length+i] = (byte)padValue;
                }
            }
            else
            {
                // The last byte is taken as the pad length; empty input, or a value above the
                // length, throws.
                int padValue=input[input.Length-1];

                output = new byte[input.Length - padValue];
                Array.Copy(input, 0, output, 0, input.Length - padValue);
            }

            return output;
               
        }

        /// <summary>
        /// 生成SM4 密钥
        /// </summary>
        /// <returns>返回生成的随机密钥</returns>
        public static byte[] GenSM4Key()
        {
            // 128-bit key from the system cryptographic random generator.
            byte[] b = new byte[16]; 
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(b);
            }

            return b;
        }
        /// <summary>
        /// 使用ECB模式进行加密
        /// </summary>
        /// <param name="key">加密密钥，必须为16个字节</param>
        /// <param name="data">需要加密的数据</param>
        /// <returns>返回加密后的字符串</returns>
        public static string EncryptPaddingECB(byte[] key, byte[] data)
        {
            sm4_context ctx = new sm4_context();

            // Padding makes the length a multiple of 16, as sm4_crypt_ecb requires; null data
            // fails at encrData.Length.
            byte[] encrData =SM4_Padding(data,SM4_ENCRYPT);

            byte[] outData = new byte[encrData.Length];

            sm4_setkey_enc(ref ctx, key);

            sm4_crypt_ecb(ref ctx, SM4_ENCRYPT, encrData.Length, encrData, outData);

           return Convert.ToBase64String(outData);

        }
        /// <summary>
        /// 使用ECB模式进行解密
        /// </summary>
        /// <param name="key">解密密钥，必须与加密密钥一致</param>
        /// <param name="encdata">密文，使用Base64编码</param>
        /// <returns>返回解密后的明文</returns>
        public static byte[] DecryptPaddingECB(byte[] key, string encdata)
        {
            // The decoded ciphertext length must be a multiple of 16 for the native call.
            byte[] encrData = Convert.FromBase64String(encdata);

            byte[] data = new byte[encrData.Length];

            sm4_context ctx = new sm4_context();

            sm4_setkey_dec(ref ctx, key);

            sm4_crypt_ecb(ref ctx, SM4_DECRYPT, encrData.Length, encrData, data);

             // Padding is stripped only after decryption; a wrong key leaves a meaningless final
             // byte here.
             data =SM4_Padding(data, SM4_DECRYPT);


            return data;
        }
    }

}
