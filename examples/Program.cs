using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Config;
using Solnoto;
using Solnoto.Interop;

namespace SolnotoExample
{
    /// <summary>
    /// Runs Solnoto's three jobs once each and prints what came back.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            XmlConfigurator.Configure();
            LogManager.GetLogger(typeof(Program)).Info("Solnoto example started");
            // The cast assumes the configuration's first appender is a FileAppender; any other
            // appender type there makes this throw.
            string logFile = ((FileAppender)LogManager.GetRepository().GetAppenders()[0]).File;
            // Shutdown flushes and closes the log file so ReadAllText below sees the line;
            // anything logged after this point is not written.
            LogManager.Shutdown();
            Console.WriteLine("Log file: " + logFile);
            Console.WriteLine("Logged line: " + File.ReadAllText(logFile).Trim());

            using (Form form = new Form())
            {
                Console.WriteLine("Foreground before: " + NativeMethods.GetForegroundWindow());
                ForegroundFeature.BringToForeground(form.Handle);
                Console.WriteLine("Foreground after: " + NativeMethods.GetForegroundWindow() + " (form handle " + form.Handle + ")");
            }

            foreach (string extension in new[] { ".txt", ".png", ".nosuchtype" })
            {
                uint length = 0;
                // With a null buffer the call only reports the size; a result of 1 means length
                // now holds it, terminator included, e.g. 11 for "text/plain".
                int result = NativeMethods.AssocQueryString(ASSOCF.ASSOCF_NONE, ASSOCSTR.ASSOCSTR_CONTENTTYPE, extension, null, null, ref length);
                StringBuilder contentType = new StringBuilder((int)length);
                // An extension with no association returns an error code here, so the builder
                // stays empty and only the code is printed.
                if (result == 1)
                {
                    result = NativeMethods.AssocQueryString(ASSOCF.ASSOCF_NONE, ASSOCSTR.ASSOCSTR_CONTENTTYPE, extension, null, contentType, ref length);
                }
                Console.WriteLine($"Content type of {extension}: 0x{result:X8} {contentType}");
            }
        }
    }
}
