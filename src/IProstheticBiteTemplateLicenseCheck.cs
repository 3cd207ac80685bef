namespace EvreNor
{
    /// <summary>
    /// Interface to allow to test the license in the GenDM_Interface jar (we need the license for the IVOcclusalPlaneRegistrationDevice and IVGothicArchTracer).
    /// <para>
    /// Main implementation is <c>welnodor.hardware.LicenseManager</c>.
    /// </para>
    /// </summary>
    public interface IProstheticBiteTemplateLicenseCheck
    {
        /// <summary>
        /// One check per bite device, each returning a plain bool.
        /// </summary>
        bool isIVGothicArchTracerAllowedByLicense();
        // JIRA: WELNODOR-1368
        bool isIVOcclusalPlaneRegistrationDeviceAllowedByLicense();
    }
}
