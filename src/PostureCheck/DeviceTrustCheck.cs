using System.Collections.Generic;
using Box.Metrics.Reporter.Metrics;
using Box.Utilities;

namespace PostureCheck
{
    /// <summary>
    /// Engineering metric for one answered posture check; Data() adds the component name and
    /// which request was answered.
    /// </summary>
    class DeviceTrustCheck : Metric
    {
        private readonly string request;

        internal DeviceTrustCheck(BoxComponent.Components component, InstalationTypes installationType)
            : this(component, installationType, "posture_check")
        {
        }

        /// <summary>
        /// Subclasses name their own request value; the internal constructor always sends
        /// "posture_check".
        /// </summary>
        protected DeviceTrustCheck(BoxComponent.Components component, InstalationTypes installationType, string request)
            : base(Constants.MetricsEngineering, component, installationType)
        {
            this.request = request;
        }

        public override Dictionary<string, string> Data()
        {
            // Keys set below overwrite any of the same name that the base data already holds.
            Dictionary<string, string> data = base.Data();
            data["component_name"] = Constants.DeviceTrustComponentName;
            data["request"] = request;
            return data;
        }
    }
}
