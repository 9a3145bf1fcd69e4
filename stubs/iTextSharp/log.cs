// Stand-in for iText 5's iTextSharp.text.log (ILogger, LoggerFactory), which
// iTextSharp.LGPLv2.Core lacks: the logger MakeSignature asks for, writing to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace iTextSharp.text.log
{
    public interface ILogger
    {
        void Info(string message);
    }

    public static class LoggerFactory
    {
        public static ILogger GetLogger(Type klass)
        {
            return new TraceLogger(klass.FullName);
        }

        private class TraceLogger : ILogger
        {
            private readonly string name;

            public TraceLogger(string name)
            {
                this.name = name;
            }

            public void Info(string message)
            {
                Trace.TraceInformation(name + ": " + message);
            }
        }
    }
}
