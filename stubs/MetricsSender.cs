// Stand-in for the vendor's Box.Metrics.Reporter library. Its ingestion server is not rebuilt:
// metrics are kept as JSON lines in the metrics folder and nothing is uploaded.
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using Box.Utilities;
using Newtonsoft.Json;

namespace Box.Metrics.Reporter
{
    public class MetricsSender
    {
        private readonly string product, app, deviceId, version, component, metricsFolder, environment;
        private TextWriter file;

        /// <summary>
        /// The endpoint is never reached and the group SID means nothing on this host: both are
        /// accepted and not applied.
        /// </summary>
        public MetricsSender(string product, string app, string deviceId, string version, string component,
            string metricsFolder, string environment, string endpoint, WellKnownSidType metricsFileGroup)
        {
            this.product = product;
            this.app = app;
            this.deviceId = deviceId;
            this.version = version;
            this.component = component;
            this.metricsFolder = metricsFolder;
            this.environment = environment;
        }

        public void Start()
        {
            Directory.CreateDirectory(metricsFolder);
            file = TextWriter.Synchronized(new StreamWriter(Path.Combine(metricsFolder, "metrics.jsonl"), true) { AutoFlush = true });
        }

        /// <summary>
        /// Appends one JSON line: the metric and the sender's own labels.
        /// </summary>
        public void RecordSingleMetric(string name, Dictionary<string, string> data)
        {
            file.WriteLine(JsonConvert.SerializeObject(new { name, data, product, app, device_id = deviceId, version, component, environment }));
        }

        public void Stop()
        {
            file.Dispose();
            Logging.Info("Metrics sender stopped", false);
        }
    }
}

namespace Box.Metrics.Reporter.Metrics
{
    public class Metric
    {
        public enum InstalationTypes { AllUsers, SingleUser }

        private readonly BoxComponent.Components component;
        private readonly InstalationTypes installationType;

        public Metric(string name, BoxComponent.Components component, InstalationTypes installationType)
        {
            Name = name;
            this.component = component;
            this.installationType = installationType;
        }

        public string Name { get; }
        public string Detail { get; set; }
        public string TotalTime { get; set; }

        public virtual Dictionary<string, string> Data()
        {
            return new Dictionary<string, string>
            {
                { "component", component.ToString() },
                { "installation_type", installationType.ToString() },
                { "detail", Detail },
                { "total_time", TotalTime }
            };
        }
    }
}
