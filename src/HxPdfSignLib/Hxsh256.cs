/*
 * Hashes a string with SHA-256 over its UTF-8 bytes and returns the hash as hex text.
 */
using System;
using System.Text;
using System.Security.Cryptography;
namespace HxPdfSignLib
{
    class Hxsh256
    {
        public static string ByteArrayToHexString(byte[] data, bool toLowerCase = true)
        {
            // BitConverter gives dash-separated upper-case pairs, e.g. {0xAB, 0x01} becomes
            // "AB-01", which becomes "ab01" by default.
            string result = BitConverter.ToString(data).Replace("-", string.Empty);
            return toLowerCase ? result.ToLower() : result.ToUpper();
        }
        public static string Sha256Hex(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(bytes);
                // A SHA-256 hash is 32 bytes, so this always returns 64 lower-case hex characters.
                return ByteArrayToHexString(hash);
            }
        }

    }
}
