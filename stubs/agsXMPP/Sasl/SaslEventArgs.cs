// Stand-in for agsXMPP's agsXMPP.Sasl.SaslEventArgs and SaslEventHandler (the agsXMPP library is not available).
using System;

namespace agsXMPP.Sasl
{
    public delegate void SaslEventHandler(object sender, SaslEventArgs args);

    /// <summary>Raised before authentication starts; this client always uses SASL PLAIN.</summary>
    public class SaslEventArgs : EventArgs
    {
    }
}
