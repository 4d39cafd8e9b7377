/*
 * Wraps a metrics sender whose settings mostly depend on whether the install is per-machine. Those
 * settings are an install label, the device id, the assembly version, a metrics folder under the
 * shared or per-user data folder, an environment name read from the registry, the endpoint and a
 * well-known SID type. Start must run before RecordSingleMetric, because recording goes straight
 * to the sender that Start creates. Stop ends that sender and logs any error it raises.
 */
using Box.Desktop.DeviceId;
using Box.Metrics.Reporter;
using Box.Utilities;
using Box.Utilities.Util;
using Solnoto;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using static Box.Utilities.Util.RegistryUtilities;

namespace PostureCheck
{
    class MetricsService
    {
        /// <summary>
        /// Stays null if construction in Start fails, because that error is only logged.
        /// </summary>
        private MetricsSender metricSender = null;
        private readonly RegistryUtilities registryUtilities = new RegistryUtilities(RegistryHive.CurrentUser);

        public void Start()
        {
            try
            {
                // Per-machine installs pass the BuiltinUsers SID and a folder under common
                // application data; per-user installs pass AuthenticatedUser and a folder under
                // local application data.
                metricSender = new MetricsSender(
                    ExecutionContext.IsPerMachine ? "Box Tools Win msi" : "Box Tools Win exe",
                    "BoxTools",
                    DeviceIdHelper.GetDeviceId(ExecutionContext.IsPerMachine),
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    "Device Trust",
                    Path.Combine(Environment.GetFolderPath(ExecutionContext.ExecutionFolderPath), "Box\\Box Tools\\Metrics"),
                    GetEnvironment(),
                    GetMetricsEndpoint(),
                    ExecutionContext.IsPerMachine ? WellKnownSidType.BuiltinUsersSid : WellKnownSidType.AuthenticatedUserSid);

                metricSender.Start();
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName(), Logging.LogLevel.Info, true);
            }
        }

        public void RecordSingleMetric(string metricName, Dictionary<string, string> metricData)
        {
            metricSender.RecordSingleMetric(metricName, metricData);
        }

        public void Stop()
        {
            try
            {
                metricSender.Stop();
            }
            catch (Exception e)
            {
                Logging.Error("Error stopping metrics service", true);
                Logging.LogException(e, Logging.GetModuleAndMethodName(), Logging.LogLevel.Error, true);
            }
        }

        /// <summary>
        /// Reads the Environment value from the local-machine hive for per-machine installs and
        /// from the current user's hive otherwise, and falls back to Prod when the value can't be
        /// read.
        /// </summary>
        private string GetEnvironment()
        {
            RegistryHive hive = ExecutionContext.IsPerMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
            string value;
            if (registryUtilities.GetValue(@"Software\Box\Box Tools", "Environment", out value, hive))
            {
                Logging.Info("There was an Environment set up: " + value, true);
                return value;
            }

            return "Prod";
        }

        private string GetMetricsEndpoint()
        {
            return Box.Utilities.Constants.MetricsEndpoint;
        }
    }
}
