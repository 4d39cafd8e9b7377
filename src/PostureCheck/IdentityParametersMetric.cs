using Box.Utilities;

namespace PostureCheck
{
    /// <summary>
    /// Engineering metric for one answered identity parameters request.
    /// </summary>
    class IdentityParametersMetric : DeviceTrustCheck
    {
        internal IdentityParametersMetric(BoxComponent.Components component, InstalationTypes installationType)
            : base(component, installationType, "identity_parameters")
        {
        }
    }
}
