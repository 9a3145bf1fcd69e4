// Stand-in for agsXMPP's XmppConnection / XmppClientConnection (the agsXMPP library is not available): a plain XMPP client over TCP.
using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using agsXMPP.protocol.client;
using agsXMPP.Sasl;

namespace agsXMPP
{
    public delegate void ObjectHandler(object sender);

    public delegate void ErrorHandler(object sender, Exception ex);

    public class XmppConnection
    {
        /// <summary>The XMPP domain, also the host connected to.</summary>
        public string Server { get; set; }

        public int Port { get; set; } = 5222;

        /// <summary>Kept for the callers; no SRV lookup is made, the connection always goes to Server:Port.</summary>
        public bool AutoResolveConnectServer { get; set; } = true;

        public event ErrorHandler OnError;

        protected void RaiseError(Exception ex)
        {
            OnError?.Invoke(this, ex);
        }
    }

    /// <summary>
    /// Open() starts a thread that connects to Server:Port, opens the stream, authenticates with
    /// SASL PLAIN (no TLS), binds Resource, starts a session and raises OnLogin; then it sends the
    /// roster and agents requests and the initial presence as the Auto* flags say, and raises
    /// OnMessage for every message stanza until the stream ends. Failures go to OnError.
    /// </summary>
    public class XmppClientConnection : XmppConnection
    {
        private static readonly XNamespace NsClient = "jabber:client";
        private static readonly XNamespace NsStream = "http://etherx.jabber.org/streams";
        private static readonly XNamespace NsSasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        private static readonly XNamespace NsSession = "urn:ietf:params:xml:ns:xmpp-session";

        private Session m_Session;

        public string Username { get; set; }
        public string Password { get; set; }
        public string Resource { get; set; }
        public bool AutoAgents { get; set; } = true;
        public bool AutoPresence { get; set; } = true;
        public bool AutoRoster { get; set; } = true;

        public event MessageHandler OnMessage;
        public event ObjectHandler OnLogin;
        public event SaslEventHandler OnSaslStart;

        /// <summary>Opening again drops the connection opened before.</summary>
        public void Open()
        {
            if (m_Session != null)
                m_Session.Drop();
            m_Session = new Session(this);
            Thread t = new Thread(m_Session.Run);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>One TCP connection and its XMPP stream, run on its own thread.</summary>
        private class Session
        {
            private readonly XmppClientConnection m_Con;
            private TcpClient m_Client;
            private Stream m_Stream;
            private XmlReader m_Reader;
            private volatile bool m_Dropped;

            public Session(XmppClientConnection con)
            {
                m_Con = con;
            }

            public void Drop()
            {
                m_Dropped = true;
                if (m_Client != null)
                    m_Client.Close();
            }

            public void Run()
            {
                XmppClientConnection c = m_Con;
                try
                {
                    m_Client = new TcpClient(c.Server, c.Port);
                    m_Stream = m_Client.GetStream();

                    XElement features = OpenStream();
                    if (features.Element(NsSasl + "mechanisms") == null)
                        throw new IOException("the server offers no SASL mechanisms");
                    c.OnSaslStart?.Invoke(c, new SaslEventArgs());
                    string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + c.Username + "\0" + c.Password));
                    Send("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + plain + "</auth>");
                    XElement answer = ReadElement();
                    if (answer == null || answer.Name != NsSasl + "success")
                        throw new IOException("SASL PLAIN authentication failed: " + (answer == null ? "stream closed" : answer.ToString()));

                    features = OpenStream();
                    XElement bound = Query("bind_1", "<iq type='set' id='bind_1'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>"
                        + SecurityElement.Escape(c.Resource ?? "") + "</resource></bind></iq>");
                    if (bound.Attribute("type")?.Value != "result")
                        throw new IOException("resource binding failed: " + bound);
                    if (features.Element(NsSession + "session") != null)
                        Query("sess_1", "<iq type='set' id='sess_1'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>");
                    c.OnLogin?.Invoke(c);

                    if (c.AutoRoster)
                        Send("<iq type='get' id='roster_1'><query xmlns='jabber:iq:roster'/></iq>");
                    if (c.AutoAgents)
                        Send("<iq type='get' id='agents_1' to='" + SecurityElement.Escape(c.Server) + "'><query xmlns='jabber:iq:agents'/></iq>");
                    if (c.AutoPresence)
                        Send("<presence/>");

                    XElement stanza;
                    while ((stanza = ReadElement()) != null)
                        Dispatch(stanza);
                }
                catch (Exception ex)
                {
                    // A connection dropped by a new Open() ends without an error.
                    if (!m_Dropped)
                        c.RaiseError(ex);
                }
                finally
                {
                    if (m_Client != null)
                        m_Client.Close();
                }
            }

            private void Dispatch(XElement stanza)
            {
                if (stanza.Name == NsClient + "message")
                {
                    XElement body = stanza.Element(NsClient + "body");
                    m_Con.OnMessage?.Invoke(m_Con, new Message { Body = body?.Value });
                }
                else if (stanza.Name == NsStream + "error")
                {
                    throw new IOException("stream error: " + stanza);
                }
            }

            /// <summary>Sends a stream header and reads the server's header and features.</summary>
            private XElement OpenStream()
            {
                Send("<?xml version='1.0'?><stream:stream to='" + SecurityElement.Escape(m_Con.Server)
                    + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
                // Each stream (the first and the one after authentication) gets its own reader.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.CloseInput = false;
                settings.DtdProcessing = DtdProcessing.Prohibit;
                m_Reader = XmlReader.Create(m_Stream, settings);
                m_Reader.MoveToContent();
                if (m_Reader.LocalName != "stream" || m_Reader.NamespaceURI != NsStream.NamespaceName)
                    throw new IOException("not an XMPP stream: " + m_Reader.Name);
                XElement features = ReadElement();
                if (features == null || features.Name != NsStream + "features")
                    throw new IOException("no stream features");
                return features;
            }

            /// <summary>Sends an iq and reads stanzas until its answer, handling the others on the way.</summary>
            private XElement Query(string id, string iq)
            {
                Send(iq);
                XElement stanza;
                while ((stanza = ReadElement()) != null)
                {
                    if (stanza.Name == NsClient + "iq" && stanza.Attribute("id")?.Value == id)
                        return stanza;
                    Dispatch(stanza);
                }
                throw new IOException("stream closed while waiting for " + id);
            }

            /// <summary>Reads the next child of the stream element; null at the end of the stream.</summary>
            private XElement ReadElement()
            {
                // The reader stays on the stream header or on the end of the element read last
                // (ReadSubtree), so it reads nothing the server has not sent yet.
                m_Reader.Read();
                while (m_Reader.NodeType != XmlNodeType.Element)
                {
                    if (m_Reader.EOF || m_Reader.NodeType == XmlNodeType.EndElement && m_Reader.Depth == 0)
                        return null;
                    m_Reader.Read();
                }
                using (XmlReader sub = m_Reader.ReadSubtree())
                    return XElement.Load(sub);
            }

            private void Send(string xml)
            {
                byte[] data = Encoding.UTF8.GetBytes(xml);
                m_Stream.Write(data, 0, data.Length);
                m_Stream.Flush();
            }
        }
    }
}
