// Part of the Aspose.Words / Aspose.Cells stand-in (Aspose is paid and not usable here): conversion to PDF by LibreOffice headless.
using System;
using System.Diagnostics;
using System.IO;

namespace Aspose
{
    internal static class LibreOfficeConverter
    {
        /// <summary>
        /// Converts sourceFile with "soffice --headless --convert-to pdf" into a fresh folder and moves
        /// the result to targetFile. Returns false when LibreOffice could not load the file; throws
        /// when soffice cannot be run or does not finish.
        /// </summary>
        public static bool ToPdf(string sourceFile, string targetFile)
        {
            if (!File.Exists(sourceFile))
                throw new FileNotFoundException("File not found.", sourceFile);
            string outDir = Path.Combine(Path.GetTempPath(), "soffice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(outDir);
            try
            {
                // A profile of its own keeps the conversion apart from a LibreOffice the user has open.
                string profile = new Uri(Path.Combine(Path.GetTempPath(), "soffice-profile")).AbsoluteUri;
                ProcessStartInfo psi = new ProcessStartInfo("soffice",
                    "--headless --norestore \"-env:UserInstallation=" + profile + "\" --convert-to pdf --outdir \""
                    + outDir + "\" \"" + Path.GetFullPath(sourceFile) + "\"");
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                using (Process p = Process.Start(psi))
                {
                    p.StandardError.ReadToEndAsync();
                    p.StandardOutput.ReadToEnd();
                    if (!p.WaitForExit(180000))
                    {
                        p.Kill();
                        throw new TimeoutException("LibreOffice did not finish converting " + sourceFile);
                    }
                }
                string result = Path.Combine(outDir, Path.GetFileNameWithoutExtension(sourceFile) + ".pdf");
                if (!File.Exists(result))
                    return false;
                if (File.Exists(targetFile))
                    File.Delete(targetFile);
                File.Move(result, targetFile);
                return true;
            }
            finally
            {
                Directory.Delete(outDir, true);
            }
        }
    }
}
