/*
 * Walks the built-in key/value table in row order and compares each key's current appSettings
 * value with its expected value. The first mismatch is logged and ends the check with false. True
 * comes back only when every row matches.
 */
using System.Configuration;

namespace PdfSigner
{
    /// <summary>
    /// 关键配置项检查：程序启动时检查关键配置项是否仍为随程序发布的初始值。
    /// 关键配置项是决定服务器判定和校验的配置：各服务器地址、服务器签名公钥、打印授权和签章/打印前验章开关。
    /// 任何一项缺失或被修改，SettingsValidate 返回 false，程序拒绝启动。
    /// </summary>
    public class HxAppKeySettings
    {
        // 关键配置项及其初始值(与发布的 PdfSigner.exe.config 中的值一致)
        private static readonly string[,] m_KeySettings = new string[,]
        {
            { "SealSvr", "http://127.0.0.1:18080" },
            { "sealAuthorize_server", "http://127.0.0.1:18080" },
            { "QRSealSvr", "http://127.0.0.1:18080" },
            { "SaveEvidence_server", "http://127.0.0.1:18080" },
            { "ssosvr", "http://127.0.0.1:18080" },
            { "svrpubkey-sign", "2D9DA168C3838C19DB211485BC2CF4E87697FFF2CAD8421FF68A4849CAB5636DE142DDE7D21D47FEE6DFE9B2F66CEB9917796566FD1BA91D976BD1629A244816" },
            { "AuthPrint", "1" },
            { "alwaysseal", "0" },
            { "alwaysprint", "0" },
        };

        public static bool SettingsValidate()
        {
            // GetLength(0) is the number of rows; column 0 holds the key and column 1 the expected
            // value.
            for (int i = 0; i < m_KeySettings.GetLength(0); i++)
            {
                string strKey = m_KeySettings[i, 0];
                string strValue = ConfigurationManager.AppSettings[strKey];
                // A missing key reads as null, which never equals a table value, so a removed
                // entry fails just like an edited one; the string comparison is ordinal and
                // case-sensitive.
                if (strValue != m_KeySettings[i, 1])
                {
                    // Only the first differing key is logged, because the rows after it are not
                    // checked.
                    Program.WriteLogFile("关键配置项被修改:" + strKey, Program.LogLevel.SimpleLog);
                    return false;
                }
            }
            return true;
        }
    }
}
