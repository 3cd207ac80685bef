/*
 * Holds fixed string pieces for implant planning output (a file extension, filename markers, jaw
 * suffixes, file descriptions and metadata labels) plus one helper that builds a translated short
 * label for a tooth's implant axis object.
 */
namespace EvreNor
{
    public class ImplantPlanningNaming
    {
        public const string ImplantPlanningExtension = ".implantPlanningInfo";

        /// <summary>
        /// The markers and jaw suffixes in this class carry a leading hyphen, while the
        /// descriptions and labels carry none.
        /// </summary>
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

        public const string ImplantPlanningDualScanExtractedMeshProsthesisMetaDataLabel = "dualScanExtractedMeshProsthesisFileName";

        public const string VirtualToothExtractionMeshFileDicomCoordinatesMetaDataLabel = "VirtualExtractionImplantPlanningFileNameDicomCoordinates";
        public const string VirtualToothExtractionMeshFileScanCoordinatesMetaDataLabel = "VirtualExtractionImplantPlanningFileNameScanCoordinates";

        public static string GetNameShortForImplantDirectionObject(Tooth tooth)
        {
            // Joins the translated text for the key ImplantAxesDescriptionNameShort with the
            // tooth's display number in parentheses; with a translation of "Axis" and a display
            // number of "36" the result is "Axis (36)". A null tooth makes the member access
            // throw.
            return DentalConfig.ConfigBase.Translation["ImplantAxesDescriptionNameShort"] + " (" + tooth.ToothNumberForDisplay + ")";
        }
    }
}
