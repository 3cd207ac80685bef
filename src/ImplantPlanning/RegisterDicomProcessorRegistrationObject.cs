/*
 * Holds a registration mesh as two tooth parts, one in the primary view and one in a helping view,
 * and forwards display, visibility, opacity, bounding-box and removal requests to whichever part
 * exists. It can also switch the primary part to the prosthesis-mesh type and back.
 * ChangePartTypeToProsthesisMesh saves the original type and name override, and ResetPartType
 * restores them; both need both parts present.
 */
namespace EvreNor.ImplantPlanning
{
    using System;

    using DentalBaseDotNet;

    using Config = DentalConfig.Config;

    /// <summary>
    /// With [Serializable], binary serialization includes every field, including the private saved
    /// part type.
    /// </summary>
    [Serializable]
    public class RegisterDicomProcessorRegistrationObject
    {
        /// <summary>
        /// Every method and property null-checks this part before using it.
        /// </summary>
        public ToothPart RegistrationObjectInPrimaryView;

        public ToothPart RegistrationObjectInHelpingView;

        /// <summary>
        /// Same value that ChangePartTypeToProsthesisMesh checks and assigns, although that method
        /// names the enum member directly.
        /// </summary>
        public const ToothPartType PROSTHESIS_MESH_PART_TYPE = ToothPartType.DualScanExtractedProsthesisMesh;

        /// <summary>
        /// Stays ToothPartType.Undefined until ChangePartTypeToProsthesisMesh has run once.
        /// ResetPartType treats Undefined as "nothing to restore".
        /// </summary>
        private ToothPartType _registrationObjectInPrimaryViewOriginalPartType;
        /// <summary>
        /// Saved by ChangePartTypeToProsthesisMesh and written back by ResetPartType; it is empty
        /// until the first change.
        /// </summary>
        public string RegistrationObjectInPrimaryViewOriginalNameOverrideForDisplay = string.Empty;

        public RegisterDicomProcessorRegistrationObject()
        {
            RegistrationObjectInPrimaryView = null;
            RegistrationObjectInHelpingView = null;
        }

        /// <summary>
        /// NameShort reflects the part's type and override as they stood at the last
        /// UpdateShortName call.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (RegistrationObjectInPrimaryView == null)
                {
                    return string.Empty;
                }

                return RegistrationObjectInPrimaryView.NameShort;
            }
        }

        public string ToolTip
        {
            get
            {
                if (RegistrationObjectInPrimaryView == null)
                {
                    return string.Empty;
                }

                return RegistrationObjectInPrimaryView.FileName;
            }
        }

        /// <summary>
        /// Affects only the primary part; the helping part's visibility is untouched.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            if (RegistrationObjectInPrimaryView != null)
            {
                RegistrationObjectInPrimaryView.Visible = visible;
            }
        }

        public void SetOpacityOfTargetInHelpingView(float opacity)
        {
            if (RegistrationObjectInHelpingView != null)
            {
                RegistrationObjectInHelpingView.Opacity = opacity;
            }
        }

        /// <summary>
        /// With no primary part this returns default(OBox3) rather than throwing.
        /// </summary>
        public OBox3 ComputeOrientedBoundingBox()
        {
            if (RegistrationObjectInPrimaryView == null)
            {
                return default(OBox3);
            }

            return RegistrationObjectInPrimaryView.BoundingBoxO;
        }

        /// <summary>
        /// RemovePart runs on each existing part. Only with alsoDisposeParts are the parts also
        /// disposed and their fields cleared; otherwise the fields keep pointing at the removed
        /// parts.
        /// </summary>
        public void RemoveParts(bool alsoDisposeParts = true)
        {
            if (RegistrationObjectInPrimaryView != null)
            {
                RegistrationObjectInPrimaryView.RemovePart();
                if (alsoDisposeParts)
                {
                    RegistrationObjectInPrimaryView.Dispose();
                    RegistrationObjectInPrimaryView = null;
                }
            }

            if (RegistrationObjectInHelpingView != null)
            {
                RegistrationObjectInHelpingView.RemovePart();
                if (alsoDisposeParts)
                {
                    RegistrationObjectInHelpingView.Dispose();
                    RegistrationObjectInHelpingView = null;
                }
            }
        }

        public void ChangePartTypeToProsthesisMesh()
        {
            // Returning early when the part already has the prosthesis type keeps a second call
            // from overwriting the saved original with the prosthesis type itself.
            if (RegistrationObjectInPrimaryView == null ||
                RegistrationObjectInHelpingView == null ||
                RegistrationObjectInPrimaryView.PartType == ToothPartType.DualScanExtractedProsthesisMesh)
            {
                return;
            }

            // The original values must be saved before the overwrite below, or ResetPartType would
            // have nothing to restore.
            _registrationObjectInPrimaryViewOriginalPartType = RegistrationObjectInPrimaryView.PartType;
            RegistrationObjectInPrimaryViewOriginalNameOverrideForDisplay = RegistrationObjectInPrimaryView.NameOverrideForDisplay;

            RegistrationObjectInPrimaryView.PartType = ToothPartType.DualScanExtractedProsthesisMesh;
            // The override is cleared before UpdateShortName, so NameShort, and with it
            // DisplayName, is refreshed from the new state.
            RegistrationObjectInPrimaryView.NameOverrideForDisplay = string.Empty;
            RegistrationObjectInPrimaryView.UpdateShortName();

            // The configuration key is the enum member's name, here
            // "DualScanExtractedProsthesisMesh".
            RegistrationObjectInHelpingView.ColorDiffuse = Config.ColorParams.GetColor(ToothPartType.DualScanExtractedProsthesisMesh.ToString());
        }

        public void ResetPartType()
        {
            // Undefined means no change has been recorded, so there is nothing to restore. The
            // saved type is not cleared afterwards, so repeated resets reapply the same values.
            if (RegistrationObjectInPrimaryView == null ||
                RegistrationObjectInHelpingView == null ||
                _registrationObjectInPrimaryViewOriginalPartType == ToothPartType.Undefined)
            {
                return;
            }

            RegistrationObjectInPrimaryView.PartType = _registrationObjectInPrimaryViewOriginalPartType;
            RegistrationObjectInPrimaryView.NameOverrideForDisplay = RegistrationObjectInPrimaryViewOriginalNameOverrideForDisplay;
            RegistrationObjectInPrimaryView.UpdateShortName();

            // Recolours the helping part using the original type's name as the configuration key.
            RegistrationObjectInHelpingView.ColorDiffuse = Config.ColorParams.GetColor(_registrationObjectInPrimaryViewOriginalPartType.ToString());
        }
    }
}
