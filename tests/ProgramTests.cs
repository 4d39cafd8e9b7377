using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Web;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.RunningProgram;

namespace Tests
{
    /// <summary>
    /// Each job of PostureCheck, run against the built program over its pipe.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The program writes its metrics here, one JSON object per line in metrics.jsonl.
        /// </summary>
        private static readonly string MetricsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Box", "Box Tools", "Metrics");
        private static readonly string MetricsFile = Path.Combine(MetricsFolder, "metrics.jsonl");

        private static string[] MetricLines()
        {
            return File.Exists(MetricsFile) ? File.ReadAllLines(MetricsFile) : new string[0];
        }

        [Fact]
        public void StartLogsVersionAndLocationStartsMetricsAndWaitsOnThePipe()
        {
            // Removing the folder first makes the later Exists check prove that startup creates
            // it.
            if (Directory.Exists(MetricsFolder))
            {
                Directory.Delete(MetricsFolder, true);
            }
            using (RunningProgram program = new RunningProgram())
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", "posture_check_pipe"))
            {
                // The client connects but sends nothing, so the program must still be waiting on
                // the pipe rather than exiting.
                client.Connect(10000);
                program.WaitForLog("========== Box Device Trust v1.0.0.0 ==========");
                program.WaitForLog("Assembly location: " + Exe);
                Assert.True(Directory.Exists(MetricsFolder));
                Assert.False(program.Process.HasExited);
            }
        }

        [Fact]
        public void RequestWithoutIdentityParamsIsAPostureCheck()
        {
            using (RunningProgram program = new RunningProgram())
            {
                JObject reply = JObject.Parse(Request("{\"policy\":{\"rules\":[\"firewall\"]}}"));
                Assert.Equal("firewall", (string)reply["policy"]["policy"]["rules"][0]);
                Assert.Equal("Linux", (string)reply["device"]["os"]);
                program.WaitForLog("Posture check result: " + reply.ToString(Newtonsoft.Json.Formatting.None));
                Assert.Contains("Running posture check: {\"policy\"", program.Log);
            }
        }

        [Fact]
        public void RequestWithIdentityParamsGetsIdentityParameters()
        {
            using (new RunningProgram())
            {
                JObject reply = JObject.Parse(Request("{\"identity_params\":[\"host_name\"]}"));
                Assert.Equal("host_name", (string)reply["identity_params"][0]);
                Assert.Equal(Environment.MachineName, (string)reply["host_name"]);
                Assert.Null(reply["device"]);
            }
        }

        [Fact]
        public void FirstElevenAnsweredRequestsAreRecordedWithTheEnvironmentAndOneDeviceId()
        {
            // With no Environment value the recorded metrics must say "Prod".
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Box\Box Tools"))
            {
                key.DeleteValue("Environment", false);
                key.Flush();
            }
            int before = MetricLines().Length;
            string[] replies = new string[12];
            using (new RunningProgram())
            {
                for (int i = 0; i < replies.Length; i++)
                {
                    // Twelve requests alternate, six posture checks and six identity requests, but
                    // only the first eleven are recorded: six posture checks and five identity
                    // requests.
                    replies[i] = Request(i % 2 == 0 ? "{\"policy\":1}" : "{\"identity_params\":1}");
                }
                Until(() => MetricLines().Length == before + 11, "11 metric lines");
                // The pause gives a twelfth line time to appear, so the count of 11 below catches
                // any extra record.
                Thread.Sleep(500);
            }
            JObject[] added = MetricLines().Skip(before).Select(JObject.Parse).ToArray();
            Assert.Equal(11, added.Length);
            Assert.Equal(6, added.Count(line => (string)line["data"]["request"] == "posture_check"));
            Assert.Equal(5, added.Count(line => (string)line["data"]["request"] == "identity_parameters"));
            foreach (JObject line in added)
            {
                Assert.Equal("plugins_metrics_engineering", (string)line["name"]);
                Assert.Equal("Prod", (string)line["environment"]);
                // Each line's detail is one reply, JavaScript-string-encoded, and its total_time
                // equals that reply's metrics.total_ms.
                Assert.Contains(replies, reply => HttpUtility.JavaScriptStringEncode(reply) == (string)line["data"]["detail"]
                    && (string)JObject.Parse(reply)["metrics"]["total_ms"] == (string)line["data"]["total_time"]);
            }

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Box\Box Tools"))
            {
                // A second start under "Staging" must change the environment but keep the device
                // id from the first run.
                key.SetValue("Environment", "Staging");
                key.Flush();
                using (new RunningProgram())
                {
                    Request("{\"policy\":1}");
                    Until(() => MetricLines().Length == before + 12, "the metric line of the second start");
                }
                // Removing the value afterwards restores the registry for other tests; without the
                // false flag this throws if the value is already gone.
                key.DeleteValue("Environment");
                key.Flush();
            }
            JObject last = JObject.Parse(MetricLines().Last());
            Assert.Equal("Staging", (string)last["environment"]);
            Assert.Equal((string)added[0]["device_id"], (string)last["device_id"]);
        }

        [Fact]
        public void RequestThatIsNotJsonIsLoggedAndDroppedWithoutReply()
        {
            using (RunningProgram program = new RunningProgram())
            {
                // A non-JSON request gets an empty reply, and the request after it is still
                // answered, so the program survives the bad input.
                Assert.Equal("", Request("not json"));
                program.WaitForLog("Unhandled exception: Unexpected character");
                Assert.Contains("\"device\"", Request("{\"policy\":1}"));
            }
        }

        [Fact]
        public void ProgramStopsMetricsAndExitsAfter400AnsweredRequests()
        {
            using (RunningProgram program = new RunningProgram())
            {
                // The non-JSON request is not counted, so 399 answered requests must stay under
                // the threshold and the next one, the 400th, makes the program exit.
                Request("not json");
                for (int i = 0; i < 399; i++)
                {
                    Request("{\"policy\":1}");
                }
                Thread.Sleep(500);
                Assert.DoesNotContain("Reached threshold", program.Log);
                Request("{\"policy\":1}");
                Assert.True(program.Process.WaitForExit(10000));
                // The untimed wait also waits for redirected output to be fully read, so Log holds
                // the final lines.
                program.Process.WaitForExit();
                Assert.Equal(0, program.Process.ExitCode);
                Assert.Contains("Reached threshold for max request to DT", program.Log);
                Assert.Contains("Metrics sender stopped", program.Log);
            }
        }

        [Fact]
        public void CrashIsLoggedWithItsMetric()
        {
            // Without DISPLAY a type initializer fails at startup, and the crash must be logged
            // together with its metric.
            using (RunningProgram program = new RunningProgram(display: false))
            {
                program.Process.WaitForExit();
                Assert.Contains("Application is about to terminate unexpectedly.", program.Log);
                Assert.Contains("{\"component\":\"Device Trust\",\"description\":\"Crash metric\",\"exception_type\":\"System.TypeInitializationException\"", program.Log);
            }
        }
    }
}
