/*
 * Static helpers: a digit check for strings longer than int can hold, and BinaryFormatter
 * round-trips for any object or a string-keyed dictionary, each through a MemoryStream.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace PdfSigner
{
    public class Utilities
    {
        /// <summary>
        /// Returns true when every 8-character chunk parses as an int; null or empty input throws
        /// inside the try and gives false. Eight digits (at most 99999999) always fit in an int.
        /// </summary>
        public static bool IsNumeric(string number)
        {
            try
            {
                // 大于8位的字符串，则分段做 parse，如果期间有失败，则抛异常，说明不是数值
                if(number.Length > 8)
                {
                    // For "123456789012" (12 chars) the chunks are "12345678" and "9012"; a letter
                    // in either makes int.Parse throw, so the result is false.
                    for(int i=0; i*8<number.Length; i++)
                    {
                        int len = number.Length - i*8;
                        len = (len >= 8) ? 8 : len;
                        string subNumber = number.Substring(i*8, len);
                        int.Parse(subNumber);
                    }
                }
                else
                {
                    int.Parse(number);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Null gives null; otherwise the stream is rewound to position 0 and its whole length
        /// copied into a new array.
        /// </summary>
        public static byte[] SerializeObject(object obj)
        {
            if (obj == null)
                return null;

            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            // 将对象序列化到流中
            formatter.Serialize(memoryStream, obj);

            memoryStream.Position = 0;

            byte[] b = new byte[memoryStream.Length];
            memoryStream.Read(b, 0, b.Length);

            memoryStream.Close();
            return b;
        }

        /// <summary>
        /// Null gives null; otherwise reads back one object written by SerializeObject.
        /// </summary>
        public static object DeserializeObject(byte[] bytes)
        {
            object obj = null;
            if (bytes == null)
                return obj;

            MemoryStream memoryStream = new MemoryStream(bytes);
            memoryStream.Position = 0;
            BinaryFormatter formatter = new BinaryFormatter();
            obj = formatter.Deserialize(memoryStream);
            memoryStream.Close();

            return obj;
        }

        /// <summary>
        /// An empty dictionary gives null, so DeserializeDic of that result returns null rather
        /// than an empty dictionary.
        /// </summary>
        public static byte[] SerializeDic(Dictionary<string, object> dic)
        {
            if (dic.Count == 0)
                return null;

            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            // 将对象序列化到流中
            formatter.Serialize(memoryStream, dic);

            memoryStream.Position = 0;

            byte[] b = new byte[memoryStream.Length];
            memoryStream.Read(b, 0, b.Length);

            return b;
        }

        public static Dictionary<string, object> DeserializeDic(byte[] bytes)
        {
            Dictionary<string, object> dic = null;
            if (bytes == null)
                return dic;

            MemoryStream memoryStream = new MemoryStream(bytes);
            memoryStream.Position = 0;
            BinaryFormatter formatter = new BinaryFormatter();
            dic = (Dictionary<string, object>)formatter.Deserialize(memoryStream);

            return dic;
        }
    }
}
