namespace iTextSharp.text.pdf.security
{
    /// <summary>
    /// iText's RFC 3161 client, built from the time-stamp server's address and the application id and
    /// secret it was given (they are its HTTP credentials). The three are kept public because the seal
    /// paths of MakeSignature hand them on to the OES module instead of asking the server themselves.
    /// </summary>
    public class TSAClientBouncyCastle : TsaClientBouncyCastle
    {
        public string tsaURL;
        public string tsaappid;
        public string tsasrect;

        public TSAClientBouncyCastle(string url, string appid, string secret) : base(url, appid, secret)
        {
            tsaURL = url;
            tsaappid = appid;
            tsasrect = secret;
        }
    }
}
