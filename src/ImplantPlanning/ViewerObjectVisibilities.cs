/*
 * Presets, one per processor step, of which viewer objects are shown, held as nullable flags. Each
 * static property builds a new instance on every access, so callers can adjust their copy freely.
 * A null flag means the preset says nothing about that object. Only PlanningFinishedVisibilities
 * and VisibleInSelectDICOMAlignmentWorkflowProcessor set all seven flags.
 */
namespace EvreNor.ImplantPlanning
{
    public class ViewerObjectVisibilities
    {
        /// <summary>
        /// Set in every preset: true in all but the last five, which set it false.
        /// </summary>
        public bool? DicomObjectVisible;

        /// <summary>
        /// Set only by the planning-finished and DICOM alignment presets, both times to false.
        /// </summary>
        public bool? DicomRegistrationMeshVisible;

        /// <summary>
        /// Set in every preset, and true only for jaw-ridge definition and implant-planning info
        /// generation.
        /// </summary>
        public bool? PanoramicCurveVisible;

        /// <summary>
        /// True only in PlanningFinishedVisibilities; several presets leave it null.
        /// </summary>
        public bool? ImplantTextObjectsVisible;

        /// <summary>
        /// True only in the info-generation and planning-finished presets.
        /// </summary>
        public bool? ImplantDirectionObjectsVisible;

        /// <summary>
        /// No preset sets this true; each either sets it false or leaves it null.
        /// </summary>
        public bool? DentalMarkupObjectsVisible;

        /// <summary>
        /// Only the mandibular canal and implant positioning presets set this true; the last five
        /// leave it null.
        /// </summary>
        public bool? ShowDicomInStippleAlpha;

        /// <summary>
        /// Leaves DicomRegistrationMeshVisible and DentalMarkupObjectsVisible null.
        /// </summary>
        public static ViewerObjectVisibilities BoneDensityReferenceDefinitionProcessorVisibilities =>
            new ViewerObjectVisibilities
            {
                DicomObjectVisible = true,
                PanoramicCurveVisible = false,
                ImplantDirectionObjectsVisible = false,
                ImplantTextObjectsVisible = false,
                ShowDicomInStippleAlpha = false,
            };

        /// <summary>
        /// Same values as the bone-density preset.
        /// </summary>
        public static ViewerObjectVisibilities JawPlaneProcessorVisibilities =>
            new ViewerObjectVisibilities
            {
                DicomObjectVisible = true,
                PanoramicCurveVisible = false,
                ImplantTextObjectsVisible = false,
                ImplantDirectionObjectsVisible = false,
                ShowDicomInStippleAlpha = false,
            };

        /// <summary>
        /// Sets every flag except DicomRegistrationMeshVisible, showing only the DICOM object.
        /// </summary>
        public static ViewerObjectVisibilities RegisterDicomProcessorVisibilities
        {
            get
            {
                return new ViewerObjectVisibilities
                {
                    DicomObjectVisible = true,
                    PanoramicCurveVisible = false,
                    ImplantTextObjectsVisible = false,
                    ImplantDirectionObjectsVisible = false,
                    DentalMarkupObjectsVisible = false,
                    ShowDicomInStippleAlpha = false,
                };
            }
        }

        /// <summary>
        /// Same values as the register-DICOM preset.
        /// </summary>
        public static ViewerObjectVisibilities RegisterDicomToDicomProcessorVisibilities
        {
            get
            {
                return new ViewerObjectVisibilities
                {
                    DicomObjectVisible = true,
                    PanoramicCurveVisible = false,
                    ImplantTextObjectsVisible = false,
                    ImplantDirectionObjectsVisible = false,
                    DentalMarkupObjectsVisible = false,
                    ShowDicomInStippleAlpha = false,
                };
            }
        }

        /// <summary>
        /// Matches the bone-density preset except that the panoramic curve is shown.
        /// </summary>
        public static ViewerObjectVisibilities JawRidgeDefinitionProcessorVisibilities =>
            new ViewerObjectVisibilities
            {
                DicomObjectVisible = true,
                PanoramicCurveVisible = true,
                ImplantDirectionObjectsVisible = false,
                ImplantTextObjectsVisible = false,
                ShowDicomInStippleAlpha = false,
            };

        /// <summary>
        /// Leaves the registration mesh, implant text, implant direction and markup flags null.
        /// </summary>
        public static ViewerObjectVisibilities MandibularCanalDefinitionProcessorVisibilities =>
            new ViewerObjectVisibilities
            {
                DicomObjectVisible = true,
                PanoramicCurveVisible = false,
                ShowDicomInStippleAlpha = true,
            };

        /// <summary>
        /// Same values as the register-DICOM preset.
        /// </summary>
        public static ViewerObjectVisibilities ChangeImplantTypeProcessorVisibilities
        {
            get
            {
                return new ViewerObjectVisibilities
                {
                    DicomObjectVisible = true,
                    PanoramicCurveVisible = false,
                    ImplantTextObjectsVisible = false,
                    ImplantDirectionObjectsVisible = false,
                    DentalMarkupObjectsVisible = false,
                    ShowDicomInStippleAlpha = false,
                };
            }
        }

