using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;

namespace EvreNor
{
    //All data relevant for the design of a surgical guide must be defined within class SurgicalGuideDesignInformation. It gets serialized to a MeshData object in ToothPart Module if design is started.
    //Other classes use it from there.
    [Serializable]
    public class SurgicalGuideDesignInformation
    {
        //Only this member variable is defined for the most basic guide types!
        public SurgicalGuideData.GuideTypes SelectedGuideType;
        
        //Part for which the support rays are defined by raycasting 
        public ToothPart PartUsedForGuideDesign;

        //Part used for the design of the bottom of the generated surgical guide base mesh.
        public ToothPart PartUsedForBottomDesign;

        //ChecksumAtFirstSelection for first loaded base mesh for the surgical guide design session is stored here. It must be tracked through all loads of md from server or file.
        public string ChecksumAtFirstSelectionAsBaseMesh = string.Empty;

        //Set in Module HandleIDiviewEvents when surgical guide base mesh is selected. It is needed for all later processes.
        //Using + cases for one part based stackable and fixed guides.
        public SurgicalGuideData.SurgicalGuideWorkflows SurgicalGuideWorkflowMode = SurgicalGuideData.SurgicalGuideWorkflows.NONE;

        //If a SurgicalGuideDesignInformation or surgical guide base mesh data MD is loaded, that has flags SaveModifiedSurgicalGuideBaseMeshDuringOutputGeneration enabled, but the base mesh is not modified, output generation will crash with an exception. This happens, when a design is opened, but base mesh has not been loaded into the visualization hub.
        public bool SaveModifiedSurgicalGuideBaseMeshDuringOutputGeneration = false;

        //This property defines, whether a part is considered an extracted gingiva surface for surgical guide design.
        public bool DefineGingivaContactSurface
        {
            get
            {
                // A missing or disposed part never counts as a contact surface, whatever the guide
                // type.
                if (PartUsedForGuideDesign == null || PartUsedForGuideDesign.IsDisposedViewerObject)
                {
                    return false;
                }
                // Only scan data parts or an extracted dual scan prosthesis mesh qualify. An
                // unsegmented jaw is excluded once its extraction counter is above zero, which
                // means the virtual tooth extraction processor has overwritten it. A missing
                // counter counts as zero.
                if ((!ToothPartTypeCollection.ScanDataAll.Contains(PartUsedForGuideDesign.PartType) && PartUsedForGuideDesign.PartType != ToothPartType.DualScanExtractedProsthesisMesh) || (PartUsedForGuideDesign.PartType == ToothPartType.UnsegmentedJaw && PartUsedForGuideDesign.GetMeshData_Int(SurgicalGuideNaming.SurgicalGuideMeshDataModifiedByVirtualToothExtractionProcessor).GetValueOrDefault(0) > 0))
                {
                    return false;
                }
                else
                {
                    // Even a qualifying part becomes the contact surface only for gingiva
                    // supported guides.
                    return SelectedGuideType == SurgicalGuideData.GuideTypes.GINGIVA_SUPPORTED;
                }
            }
        }

        public bool EnableStackableGuideDesign = false;
        public bool EnableFixationGuideDesign = false;

        public ToothPart GetExtractedGingivaSurfaceFromGuideDesignBasePartIfExisting()
        {
            // Without a live part, its jaw and that jaw's implant planning data there is nothing
            // to look up, so null is returned instead of throwing.
            if (PartUsedForGuideDesign == null || PartUsedForGuideDesign.IsDisposedViewerObject || PartUsedForGuideDesign.Jaw == null || PartUsedForGuideDesign.Jaw.ImplantPlanningData == null)
            {
                return null;
                
            }
            // A gingiva part or an extracted prosthesis bottom already is the surface, so it is
            // returned unchanged.
            if (PartUsedForGuideDesign.PartType==ToothPartType.Gingiva || PartUsedForGuideDesign.PartType == ToothPartType.DualScanExtractedProsthesisBottom)
            {
                return PartUsedForGuideDesign;
            }
            return PartUsedForGuideDesign.Jaw.ImplantPlanningData.GetExtractedGingivaSurfaceFromBasePartIfExisting(PartUsedForGuideDesign);
        }
    }


    /// <summary>
    /// These strings are used as file name parts and mesh metadata keys. Changing a value stops
    /// data written with the old value from being found.
    /// </summary>
    [Serializable]
    public class SurgicalGuideNaming
    {
        public const string SurgicalGuideReportFileDescription = "surgicalGuideReport";

        //Deprecated Name. Merged surgical guide filenames must not include this ending anymore.
        public const string SurgicalGuideFilenameMarkerDeprecated = "-SurgicalGuidePart";
        public const string SurgicalGuideFilenameMarker = "_surgicalguide";
        public const string FixationGuideFilenameMarker = "_fixationguide";

        public const string SurgicalGuideSceneFilename = "surgicalGuideScene";
        public const string MergedSurgicalGuideFilename = "merged";
        /// <summary>
        /// Both merged guides share the same name, so this name alone cannot tell them apart.
        /// </summary>
        public const string MergedFixationGuideFilename = "merged";

        public const string SurgicalGuideOutputErrorLogFileMarker = "-outputError";

        //Use this to define the MeshData.Description of the extracted scanned prosthesis surface. The mesh is stored as dicom, but has no label in its metadata. So, this description is needed to detect parts for support ray generation correctly.
        public const string SurgicalGuideExtractedProsthesisBottomMeshDescription = "dualScanExtractedProsthesisBottom";

        public const string SurgicalGuideModifiedBaseMeshForBottomDesignFilenameMarker = "modifiedBaseMesh";
        //Use this to get access to a copy of the original base mesh where teeth can be extracted.
        public const string SurgicalGuideMeshDataViewerObjectIDOfCopiedBaseMeshWithExtractedTeeth = "ViewerObjectIDOfCopiedBaseMeshWithExtractedTeeth";

        //Use this to check if a copy of the original base mesh with extracted teeth isover written because live visualization of the extraction classes is enabled.
        public const string SurgicalGuideMeshDataModifiedByVirtualToothExtractionProcessor = "ModifiedByVirtualToothExtractionProcessor";
    }
}
