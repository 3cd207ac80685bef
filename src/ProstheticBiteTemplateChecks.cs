using System.Collections.Generic;
using System.Linq;
using DentalConfig.Extensions;

namespace EvreNor
{
    public class ProstheticBiteTemplateChecks
    {
        /// <summary>
        /// Public and writable, so assigning another implementation changes every IV licence
        /// decision in this class.
        /// </summary>
        public static IProstheticBiteTemplateLicenseCheck licenseCheck = new ProstheticBiteTemplateLicenseCheck();
        public static bool IsOcclusalPlaneRegistrationIntegrationEnabled()
        {
            return Config.ApplicationSettings.OcclusalPlaneRegistrationIntegrationEnabled;
        }
        /// <summary>
        /// Null for a missing tooth or one that is neither a bite template nor a prosthetic tooth.
        /// A null or empty stored ID falls back to the configured default ID.
        /// </summary>
        private static string GetOcclusalPlaneRegistrationDeviceID(Tooth t)
        {
            if (t is null)
            {
                return null;
            }
            if (t.ReconstructionType != ReconstructionType.ProstheticBiteTemplate && t.ReconstructionType != ReconstructionType.ProstheticTooth)
            {
                return null;
            }
            if (t.OcclusalPlaneRegistrationDeviceID.IsNotNullNorEmpty() == false)
            {
                return Config.ApplicationSettings.OcclusalPlaneRegistrationDeviceIDDefault;
            }
            return t.OcclusalPlaneRegistrationDeviceID;
        }
        /// <summary>
        /// Returns null when the integration is off, the list is empty, no tooth yields an ID, or
        /// the teeth disagree. IDs are compared ignoring case, so "A" and "a" give "A", while "A"
        /// and "B" give null.
        /// </summary>
        public static string GetOcclusalPlaneRegistrationDeviceID(List<Tooth> teeth)
        {
            if (IsOcclusalPlaneRegistrationIntegrationEnabled() is false)
            {
                return null;
            }
            //a situation that can not really happen, but needs to be treated.
            if (teeth is null || teeth.Count == 0)
            {
                return null;
            }
            string retVal = null;
            foreach (var tooth in teeth)
            {
                string occlusalPlaneRegistrationDeviceID = GetOcclusalPlaneRegistrationDeviceID(tooth);
                if (occlusalPlaneRegistrationDeviceID != null)
                {
                    if (retVal == null)
                    {
                        retVal = occlusalPlaneRegistrationDeviceID;
                    }
                    else if (string.Equals(occlusalPlaneRegistrationDeviceID, retVal, System.StringComparison.OrdinalIgnoreCase) is false)
                    {
                        // use the default in mixed cases; not possible in standard workflow. Could happen with pasting etc, but should not occur.
                        return null;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Three-way result: null means the ID is not the IV device. Otherwise it is true only if
        /// both the IV setting and the licence allow it.
        /// </summary>
        public static bool? IsIVOcclusalPlaneRegistrationDeviceAndAllowed(string occlusalPlaneRegistrationDeviceID)
        {
            if (string.Equals(occlusalPlaneRegistrationDeviceID, Config.ApplicationSettings.OcclusalPlaneRegistrationDeviceIDIV, System.StringComparison.OrdinalIgnoreCase))
            {
                return Config.ApplicationSettings.IVOcclusalPlaneRegistrationIntegrationEnabled && licenseCheck.isIVOcclusalPlaneRegistrationDeviceAllowedByLicense();
            }
            return null;
        }
        /// <summary>
        /// Null means the check does not apply to this tooth. The integration switch is tested
        /// before the device lookup, so a disabled integration returns false instead of throwing.
        /// </summary>
        public static bool? IsOcclusalPlaneRegistrationAllowed(Tooth t)
        {
            if (t is null) {
                return null;
            }
            if (t.ReconstructionType != ReconstructionType.ProstheticBiteTemplate && t.ReconstructionType != ReconstructionType.ProstheticTooth)
            {
                return null;
            }
            if (IsOcclusalPlaneRegistrationIntegrationEnabled() is false)
            {
                return false;
            }
            string occlusalPlaneRegistrationDeviceID = GetOcclusalPlaneRegistrationDeviceID(t);
            bool? occlusalPlaneRegistrationAllowed = IsIVOcclusalPlaneRegistrationDeviceAndAllowed(occlusalPlaneRegistrationDeviceID);
            // Any device ID other than the IV one ends here. A new device type must be recognised
            // above before it can be configured as an ID or default.
            if (occlusalPlaneRegistrationAllowed is null)
            {
                throw new System.NotSupportedException("Occlusal plane registration device type with ID " + occlusalPlaneRegistrationDeviceID + " is not supported.");
            }
            return occlusalPlaneRegistrationAllowed;
        }
        /// <summary>
        /// Teeth that give null are skipped. The first false wins and stops the loop; otherwise the
        /// result is true if any tooth applies, or null if none does. An exception for one tooth
        /// stops the whole call.
        /// </summary>
        public static bool? IsOcclusalPlaneRegistrationAllowed(List<Tooth> teeth)
        {
            //a situation that can not really happen, but needs to be treated.
            if (teeth is null || teeth.Count == 0)
            {
                return null;
            }
            bool? retVal = null;
            foreach (var tooth in teeth)
            {
                var t = IsOcclusalPlaneRegistrationAllowed(tooth);
                if (t is not null)
                {
                    retVal = t;
                    if (retVal is false)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Null when registration does not apply, Forbidden when it is not allowed. A tooth without
        /// the parameter set gets Default.
        /// </summary>
        public static OcclusalPlaneRegistrationMode? GetOcclusalPlaneRegistrationMode(Tooth t)
        {
            bool? occlusalPlaneRegistrationAllowed = IsOcclusalPlaneRegistrationAllowed(t);
            if (occlusalPlaneRegistrationAllowed is null)
            {
                return null;
            }
            if (occlusalPlaneRegistrationAllowed is false)
            {
                return OcclusalPlaneRegistrationMode.Forbidden;
            }
            if(t.GetConstructionParamIfSet(ConstructionParam.OcclusalPlaneRegistrationMode, false) is null)
            {
                return OcclusalPlaneRegistrationMode.Default; ;
            }
            return t.GetConstructionParamAsEnum<OcclusalPlaneRegistrationMode>(ConstructionParam.OcclusalPlaneRegistrationMode, OcclusalPlaneRegistrationMode.Default);
        }
        /// <summary>
        /// When calculating the mode for several teeth we set the one with the highest "priority".
        /// </summary>
        public static OcclusalPlaneRegistrationMode? GetOcclusalPlaneRegistrationMode(List<Tooth> teeth)
        {
            //a situation that can not really happen, but needs to be treated.
            if (teeth is null || teeth.Count == 0)
            {
                return null;
            }
            // Forbidden on any tooth wins at once. Otherwise the mode with the highest enum value
            // is kept, so this depends on the declaration order of OcclusalPlaneRegistrationMode.
            OcclusalPlaneRegistrationMode? resultLocal = null;
            foreach (var tooth in teeth)
            {
                OcclusalPlaneRegistrationMode? currentTooth = GetOcclusalPlaneRegistrationMode(tooth);
                if (currentTooth is not null)
                {
                    // Note: workflow depends on correct implicit calculation of the edit direction in EditReconstructionControl.
                    // Implicit calculation happens when there are several teeth teated in BridgePlacement Ia and when occlusal registration is not allowed.
                    // All other modes used here (AnchorUpperAndLower, AnchorUpperGuessFromLower, AnchorLowerGuessFromUpper) have no implicit overwrite in EditReconstructionControl.
                    if (currentTooth == OcclusalPlaneRegistrationMode.Forbidden) {
                        return OcclusalPlaneRegistrationMode.Forbidden;
                    }
                    if (resultLocal is null || currentTooth > resultLocal) {
                        resultLocal = currentTooth.Value;
                    }
                }
            }
            // occlusal plane is not allowed
            if (resultLocal is null) {
                return null;
            }
            // occlusal plane is allowed and set to default
            if (resultLocal is not null && resultLocal == OcclusalPlaneRegistrationMode.Default) {
                // Default is resolved from settings only after all teeth are combined. The stored
                // setting must cast to a valid OcclusalPlaneRegistrationMode.
                return (OcclusalPlaneRegistrationMode)Config.ApplicationSettings.OcclusalPlaneRegistrationModeDefault;
            }
            return resultLocal;
        }
        /// <summary>
        /// Check if the gothic arch tracer integration is enabled. This is done by
        /// checking if any such tracer is enabled.
        /// </summary>
        /// <returns>true: integration enabled</returns>
        public static bool IsGothicArchTracerIntegrationEnabled()
        {
            return Config.ApplicationSettings.GothicArchTracerIntegrationEnabled;
        }
        /// <summary>
        /// Same rules as the occlusal device ID: null for non-applicable teeth, and the configured
        /// default when no ID is stored.
        /// </summary>
        private static string GetGothicArchTracerID(Tooth t) {
            if(t is null)
            {
                return null;
            }
            if (t.ReconstructionType != ReconstructionType.ProstheticBiteTemplate && t.ReconstructionType != ReconstructionType.ProstheticTooth)
            {
                return null;
            }
            if (t.GothicArchTracerID.IsNotNullNorEmpty() == false)
            {
                // nothing is set, return the default value
                return Config.ApplicationSettings.GothicArchTracerIDDefault;
            }
            return t.GothicArchTracerID;
        }
        /// <summary>
        /// Same agreement rule as the occlusal device ID: teeth with differing IDs, compared
        /// ignoring case, give null.
        /// </summary>
        public static string GetGothicArchTracerID(List<Tooth> teeth)
        {
            if (IsGothicArchTracerIntegrationEnabled() is false)
            {
                return null;
            }
            //a situation that can not really happen, but needs to be treated.
            if (teeth is null || teeth.Count == 0)
            {
                return null;
            }
            string retVal = null;
            foreach (var t in teeth)
            {
                string tracerID = GetGothicArchTracerID(t);
                if (tracerID != null)
                {
                    if (retVal == null)
                    {
                        retVal = tracerID;
                    }
                    else if (string.Equals(tracerID, retVal, System.StringComparison.OrdinalIgnoreCase) is false)
                    {
                        // use the default in mixed cases; not possible in standard workflow. Could happen with pasting etc, but should not occur.
                        return null;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Null when the ID is not the IV tracer. Otherwise true only if both the IV setting and
        /// the licence allow it.
        /// </summary>
        private static bool? IsIVGothicArchTracerAndAllowed(string gothicArchTracerID)
        {
            if (string.Equals(gothicArchTracerID, Config.ApplicationSettings.GothicArchTracerIDIV, System.StringComparison.OrdinalIgnoreCase))
            {
                // ID is IV and IV gothic arch tracer is enabled
                return Config.ApplicationSettings.IVGothicArchTracerIntegrationEnabled && licenseCheck.isIVGothicArchTracerAllowedByLicense();
            }
            return null;
        }
        /// <summary>
        /// Checks if the given tooth satisfies the condition to use a gothic arch tracer.
        /// If a boolean is returned, the tracer might be forbidden or enforced.
        /// </summary>
        /// <param name="t">the tooth</param>
        /// <returns>null: no tracer, true: allowed, false: forbidden</returns>
        private static bool? IsGothicArchTracerAllowed(Tooth t)
        {
            if (t is null) {
                return null;
            }
            if (t.ReconstructionType != ReconstructionType.ProstheticBiteTemplate && t.ReconstructionType != ReconstructionType.ProstheticTooth)
            {
                return null;
            }
            if (IsGothicArchTracerIntegrationEnabled() is false)
            {
                return false;
            }
            // The integration switch is checked before this lookup, so only an enabled integration
            // can reach the NotSupportedException for an unknown tracer ID.
            string tracerID = GetGothicArchTracerID(t);
            bool? tracerAllowed = IsIVGothicArchTracerAndAllowed(tracerID);
            if (tracerAllowed is null)
            {
                throw new System.NotSupportedException("Gothic arch tracer type with ID " + tracerID + " is not supported.");
            }
            return tracerAllowed;
        }
        /// <summary>
        /// Checks if the given teeth satisfy the condition to use a gothic arch tracer.
        /// If a boolean is returned, the tracer might be forbidden or enforced.
        /// </summary>
        /// <param name="teeth">the teeth</param>
        /// <returns>null: no tracer, true: allowed, false: forbidden</returns>
        public static bool? IsGothicArchTracerAllowed(List<Tooth> teeth)
        {
            //a situation that can not really happen, but needs to be treated.
            if (teeth is null || teeth.Count == 0)
            {
                return null;
            }
            bool? retVal = null;
            // A false result stops the loop. Otherwise the last non-null result is kept, which can
            // only be true.
            foreach (var t in teeth)
            {
                var result = IsGothicArchTracerAllowed(t);
                if (result is not null)
                {
                    retVal = result;
                    if (retVal is false)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }
        private static GothicArchTracerMode? GetGothicArchTracerMode(Tooth t)
        {
            bool? gothicArchTracerAllowed = IsGothicArchTracerAllowed(t);
            if (gothicArchTracerAllowed is null)
            {
                return null;
            }
            if (gothicArchTracerAllowed is false)
            {
                return GothicArchTracerMode.Forbidden;
            }
            // A tooth without the parameter set counts as Default. The aggregate below later
            // replaces Default with the configured mode.
            if (t.GetConstructionParamIfSet(ConstructionParam.GothicArchTracerMode, false) is null)
            {
                return GothicArchTracerMode.Default;
            }
            return t.GetConstructionParamAsEnum(ConstructionParam.GothicArchTracerMode, GothicArchTracerMode.Default);
        }
        /// <summary>
        /// Gets the Gothic arch tracer mode. 
        /// </summary>
        /// <param name="teeth"></param>
        /// <returns>the mode, null is it should not be used at all</returns>
        public static GothicArchTracerMode? GetGothicArchTracerMode(List<Tooth> teeth)
        {
            //a situation that can not really happen, but needs to be treated.
            if (teeth is null || teeth.Count == 0)
            {
                return null;
            }
            GothicArchTracerMode? retVal = null;
            GothicArchTracerMode? result;
            foreach (var t in teeth)
            {
                result = GetGothicArchTracerMode(t);
                if (result is not null)
                {
                    /*  Note: workflow depends on correct implicit calculation of the tracer.
                        Implicit calculation happens when there are several teeth, when the tracer is forbidden 
                        or the tracer mode is default.
                        All other modes used here (Enforced) have no override in implicit calculation.
                    */
                    if (result == GothicArchTracerMode.Forbidden)
                    {
                        return GothicArchTracerMode.Forbidden;
                    }
                    // Once a specific mode is held, a later Default tooth never replaces it,
                    // whatever Default's place in the enum. For example, Enforced followed by
                    // Default stays Enforced.
                    if (retVal is not null && retVal != GothicArchTracerMode.Default && result == GothicArchTracerMode.Default)
                    {
                        // favor mixed cases
                        continue;
                    }
                    // Otherwise the higher enum value wins, so declaration order of
                    // GothicArchTracerMode decides between specific modes.
                    if (retVal is null || result > retVal)
                    {
                        retVal = result;
                    }
                }
            }
            if(retVal is null)
            {
                return null;
            }
            if(retVal is not null && retVal == GothicArchTracerMode.Default)
            {
                return (GothicArchTracerMode)Config.ApplicationSettings.GothicArchTracerModeDefault;
            }
            return retVal;
        }
        /// <summary>
        /// Checks if the given teeth are prosthetic bite templates and occlusal plane registrations are allowed.
        /// </summary>
        /// <param name="teeth"></param>
        /// <param name="checkJaw">if the configuration should be checked, for a pair of teeth</param>
        /// <returns>State of occlusal plane registration with respect to prosthetic bite templates: null not a bite template, true is a pair and OK, false not OK</returns>
        public static bool? IsProstheticBiteTemplateAndAllowed(List<Tooth> teeth, bool checkJaw=true)
        {
            // Null for an empty list, or when no tooth in it is a bite template. One bite template
            // tooth is enough to go on.
            if (teeth is null || teeth.Count == 0)
            {
                return null;
            }
            if (teeth.Any(t => t.ReconstructionType == ReconstructionType.ProstheticBiteTemplate) is false)
            {
                return null;
            }
            // is not licensed?
            if (Config.ApplicationSettings.ProstheticBiteTemplateEnabled is false)
            {
                return false;
            }
            // is single jaw and device does not allow it?
            if (checkJaw && IsSupportedProstheticBiteTemplateCase(teeth[0].Jaw) is false)
            {
                return false;
            }
            // When the generic workflow is off, only an Enforced tracer mode allows the bite
            // template. A null mode counts as Forbidden and gives false.
            if (Config.ApplicationSettings.GenericProstheticBiteTemplateWorkflowEnabled is false)
            {
                // is enforced -> we are in a situation where we do not allow those with occlusal plane registration.
                return GetGothicArchTracerMode(teeth).GetValueOrDefault(GothicArchTracerMode.Forbidden) is GothicArchTracerMode.Enforced;
            }
            return true;
        }

        /// <summary>
        /// Null jaw gives false. Example: upper valid, lower not, gives false with single-jaw
        /// support off and true with it on.
        /// </summary>
        private static bool IsSupportedProstheticBiteTemplateCase(Jaw jaw)
        {
            if (jaw is null)
            {
                return false;
            }
            bool singleJawValid = Config.ApplicationSettings.SingleJawProstheticBiteTemplateEnabled;
            bool upperValid = IsProstheticBiteTemplateAndAllowed(jaw.UpperTeeth, checkJaw: false) == true;
            bool lowerValid = IsProstheticBiteTemplateAndAllowed(jaw.LowerTeeth, checkJaw: false) == true;

            return (upperValid && lowerValid) || (singleJawValid && (upperValid || lowerValid));
        }

        /// <summary>
        /// Check if a single jaw bite template is currently not supported case.
        /// This check is explicitly used to handle UI flows in bridge placement.
        /// </summary>
        public static bool IsSingleJawBiteTemplateCaseButNotSupported(Jaw jaw)
        {
            if (Config.ApplicationSettings.SingleJawProstheticBiteTemplateEnabled)
            {
                return false;
            }
            bool upperValid = IsProstheticBiteTemplateAndAllowed(jaw.UpperTeeth, checkJaw: false) == true;
            bool lowerValid = IsProstheticBiteTemplateAndAllowed(jaw.LowerTeeth, checkJaw: false) == true;
            bool stateIsXOR = upperValid != lowerValid;
            return stateIsXOR;
        }
        /// <summary>
        /// Check if we are in a case where the occlusal plane registration is supported.
        /// </summary>
        /// <param name="teeth">the tooth to check</param>
        /// <returns>true: supported, false: not</returns>
        public static bool IsOcclusalPlaneRegistrationSupported(List<Tooth> teeth)
        {
            // Only the jaw of the first tooth is used. Its upper and lower teeth are judged, not
            // the teeth passed in.
            if (teeth is  null || teeth.Count == 0 || teeth[0].Jaw is null)
            {
                return false;
            }
            bool singleJawValid = Config.ApplicationSettings.SingleJawOcclusalPlaneRegistrationEnabled;
            // A null mode for a side counts as Forbidden, so that side is treated as not valid.
            bool upperValid = GetOcclusalPlaneRegistrationMode(teeth[0].Jaw.UpperTeeth).GetValueOrDefault(OcclusalPlaneRegistrationMode.Forbidden) != OcclusalPlaneRegistrationMode.Forbidden;
            bool lowerValid = GetOcclusalPlaneRegistrationMode(teeth[0].Jaw.LowerTeeth).GetValueOrDefault(OcclusalPlaneRegistrationMode.Forbidden) != OcclusalPlaneRegistrationMode.Forbidden;
            return (upperValid && lowerValid) || (singleJawValid && (upperValid || lowerValid));
        }
    }
}
