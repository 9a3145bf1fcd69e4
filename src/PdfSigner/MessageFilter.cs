/*
 * Message filter that returns false for every message, so none is removed before normal dispatch.
 */
using System.Windows.Forms;

namespace PdfSigner
{
     class MessageFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == Win32.WM_LBUTTONDOWN)
                return false;
            return false;
        }
    }
}
