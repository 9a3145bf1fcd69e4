// Stand-in for agsXMPP's agsXMPP.protocol.client.Message and MessageHandler (the agsXMPP library is not available).
namespace agsXMPP.protocol.client
{
    public delegate void MessageHandler(object sender, Message msg);

    /// <summary>A received message stanza; Body is null when the stanza has no body.</summary>
    public class Message
    {
        public string Body { get; set; }
    }
}
