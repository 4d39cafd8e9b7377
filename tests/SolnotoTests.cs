using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using Solnoto;
using Solnoto.Interop;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Solnoto's three jobs, through its own classes.
    /// </summary>
    public class SolnotoTests
    {
        [Fact]
        public void SpecialFolderPatternLogsUnderLocalAppDataWhenTheVariableIsSetElseUnderAppData()
        {
            // The original value is restored in finally so other tests see the environment
            // unchanged.
            string variable = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            try
            {
                // Only the variable's presence matters; the expected folder comes from
                // GetFolderPath, not from this value.
                Environment.SetEnvironmentVariable("LOCALAPPDATA", "set");
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "solnoto-test.log"), LogOneLine("local"));
                // Setting null removes the variable for this process.
                Environment.SetEnvironmentVariable("LOCALAPPDATA", null);
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "solnoto-test.log"), LogOneLine("roaming"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCALAPPDATA", variable);
            }
        }

        /// <summary>
        /// Logs the line through a log4net config that names the converter, checks that it landed
        /// and gives the file's path.
        /// </summary>
        private static string LogOneLine(string line)
        {
            XmlDocument config = new XmlDocument();
            config.LoadXml("<log4net><appender name='file' type='log4net.Appender.FileAppender'>"
                + "<file type='log4net.Util.PatternString'><converter><name value='folder' />"
                + "<type value='Solnoto.SpecialFolderPatternConverter, Solnoto' /></converter>"
                + "<conversionPattern value='%folder/solnoto-test.log' /></file><appendToFile value='false' />"
                + "<layout type='log4net.Layout.PatternLayout' value='%message' /></appender>"
                + "<root><level value='ALL' /><appender-ref ref='file' /></root></log4net>");
            // A fresh repository with a unique name keeps the two calls from sharing an appender
            // and leaves the default repository untouched.
            ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            XmlConfigurator.Configure(repository, config.DocumentElement);
            LogManager.GetLogger(repository.Name, "test").Info(line);
            string file = ((FileAppender)repository.GetAppenders()[0]).File;
            // Shutdown closes the file so it can be read back, and appendToFile is false, so the
            // file holds only this line.
            repository.Shutdown();
            Assert.Equal(line, File.ReadAllText(file));
            File.Delete(file);
            return file;
        }

        [Fact]
        public void BringToForegroundMakesTheFormTheForegroundWindow()
        {
            using (Form form = new Form())
            using (Form second = new Form())
            {
                ForegroundFeature.BringToForeground(form.Handle);
                Assert.Equal(form.Handle, NativeMethods.GetForegroundWindow());
                // A second form checks that focus moves between windows, not only that the first
                // window is shown.
                ForegroundFeature.BringToForeground(second.Handle);
                Assert.Equal(second.Handle, NativeMethods.GetForegroundWindow());
            }
        }

        [Fact]
        public void AssocQueryStringGivesTheContentTypeItsSizeOrNoAssociation()
        {
            uint length = 0;
            // With a null buffer a result of 1 means only the size was returned: ten characters
            // plus the terminator.
            Assert.Equal(1, NativeMethods.AssocQueryString(ASSOCF.ASSOCF_NONE, ASSOCSTR.ASSOCSTR_CONTENTTYPE, ".txt", null, null, ref length));
            Assert.Equal((uint)"text/plain".Length + 1, length);
            StringBuilder type = new StringBuilder((int)length);
            // Zero means the string was written into the buffer.
            Assert.Equal(0, NativeMethods.AssocQueryString(ASSOCF.ASSOCF_NONE, ASSOCSTR.ASSOCSTR_CONTENTTYPE, ".txt", null, type, ref length));
            Assert.Equal("text/plain", type.ToString());
            // An unknown extension fails with the no-association code even on the size query.
            Assert.Equal(SystemErrorCodes.ErrorNoAssociation, NativeMethods.AssocQueryString(ASSOCF.ASSOCF_NONE, ASSOCSTR.ASSOCSTR_CONTENTTYPE, ".nosuchtype", null, null, ref length));
        }
    }
}
