/*
 * Answers, behind an interface, whether the IV gothic arch tracer and the IV occlusal plane
 * registration device are allowed by license. Both answers come from the same production blank
 * alignment license query.
 */
using DentalConfig;

namespace EvreNor
{
    public interface IProstheticBiteTemplateLicenseCheck
    {
        bool isIVGothicArchTracerAllowedByLicense();
        bool isIVOcclusalPlaneRegistrationDeviceAllowedByLicense();
    }

    class ProstheticBiteTemplateLicenseCheck : IProstheticBiteTemplateLicenseCheck
    {
        public bool isIVGothicArchTracerAllowedByLicense()
        {
            // A null result from the license query counts as not allowed.
            return ProstheticToothPreset.ProductionBlankAlignment.IsProductionBlankAlignmentAllowedByLicense().GetValueOrDefault(false);
        }
        public bool isIVOcclusalPlaneRegistrationDeviceAllowedByLicense()
        {
            return ProstheticToothPreset.ProductionBlankAlignment.IsProductionBlankAlignmentAllowedByLicense().GetValueOrDefault(false);
        }
    }
}
