/*
 * Runs Utilities.IsNumeric on two twelve-character strings, then starts the real program under
 * Mono in a fresh copy of its folder with LogClear set to 1. A planted old log file should be
 * deleted while new log output still appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PdfSigner;
using Xunit;

namespace PdfSigner.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void IsNumericSplitsLongNumbersIntoChunks()
        {
            Assert.True(Utilities.IsNumeric("123456789012"));
            Assert.False(Utilities.IsNumeric("1234567890ab"));
        }

        /// <summary>The program, started in a copy of its folder with LogClear 1, clears the logger's files before it logs.</summary>
        [Fact]
        public void LogClearAtTheStartRemovesTheLogFiles()
        {
            string dir = StartTests.CopyProgram(Path.Combine(Path.GetTempPath(), "pdfsigner-logclear"), "<add key=\"LogClear\" value=\"0\" />", "<add key=\"LogClear\" value=\"1\" />");
            Directory.CreateDirectory(Path.Combine(dir, "log"));
            string old = Path.Combine(dir, "log", "LogFile-2000-01-01-1.txt");
            File.WriteAllText(old, "old");

            using (Process p = StartTests.StartProgram(dir, ""))
            {
                // Polls every 200 ms for at most 30 seconds (150 tries), stopping once the old
                // file is gone or the log folder holds two files.
                for (int i = 0; i < 150 && Directory.GetFiles(Path.Combine(dir, "log")).Length < 2 && File.Exists(old); i++)
                    Thread.Sleep(200);
                // The extra half second lets the program log after the clear, which the NotEmpty
                // check below needs.
                Thread.Sleep(500);
                if (!p.HasExited)
                    p.Kill();
            }
            Assert.False(File.Exists(old));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(dir, "log")));
        }
    }
}
