/*
 * Holds the fixed strings the implant-planning code uses for output file names, extensions and
 * markers, for tagging meshes by coordinate frame and jaw, and for keying values stored as mesh
 * data, plus one helper that builds a short display name for a tooth's implant direction object.
 * Every member is const or static, so nothing here holds state.
 */
using DentalConfig;

namespace EvreNor
{
    public class ImplantPlanningNaming
    {
        #region constants

        /// <summary>
        /// These tags tell a mesh kept in scan coordinates from one kept in DICOM coordinates; the
        /// two virtual extraction labels below exist once per frame for the same reason.
        /// </summary>
        public const string ImplantPlanningMeshScanCoords = "ScanCoords";
        public const string ImplantPlanningMeshDicomCoords = "DicomCoords";
        /// <summary>
        /// Const values are compiled into each caller, so a changed value needs those callers
        /// rebuilt and no longer matches names already written with the old value.
        /// </summary>
        public const string ImplantPlanningExtension = ".implantPlanningInfo";
        public const string ImplantPlanningFilenameMarker = "-implantplan";
        public const string ImplantPlanningImplantMeshFileDescription = "implant";
        public const string ImplantPlanningAccumulatedMeshFileDescription = "accumulatedMesh";
        public const string ImplantPlanningNerveMeshFileDescription = "Nerve";
        public const string ImplantPlanningOutputZipFileDescription = "planningFiles";
        public const string ImplantPlanningReportFileDescription = "planningReport";
        public const string ImplantPlanningInfo = "planningInfo";
        public const string ImplantPlanningFinalScene = "planningScene";
        public const string ImplantPlanningUpperJawSuffix = "-upperjaw";
        public const string ImplantPlanningLowerJawSuffix = "-lowerjaw";
        public const string ImplantPlanningSHA256CheckFileDescription = "SHA256Checklist";
        public const string ImplantPlanningOutputErrorLogFileMarker = "-outputError";
        public const string ImplantPlanningDualScanProsthesisMeshDescription = "dualScanProsthesis";
        public const string ImplantPlanningVirtualToothExtractionMeshFileDescription = "virtualExtraction";
        public const string ImplantPlanningJawboneMeshFileDescription = "jawbone";
        public const string ImplantPlanningJawboneReductionMeshFileDescription = "jawboneReduction";
        /// <summary>
        /// The MeshDataLabel_ constants are keys for values stored with mesh data; the key is the
        /// string value, not the constant name, and several names differ from their values.
        /// </summary>
        public const string MeshDataLabel_ImplantPlanningDualScanExtractedMeshProsthesis = "dualScanExtractedMeshProsthesisFileName";
        public const string MeshDataLabel_ImplantPlanningDualScanExtractedMeshProsthesisBottom = "dualScanExtractedMeshProsthesisBottomFileName";
        public const string MeshDataLabel_VirtualToothExtractionMeshFileDicomCoordinates = "VirtualExtractionImplantPlanningFileNameDicomCoordinates";
        public const string MeshDataLabel_VirtualToothExtractionMeshFileScanCoordinates = "VirtualExtractionImplantPlanningFileNameScanCoordinates";
        public const string MeshDataLabel_HasFixedSceneOrientationAfterCTAlignment = "HasFixedSceneOrientationAfterCTAlignment";
        public const string MeshDataLabel_JawboneMeshFileName = "JawboneMeshFileName";
        public const string MeshDataLabel_AutomaticJawboneSegmentationThreshold = "AutomaticJawboneSegmentationThreshold";
        public const string MeshDataLabel_AutomaticJawboneSegmentationWasManuallyModified = "AutomaticJawboneSegmentationWasManuallyModified";
        public const string MeshDataLabel_JawboneMeshWasManuallyModified = "JawboneMeshWasManuallyModified";
        public const string MeshDataLabel_JawboneMeshInitialChecksum = "JawboneMeshInitialChecksum";
        public const string MeshDataLabel_ExtractedProsthesisMeshIsoThreshold = "ExtractedProsthesisMeshUsedIsoThreshold";
        /// <summary>
        /// The stored key is shorter than this constant's name suggests, so a lookup must go
        /// through the constant rather than a string typed from its name.
        /// </summary>
        public const string MeshDataLabel_CurrentChecksumOfProsthesisMeshForGingivaExtraction = "CurrentChecksumOfProsthesisMesh";
        public const string MeshDataLabel_ExtractedProsthesisMeshLoadToothPartMatrix = "LoadToothPartMatrix";
        public const string MeshDataLabel_ExtractedProsthesisMeshWasManuallyEdited = "ExtractedProsthesisMeshWasManuallyEdited";

        #endregion constants

        #region public methods

        public static string GetNameShortForImplantDirectionObject( Tooth tooth )
        {
            // Joins the translated text for the resource key with the tooth's display number in
            // parentheses; for example, translated text T and display number 36 give "T (36)". A
            // null tooth throws when its number is read.
            return ConfigBase.Translation["ImplantAxesDescriptionNameShort"] + " (" + tooth.ToothNumberForDisplay + ")";
        }

        #endregion public methods
    }
}
