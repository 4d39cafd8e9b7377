/*
 * Holds string constants naming the metrics group and the reporting component.
 */
namespace PostureCheck
{
    class Constants
    {
        // Metrics constants
        internal const string MetricsEngineering = "plugins_metrics_engineering";
        internal const string DeviceTrustComponentName = "Windows Device Trust";
    }
}
