/*
 * Runs a headless message loop that serves device-trust requests arriving over a named pipe. Each
 * message is parsed as JSON; a message with an identity_params key goes to the native
 * GetIdentityParameters entry, and any other goes to the native Check entry. The x64 or ARM64
 * library is chosen from the process architecture at call time. The native result is sent back on
 * the pipe, and then a metric is recorded in the background through the lazily created
 * MetricsService. The process exits after a fixed number of successfully handled requests.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Box.Ipc.Pipes;
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;
using Box.Metrics.Reporter.Metrics;
using Solnoto;
using Box.Utilities.Exceptions;
using Box.Utilities;
using System.Web;

namespace PostureCheck
{
    static class Program
    {
        /// <summary>
        /// Backing field for the MetricsService property; go through the property so the instance
        /// is created on first access.
        /// </summary>
        private static MetricsService metricService = null;
        /// <summary>
        /// Counts down once per request handled without an exception; once it reaches zero the
        /// handler calls Application.Exit, so with 400 the process ends after the 400th successful
        /// request.
        /// </summary>
        private static int maxRequestBeforeShutdownProcess = 400;
        /// <summary>
        /// A metric is queued while this is zero or above, and it drops after each successful
        /// request, so starting at 10 the first 11 successful requests send a metric.
        /// </summary>
        private static int maxNumberOfMetricSendToEndpoint = 10; 

        /// <summary>
        /// Both native libraries expose the same Check and GetIdentityParameters entry points, and
        /// the returned ANSI string is marshaled to a managed string; callers pick the x64 or ARM64
        /// import at run time.
        /// </summary>
        [DllImport("PostureCheck64.dll", EntryPoint = "Check", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string Check_x64(string policy, LogCallback logCallback);

        [DllImport("PostureCheckARM64.dll", EntryPoint = "Check", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string Check_Arm64(string policy, LogCallback logCallback);

        [DllImport("PostureCheck64.dll", EntryPoint = "GetIdentityParameters", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string GetIdentityParameters_x64(string policy, LogCallback logCallback);

        [DllImport("PostureCheckARM64.dll", EntryPoint = "GetIdentityParameters", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string GetIdentityParameters_Arm64(string policy, LogCallback logCallback);

        /// <summary>
        /// Returns the previous error mode, which DisableWindowsErrorDialog uses to keep the flags
        /// already set.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        /// <summary>
        /// Order matters here. The crash handler is registered first so startup failures are
        /// reported, and metrics start before the pipe so handlers can record. Application.Run
        /// blocks until Application.Exit is called, after which metrics are stopped.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(BeforeTerminateLogic);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Logging.Log($"========== Box Device Trust v{Assembly.GetExecutingAssembly().GetName().Version?.ToString()} ==========", Logging.LogLevel.Info);
            Logging.Log($"Assembly location: {Assembly.GetExecutingAssembly().Location}", Logging.LogLevel.Info);

            // Start the metrics service to record any device trust check metrics
            MetricsService.Start();

            // Disable Windows error dialog when application shuts down
            DisableWindowsErrorDialog();

            InitializePipe("posture_check_pipe");

            Application.Run();

            MetricsService.Stop();
        }

        /// <summary>
        /// Signature the native libraries call back with: an integer level and an ANSI message,
        /// handled by LogCallbackImplementation.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void LogCallback(int logLevel, [MarshalAs(UnmanagedType.LPStr)] string message);

        private static MetricsService MetricsService
        {
            get
            {
                if (metricService == null)
                {
                    metricService = new MetricsService();
                }

                return metricService;
            }
        }

        private static void DisableWindowsErrorDialog()
        {
            // The inner call sets only SEM_NOGPFAULTERRORBOX and returns the old mode, and the
            // outer call ORs that flag onto the old mode. For example, an old mode of
            // SEM_FAILCRITICALERRORS ends up as SEM_FAILCRITICALERRORS | SEM_NOGPFAULTERRORBOX.
            SetErrorMode(SetErrorMode(ErrorModes.SEM_NOGPFAULTERRORBOX) | ErrorModes.SEM_NOGPFAULTERRORBOX);
        }

        private static bool IsIdentityRequest(String message)
        {
            // Throws if the message isn't a JSON object; the pipe handler catches that, so no
            // reply is sent for such input, and the route depends only on whether identity_params
            // is present.
            var policyRequest = JObject.Parse(message);
            JToken identityParameters = policyRequest["identity_params"];
            return identityParameters != null;
        }

        private static void InitializePipe(string pipeName)
        {
            // The handler decodes each message as UTF-8, routes it and replies, then disconnects
            // the client in finally even after an error.
            PipeServer pipeServer = new PipeServer(pipeName);

            pipeServer.DataReceived += delegate (object sender, DataReceivedEventArgs e)
            {
                PipeServer senderPipeServer = (PipeServer)sender;
                string policyMessage = Encoding.UTF8.GetString(e.Data);
                try
                {
                    string jsonResult;
                    bool identityRequest = IsIdentityRequest(policyMessage);
                    if(identityRequest)
                    {
                        jsonResult = GetIdentityParameters(senderPipeServer, policyMessage);
                    } else
                    {
                        jsonResult = RunDeviceTrustCheck(senderPipeServer, policyMessage);
                    }
                
                    // Reached only when routing and the reply succeed, so a failed request counts
                    // toward neither limit.
                    maxRequestBeforeShutdownProcess--;
                    if(maxNumberOfMetricSendToEndpoint >= 0)
                    {
                        // The reply was already sent inside the routing call, so the metric is
                        // recorded on a task without delaying the disconnect.
                        Task.Factory.StartNew(delegate ()
                        {
                            SendMetric(jsonResult, identityRequest);
                        });
                    }
                    maxNumberOfMetricSendToEndpoint--;
                }
                catch (System.Exception exception)
                {
                    Logging.Log($"Unhandled exception: {exception.Message}", Logging.LogLevel.Error);
                    Logging.LogException(exception, Logging.GetModuleAndMethodName(), Logging.LogLevel.Error, false);
                }
                finally
                {
                    senderPipeServer.Disconnect();
                    // Checked after the disconnect, so the last request is answered before the
                    // message loop is told to exit.
                    if(maxRequestBeforeShutdownProcess <= 0)
                    {
                        Logging.Log("Reached threshold for max request to DT, shutdown process: ", Logging.LogLevel.Info);
                        Application.Exit();
                    }
                }
            };

            pipeServer.Start();
        }

        /// <summary>
        /// Logs the full policy, calls the native Check for the current architecture, logs and
        /// sends the result back as UTF-8, and returns it for the metric.
        /// </summary>
        private static String RunDeviceTrustCheck(PipeServer pipeServer, String policyMessage)
        {
            Logging.Log("Running posture check: " + policyMessage, Logging.LogLevel.Info);
            string result;
            if(RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
            {
                result = Check_Arm64(policyMessage, LogCallbackImplementation);
            } else
            {
                result = Check_x64(policyMessage, LogCallbackImplementation);
            }
            Logging.Log("Posture check result: " + result, Logging.LogLevel.Info);
            pipeServer.Send(Encoding.UTF8.GetBytes(result));
            return result;
        }

        /// <summary>
        /// Same flow as RunDeviceTrustCheck, but through the native GetIdentityParameters entry.
        /// </summary>
        private static String GetIdentityParameters(PipeServer pipeServer, String policyMessage)
        {
            Logging.Log("Running get identity parameters: " + policyMessage, Logging.LogLevel.Info);
            string result;
            if(RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
            {
                result = GetIdentityParameters_Arm64(policyMessage, LogCallbackImplementation);
            } else
            {
                result = GetIdentityParameters_x64(policyMessage, LogCallbackImplementation);
            }
            Logging.Log("Get identity parameters result: " + result, Logging.LogLevel.Info);
            pipeServer.Send(Encoding.UTF8.GetBytes(result));
            return result;
        }

        /// <summary>
        /// Runs on a background task; any failure, including result text that isn't JSON, is logged
        /// at Info and the metric is dropped.
        /// </summary>
        private static void SendMetric(String jsonResult, bool isIdentityRequest)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                JObject json_rslt = JObject.Parse(jsonResult);
                // Reads metrics.total_ms as a long and formats it, giving an empty time if either
                // key is missing; {"metrics":{"total_ms":1234}} gives "1234".
                String time = json_rslt["metrics"] != null
                    ? (json_rslt["metrics"]["total_ms"] != null ? ((long)json_rslt["metrics"]["total_ms"]).ToString() : "")
                    : "";

                Metric.InstalationTypes enumInstallationType = ExecutionContext.IsPerMachine
                    ? Metric.InstalationTypes.AllUsers
                    : Metric.InstalationTypes.SingleUser;

                // Identity requests and posture checks become different metric types, both tagged
                // with the install type derived from the executable's location.
                Metric metric;
                if (isIdentityRequest)
                {
                    metric = new IdentityParametersMetric(Box.Utilities.BoxComponent.Components.Plugins, enumInstallationType);
                } else
                {
                    metric = new DeviceTrustCheck(Box.Utilities.BoxComponent.Components.Plugins, enumInstallationType);
                }

                // The whole native result is stored as the detail after JavaScript string
                // escaping, so quotes and backslashes in it are escaped.
                metric.Detail = HttpUtility.JavaScriptStringEncode(jsonResult);
                metric.TotalTime = time;

                Logging.Debug("Metric Data: " + String.Join(", ", metric.Data()), false);

                MetricsService.RecordSingleMetric(metric.Name, metric.Data());

                Logging.Info("Device Trust performance metrics sent.", false);

                Logging.Debug("Device Trust metric detail: " + jsonResult, false);
            }
            catch (Exception e)
            {
                Logging.Log("Metrics could not be sent due an error" + e.ToString(), Logging.LogLevel.Info);
            }
        }

        /// <summary>
        /// Maps native levels 0 to 4 onto Debug, Info, Warning, Error and Fatal; any other level is
        /// dropped without logging.
        /// </summary>
        private static void LogCallbackImplementation(int logLevel, string message)
        {
            switch (logLevel)
            {
                case 0:
                    Logging.Debug(message, false);
                    break;
                case 1:
                    Logging.Info(message, false);
                    break;
                case 2:
                    Logging.Warning(message, false);
                    break;
                case 3:
                    Logging.Error(message, false);
                    break;
                case 4:
                    Logging.Log(message, Logging.LogLevel.Fatal);
                    break;
            }
        }
        /// <summary>
        /// Runs for exceptions no handler caught: it logs the escaped stack trace and sends a crash
        /// metric directly rather than through MetricsService. If ExceptionObject isn't an
        /// Exception the cast throws, and that or any sending error is logged in the catch.
        /// </summary>
        private static void BeforeTerminateLogic(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                Logging.Log("Application is about to terminate unexpectedly.", Logging.LogLevel.Fatal);
                Exception e = (Exception)args.ExceptionObject;
                Logging.Log(HttpUtility.JavaScriptStringEncode(e.StackTrace), Logging.LogLevel.Fatal);
                Logging.Log("Sending crash metric to ingestion metric endpoint.", Logging.LogLevel.Fatal);
                new UnhandledExceptionMetric("Device Trust", e).SendMetricToJsonGen204("Crash metric");
                Logging.Log("Crash metric processed.", Logging.LogLevel.Fatal);
            }
            catch (Exception error)
            {
                Logging.Log("Error while processing crash metric. Error: " + error.Message + ". Stack Trace: " + error.StackTrace, Logging.LogLevel.Fatal);
            }
        }
    }

}
