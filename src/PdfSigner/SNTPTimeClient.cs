/*
 * Asks a time server for its clock over UDP. Connect builds a client request, sends it, checks the
 * reply's length and mode, and keeps the first 48 bytes in m_SNTPData. ReceiveTimestamp then
 * decodes the timestamp at byte 32 of that buffer, so it is meaningful only after Connect has
 * succeeded.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace PdfSigner
{
    /// <summary>
    /// SNTP 客户端(RFC 4330)：向时间服务器发送一个 48 字节的客户端请求，取应答中的服务器接收时间戳。
    /// </summary>
    public class SNTPTimeClient
    {
        private const int SNTPDataLength = 48;

        private readonly string m_strHost;
        private readonly int m_iPort;
        private byte[] m_SNTPData = new byte[SNTPDataLength];

        public SNTPTimeClient(string host, string port)
        {
            m_strHost = host;
            // int.Parse throws on a non-numeric port, so a bad port fails here rather than in
            // Connect.
            m_iPort = int.Parse(port);
        }

        /// <summary>
        /// 服务器收到请求的时间(本地时间)
        /// </summary>
        public DateTime ReceiveTimestamp
        {
            get { return ComputeDate(32).ToLocalTime(); }
        }

        public void Connect()
        {
            byte[] request = new byte[SNTPDataLength];
            // LI = 0, VN = 3, Mode = 3 (client)
            request[0] = 0x1B;
            // 请求的发送时间戳写入第 40 字节起
            SetDate(request, 40, DateTime.UtcNow);
            using (UdpClient client = new UdpClient())
            {
                // With a five-second receive timeout, Receive throws a SocketException instead of
                // blocking when no reply arrives.
                client.Client.ReceiveTimeout = 5000;
                client.Connect(m_strHost, m_iPort);
                client.Send(request, request.Length);
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] reply = client.Receive(ref remote);
                // 应答至少 48 字节，且模式为服务器(4)或广播(5)
                int mode = reply.Length > 0 ? reply[0] & 0x7 : 0;
                // Mode is the low three bits of byte 0. For example, a first byte of 0x24 gives
                // mode 4 and is accepted, while a short reply or any other mode throws.
                if (reply.Length < SNTPDataLength || (mode != 4 && mode != 5))
                    throw new Exception("SNTP应答无效");
                // Only the first 48 bytes are kept, so anything after the fixed header is dropped.
                Array.Copy(reply, m_SNTPData, SNTPDataLength);
            }
        }

        private DateTime ComputeDate(int offset)
        {
            ulong seconds = 0, fraction = 0;
            // Each timestamp is a big-endian 32-bit count of seconds since 1900 UTC, followed by a
            // 32-bit binary fraction of a second.
            for (int i = 0; i < 4; i++)
                seconds = (seconds << 8) | m_SNTPData[offset + i];
            for (int i = 4; i < 8; i++)
                fraction = (fraction << 8) | m_SNTPData[offset + i];
            // The fraction is in units of 1/2^32 second. For example, 0x80000000 gives 2147483648
            // × 1000 / 4294967296 = 500 ms.
            double ms = fraction * 1000.0 / 0x100000000L;
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).AddMilliseconds(ms);
        }

        private static void SetDate(byte[] data, int offset, DateTime utc)
        {
            TimeSpan span = utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            ulong seconds = (ulong)span.TotalSeconds;
            ulong fraction = (ulong)((span.TotalMilliseconds - seconds * 1000.0) * 0x100000000L / 1000.0);
            // Writes bytes low to high from the end backwards, giving big-endian order. For
            // example, seconds 0x01020304 becomes bytes 01 02 03 04.
            for (int i = 3; i >= 0; i--) { data[offset + i] = (byte)(seconds & 0xFF); seconds >>= 8; }
            for (int i = 7; i >= 4; i--) { data[offset + i] = (byte)(fraction & 0xFF); fraction >>= 8; }
        }
    }
}