        /// <summary>
        /// Same values as the register-DICOM preset.
        /// </summary>
        public static ViewerObjectVisibilities LoadBridgeModelsForBackwardPlanningProcessorVisibilities
        {
            get
            {
                return new ViewerObjectVisibilities
                {
                    DicomObjectVisible = true,
                    PanoramicCurveVisible = false,
                    ImplantTextObjectsVisible = false,
                    ImplantDirectionObjectsVisible = false,
                    DentalMarkupObjectsVisible = false,
                    ShowDicomInStippleAlpha = false,
                };
            }
        }

        /// <summary>
        /// Same values as the register-DICOM preset.
        /// </summary>
        public static ViewerObjectVisibilities CorrectPlacementForBackwardPlanningProcessorVisibilities
        {
            get
            {
                return new ViewerObjectVisibilities
                {
                    DicomObjectVisible = true,
                    PanoramicCurveVisible = false,
                    ImplantTextObjectsVisible = false,
                    ImplantDirectionObjectsVisible = false,
                    DentalMarkupObjectsVisible = false,
                    ShowDicomInStippleAlpha = false,
                };
            }
        }

        /// <summary>
        /// Same values as the mandibular canal preset, listed in a different order.
        /// </summary>
        public static ViewerObjectVisibilities ImplantPositioningProcessorVisibilities => new ViewerObjectVisibilities
        {
            DicomObjectVisible = true,
            ShowDicomInStippleAlpha = true,
            PanoramicCurveVisible = false,
        };

        /// <summary>
        /// Shows the DICOM object, the panoramic curve and implant directions; implant text, markup
        /// and the registration mesh stay null.
        /// </summary>
        public static ViewerObjectVisibilities ImplantPlanningInfoGenerationProcessorVisibilities => new ViewerObjectVisibilities
        {
            DicomObjectVisible = true,
            PanoramicCurveVisible = true,
            ImplantDirectionObjectsVisible = true,
            ShowDicomInStippleAlpha = false,
        };

        /// <summary>
        /// Sets all seven flags: it shows the DICOM object, implant text and implant directions and
        /// hides the rest.
        /// </summary>
        public static ViewerObjectVisibilities PlanningFinishedVisibilities => new ViewerObjectVisibilities
        {
            DicomObjectVisible = true,
            DicomRegistrationMeshVisible = false,
            PanoramicCurveVisible = false,
            ImplantTextObjectsVisible = true,
            ImplantDirectionObjectsVisible = true,
            DentalMarkupObjectsVisible = false,
            ShowDicomInStippleAlpha = false,
        };

        /// <summary>
        /// Sets all seven flags and shows only the DICOM object.
        /// </summary>
        public static ViewerObjectVisibilities VisibleInSelectDICOMAlignmentWorkflowProcessor
        {
            get
            {
                return new ViewerObjectVisibilities
                {
                    DicomObjectVisible = true,
                    DicomRegistrationMeshVisible = false,
                    PanoramicCurveVisible = false,
                    ImplantTextObjectsVisible = false,
                    ImplantDirectionObjectsVisible = false,
                    DentalMarkupObjectsVisible = false,
                    ShowDicomInStippleAlpha = false,
                };
            }
        }

        /// <summary>
        /// Hides the DICOM object, panoramic curve, implant text, directions and markup, and leaves
        /// the registration mesh and stipple flags null.
        /// </summary>
        public static ViewerObjectVisibilities VisibleInExtractSurgicalGuideBottomProcessor => new ViewerObjectVisibilities
        {
            PanoramicCurveVisible = false,
            ImplantTextObjectsVisible = false,
            ImplantDirectionObjectsVisible = false,
            DentalMarkupObjectsVisible = false,
            DicomObjectVisible = false,
        };

        /// <summary>
        /// Same values as the extract-surgical-guide-bottom preset.
        /// </summary>
        public static ViewerObjectVisibilities VisibleInEditMeshForImplantPlanningProcessor => new ViewerObjectVisibilities
        {
            PanoramicCurveVisible = false,
            ImplantTextObjectsVisible = false,
            ImplantDirectionObjectsVisible = false,
            DentalMarkupObjectsVisible = false,
            DicomObjectVisible = false,
        };

        /// <summary>
        /// Same values as the extract-surgical-guide-bottom preset.
        /// </summary>
        public static ViewerObjectVisibilities VisibleInVirtualToothExtractionProcessor => new ViewerObjectVisibilities
        {
            PanoramicCurveVisible = false,
            ImplantTextObjectsVisible = false,
            ImplantDirectionObjectsVisible = false,
            DentalMarkupObjectsVisible = false,
            DicomObjectVisible = false,
        };

        /// <summary>
        /// Same values as the extract-surgical-guide-bottom preset.
        /// </summary>
        public static ViewerObjectVisibilities VisibleInFreeformSurgicalGuideProcessor => new ViewerObjectVisibilities
        {
            PanoramicCurveVisible = false,
            ImplantTextObjectsVisible = false,
            ImplantDirectionObjectsVisible = false,
            DentalMarkupObjectsVisible = false,
            DicomObjectVisible = false,
        };

        /// <summary>
        /// Same values as the extract-surgical-guide-bottom preset.
        /// </summary>
        public static ViewerObjectVisibilities VisibleInSurgicalGuideBottomProcessor => new ViewerObjectVisibilities
        {
            PanoramicCurveVisible = false,
            ImplantTextObjectsVisible = false,
            ImplantDirectionObjectsVisible = false,
            DentalMarkupObjectsVisible = false,
            DicomObjectVisible = false,
        };
    }
}
