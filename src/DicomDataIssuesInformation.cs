/*
 * Captures issue-relevant values from a DicomScan's loaded series and reports which problems were
 * found, through derived flags and translated detail texts. Update copies the error flags, image
 * type, first-image spacing, slice positioning error and modality, and picks a translated label
 * for the scan's role in its jaw. The Has… properties then judge those copied values against fixed
 * limits, and each …Details property formats the matching translated message. Because the checks
 * read only the copied values, they reflect the scan as of the last Update, not its live state.
 * The class is XML-serializable, with the detail texts excluded.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace EvreNor
{
    [Serializable]
    public class DicomDataIssuesInformation
    {
        public DicomSeries.RecoverableErrorFlags RecoverableErrorFlags;
        public double MaxSlicePositioningError;
        /// <summary>
        /// Starts at negative infinity on every axis and keeps that value until an Update finds a
        /// usable series.
        /// </summary>
        public Vec3 Spacing = Vec3.NegativeInfinity;

        public string ImageType = string.Empty;
        public string Modality = string.Empty;

        /// <summary>
        /// Public parameterless constructor, which XmlSerializer needs in order to create instances
        /// when reading.
        /// </summary>
        public DicomDataIssuesInformation()
        {
        }

        public DicomDataIssuesInformation(DicomScan dicomScan)
        {
            // Fills the fields right away; if the scan fails Update's guard, the defaults above
            // remain.
            Update(dicomScan);
        }

        /// <summary>
        /// Follows XmlSerializer's …Specified convention: when no flag bit is set, this returns
        /// false and the RecoverableErrorFlags field is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool RecoverableErrorFlagsSpecified => RecoverableErrorFlags != (DicomSeries.RecoverableErrorFlags)0u;

        /// <summary>
        /// Update changes this only when the scan matches one of the jaw roles it checks, so it can
        /// stay null or keep an older label.
        /// </summary>
        public string DatasetDescriptor { get; set; }

        /// <summary>
        /// Updates the dicom data issues.
        /// </summary>
        /// <param name="dicomScan">The dicom scan.</param>
        public void Update(DicomScan dicomScan)
        {
            // If any condition fails, Update does nothing and all earlier values stay; the
            // ImageCount check also protects the Images[0] access below.
            if (dicomScan != null && dicomScan.IsDisposedViewerObject == false && dicomScan.LoadedSeries != null &&
                dicomScan.LoadedSeries.ImageCount > 0)
            {
                var dicomSeries = dicomScan.LoadedSeries;
                RecoverableErrorFlags = dicomSeries.RecoverableErrors;
                ImageType = dicomSeries.ImageType;
                // Only the first image's spacing is taken, so the resolution and slice-distance
                // checks treat it as the spacing of the whole series.
                Spacing = dicomSeries.Images[0].Spacing;
                MaxSlicePositioningError = dicomScan.MaxSlicePositioningError;
                Modality = dicomSeries.Modality;

                if (dicomScan.Jaw != null)
                {
                    // A scan equal to the jaw's first head scan is labelled as patient data, and
                    // this branch takes precedence over the prosthesis checks below.
                    if (dicomScan.Jaw.DicomHeadScans.Any() && dicomScan.Equals(dicomScan.Jaw.DicomHeadScans[0]))
                    {
                        DatasetDescriptor = ConfigBase.Translation[
                            "OverviewDetectedButAcceptedDICOMDataIssues.DicomDatasetDescriptor.Patient"];
                    }
                    else if (Config.ApplicationSettings.ImplantPlanningMode &&
                             dicomScan.Jaw.ImplantPlanningData != null)
                    {
                        // Reached only in implant planning mode: the static-jaw prosthesis scan is
                        // labelled with the jaw selected for planning.
                        if (dicomScan.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw != null &&
                            dicomScan.Equals(dicomScan.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw
                                .DicomScan))
                        {
                            DatasetDescriptor = (dicomScan.Jaw.ImplantPlanningData.SelectedJawForPlanning ==
                                                 JawType.Upper)
                                ? ConfigBase.Translation[
                                    "OverviewDetectedButAcceptedDICOMDataIssues.DicomDatasetDescriptor.Prosthesis.UpperJaw"]
                                : ConfigBase.Translation[
                                    "OverviewDetectedButAcceptedDICOMDataIssues.DicomDatasetDescriptor.Prosthesis.LowerJaw"];
                        }
                        else if (dicomScan.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw != null &&
                                 dicomScan.Equals(dicomScan.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan))
                        {
                            // The moving-jaw prosthesis is labelled with the jaw opposite to
                            // the one selected for planning.
                            DatasetDescriptor = (dicomScan.Jaw.ImplantPlanningData.SelectedJawForPlanning ==
                                                 JawType.Upper)
                                ? ConfigBase.Translation[
                                    "OverviewDetectedButAcceptedDICOMDataIssues.DicomDatasetDescriptor.Prosthesis.LowerJaw"]
                                : ConfigBase.Translation[
                                    "OverviewDetectedButAcceptedDICOMDataIssues.DicomDatasetDescriptor.Prosthesis.UpperJaw"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maximum voxel spacing in implant planning mode.
        /// </summary>
        private double MaxVoxelSpacing => 0.6;

        #region Wrong SOPClassUID

        /// <summary>
        /// True when the WrongDicomReadTypeFileMetaInfoAttribute bit is set in the copied flags.
        /// </summary>
        public bool HasWrongSOPClassUID =>
            (RecoverableErrorFlags & DicomSeries.RecoverableErrorFlags.WrongDicomReadTypeFileMetaInfoAttribute) !=
            (DicomSeries.RecoverableErrorFlags)0;

        [XmlIgnore]
        public string WrongSOPClassUIDDetails =>
            ConfigBase.Translation["OverviewDetectedButAcceptedDICOMDataIssues.IssueType.WrongSOPClassUID.Details"];

        #endregion

        #region Wrong ImageType

        public bool HasWrongImageType
        {
            get
            {
                // A null or empty ImageType counts as not wrong; any other value that is not
                // exactly "AXIAL" or "VOLUME" (case-sensitive) is flagged.
                if (!string.IsNullOrEmpty(ImageType) && ImageType != "AXIAL" && ImageType != "VOLUME")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Inserts the copied ImageType into the translated message.
        /// </summary>
        [XmlIgnore]
        public string WrongImageTypeDetails => ConfigBase.Translation.StringFormat(
            "OverviewDetectedButAcceptedDICOMDataIssues.IssueType.WrongImageType.Details", ImageType);

        #endregion

        #region Low Spatial Resolution

        /// <summary>
        /// Gets a value indicating whether the Dicom Data has a low spatial resolution.
        /// </summary>
        public bool HasLowSpatialResolution
        {
            get
            {
                // Each axis is rounded to three decimals before it is compared with the 0.6 limit,
                // so 0.6004 rounds to 0.6 and passes, while 0.6006 rounds to 0.601 and is flagged.
                if (Math.Round(Spacing.x, 3) > MaxVoxelSpacing || Math.Round(Spacing.y, 3) > MaxVoxelSpacing ||
                    Math.Round(Spacing.z, 3) > MaxVoxelSpacing)
                {
                    return true;
                }

                return false;
            }
        }

        [XmlIgnore]
        public string LowSpatialResolutionDetails
        {
            get
            {
                // Reports the largest of the three axis spacings next to the limit, both rounded
                // to three decimals and formatted with the invariant culture so the decimal
                // separator is a point regardless of locale.
                var maxSpacing = Math.Round(Math.Max(Math.Max(Spacing.x, Spacing.y), Spacing.z), 3)
                    .ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                var maxVoxelSpacing = Math.Round(MaxVoxelSpacing, 3)
                    .ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                return ConfigBase.Translation.StringFormat(
                    "OverviewDetectedButAcceptedDICOMDataIssues.IssueType.LowResolution.Details", maxSpacing,
                    maxVoxelSpacing);
            }
        }

        #endregion

        #region Large Slice Distance Deviation

        public bool HasLargeSliceDistanceDeviation
        {
            get
            {
                // The tolerance is 1% of the z spacing: with a z spacing of 0.3 it is 0.003, so a
                // positioning error of 0.0031 is flagged. Both sides are rounded to five decimals
                // first.
                var maxErrorTolerated = Spacing.z * 0.01;
                return Math.Round(MaxSlicePositioningError, 5) > Math.Round(maxErrorTolerated, 5);
            }
        }


        [XmlIgnore]
        public string LargeSliceDistanceDeviationDetails
        {
            get
            {
                // Recomputes the same 1% tolerance as HasLargeSliceDistanceDeviation; the two must
                // change together, or the message will not match the check.
                var maxErrorTolerated = Spacing.z * 0.01;
                var maxError = Math.Round(MaxSlicePositioningError, 5)
                    .ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                var tol = Math.Round(maxErrorTolerated, 5)
                    .ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                return ConfigBase.Translation.StringFormat(
                    "OverviewDetectedButAcceptedDICOMDataIssues.IssueType.LargeSliceDistanceDeviation.Details",
                    maxError, tol);
            }
        }

        #endregion

        #region dicomDirMismatch

        /// <summary>
        /// True when the DICOMDIRCorrectedMismatchInstanceUID bit is set in the copied flags.
        /// </summary>
        public bool HasDICOMDIRInstanceUIDMismatch =>
            (RecoverableErrorFlags &
             DicomSeries.RecoverableErrorFlags.DICOMDIRCorrectedMismatchInstanceUID) !=
            (DicomSeries.RecoverableErrorFlags)0;

        [XmlIgnore]
        public string DICOMDIRInstanceUIDMismatchDetails =>
            ConfigBase.Translation[
                "OverviewDetectedButAcceptedDICOMDataIssues.IssueType.DICOMDIRInstanceUIDMismatch.Details"];

        #endregion

        /// <summary>
        /// Checked only when the DICOM view runs in medical mode; there, any modality other than
        /// exactly "CT" or "DX", including the empty default, is flagged.
        /// </summary>
        public bool HasUnexpectedModality => Config.ApplicationSettings.DicomViewControlRunsInMedicalMode
                                             && Modality != "CT" && Modality != "DX";

        [XmlIgnore]
        public string UnexpectedModalityDetails => ConfigBase.Translation.StringFormat(
            "OverviewDetectedButAcceptedDICOMDataIssues.IssueType.UnexpectedModality.Details", Modality);

        #region Unknown error

        /// <summary>
        /// Masks out the two bits that have their own checks, so any remaining bit counts; for
        /// example, flags holding only the DICOMDIR mismatch bit give false here.
        /// </summary>
        public bool HasUnknownError =>
            (RecoverableErrorFlags &
             ~(DicomSeries.RecoverableErrorFlags.WrongDicomReadTypeFileMetaInfoAttribute |
               DicomSeries.RecoverableErrorFlags.DICOMDIRCorrectedMismatchInstanceUID)) !=
            (DicomSeries.RecoverableErrorFlags)0;

        [XmlIgnore]
        public string UnknownErrorDetails =>
            ConfigBase.Translation[
                "OverviewDetectedButAcceptedDICOMDataIssues.IssueType.UnknownError.Details"];

        #endregion

        /// <summary>
        /// Stops at the first check that returns true, so later checks such as
        /// HasUnexpectedModality may not be evaluated.
        /// </summary>
        public bool HasAnyDetectedDicomDataIssues =>
            HasWrongSOPClassUID
            || HasWrongImageType
            || HasLowSpatialResolution
            || HasLargeSliceDistanceDeviation
            || HasDICOMDIRInstanceUIDMismatch
            || HasUnknownError
            || HasUnexpectedModality;
    }
}
