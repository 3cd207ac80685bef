using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DentalBaseDotNet;
using EvreNor;
/// <summary>
/// 
/// Xml Serialization. We can specify namespaces of the serialized Code, or just keep it empty for now. 
/// 
/// </summary>
namespace DesignInfoFileXML
{
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class DesignInfo
    {
        
        public List<ToothModel> PlacedToothModels = new List<ToothModel>();
        /// <summary>
        /// Serves as the public parameterless constructor that XmlSerializer requires.
        /// </summary>
        public DesignInfo()
        {
            return;
        }
        /// <summary>
        /// Appends one ToothModel per call with no duplicate check, so calling it twice for one
        /// tooth yields two entries. Invalid input is skipped silently instead of throwing.
        /// </summary>
        public void AddToothModel(Tooth tooth, ToothPart tp, Matrix4 transformationMatrix)
        {
            // If the data structures are not available we exit this method
            if (tooth == null || tp == null || transformationMatrix.isNaN_Or_Infinity || transformationMatrix.isZero || tp.GetMeshData_String("ToothModelFileName") == null)
                return;

            // Create new tooth model
            var toothModel = new ToothModel();


            // Make the tooth model file path relative to library dir for design info file
            toothModel.ToothModelRelativeFilename = tp.GetMeshData_String("ToothModelFileName");
            toothModel.ToothLibraryToothNumberFDI = tooth.ToothNumber;

            // Must run after the assignment above, because it rewrites the stored path in place
            // relative to the library folder for this tooth's jaw.
            ApplicationSettings.LibDir_MakePathRelativeTo(ref toothModel.ToothModelRelativeFilename, tooth.Jaw);

            // Set tooth library name
            var tl = ToothLibrary.FindToothLibraryByTooth(tooth);
            if (tl != null)
                toothModel.ToothLibraryName = tl.Name;

            // Set tooth model file name hash sha if available. We check the sha in the planning again otherwise we could run into consistency problems since we not automatically use the matrix we could have stored in the implant planning info file
            tp.GetMeshData_HashSHAFromFile("ToothModelFileHashSHA", out toothModel.ToothModelFilenameHashSHA, false);
            // Falls back to the hash taken at load time when no stored hash is found. If that is
            // also null, the hash element is left out of the file.
            if (String.IsNullOrEmpty(toothModel.ToothModelFilenameHashSHA))
                toothModel.ToothModelFilenameHashSHA = tp.HashFromFileOnLoad;


            // Set tooth model matrix
            var totalMatrixFromTemplateFileToOcclusion = tp.GetMeshData_Matrix4("ToothModelInitialMatrix").GetValueOrDefault(Matrix4.Identity) * tp.MatrixToWorld;
            // Stored matrix = initial matrix (identity when absent) * MatrixToWorld *
            // transformationMatrix. Matrix products are not commutative, so this operand order
            // must stay.
            toothModel.ToothModelMatrix = totalMatrixFromTemplateFileToOcclusion * transformationMatrix;


            // Set tooth model axis occlusal and mesial directions
            // mesial coordinate system is equal to exocads coordinate system ! 
            toothModel.ToothModelAxisOcclusal = transformationMatrix.MultDirMatrix(tp.AxisOcclusal).GetNormalized();
            // The axes use only transformationMatrix and are normalized, so any scale in that
            // matrix does not change their unit length.
            toothModel.ToothModelAxisMesial = transformationMatrix.MultDirMatrix(tp.AxisMesial).GetNormalized();


            // Save the bounding box information in world coordinates (tooth model tranformation is already included in the matrix)
            toothModel.ToothModelOBox3 = new OBox3CenterAndAxisRepresentation(tp.GetBoundingBoxO_XY(tp.AxisOcclusal, tp.AxisMesial).GetTransformed(transformationMatrix));

            // Set freeform info to indicate correct selection of library part for freeform chain in Selector component
            toothModel.WasFreeformApplied = tp.GetProcessorsUsed("PritaTracessors.FreeformProcessor");

            // Add tooth model to export info list
            PlacedToothModels.Add(toothModel);
        }

        /// <summary>
        /// True once AddToothModel has stored at least one model, or once a file with tooth models
        /// has been read.
        /// </summary>
        public bool HasAnyToothModel { get { return PlacedToothModels.Count > 0; } }

    }

    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ToothModel
    {
        public string ToothLibraryName = null;
        public int ToothLibraryToothNumberFDI = 0;

        public string ToothModelRelativeFilename = null;
        public string ToothModelFilenameHashSHA = null; // for a tooth model in the library this is just the content hash for a user defined tooth this is the hash after the inital file was calculated a second time. should we just use the hashfile content? perhaps a check for accessibility is needed
        public Matrix4? ToothModelMatrix = null;

        public Vec3 ToothModelAxisOcclusal = Vec3.NaN;
        public Vec3 ToothModelAxisMesial = Vec3.NaN;

        public OBox3CenterAndAxisRepresentation? ToothModelOBox3 = null;

        public bool? WasFreeformApplied = null;

        [XmlIgnore]
        public bool ToothLibraryNameSpecified { get { return ToothLibraryName != null; } }
        /// <summary>
        /// 0 is the unset marker, so tooth number 0 is never written.
        /// </summary>
        [XmlIgnore]
        public bool ToothLibraryToothNumberFDISpecified { get { return ToothLibraryToothNumberFDI != 0; } }
        [XmlIgnore]
        public bool ToothModelFilenameSpecified { get { return ToothModelRelativeFilename != null; } }
        [XmlIgnore]
        public bool ToothModelFilenameHashSHASpecified { get { return ToothModelFilenameHashSHA != null; } }
        /// <summary>
        /// Null, non-finite or all-zero matrices are omitted. The axes below are likewise omitted
        /// when NaN, infinite or zero.
        /// </summary>
        [XmlIgnore]
        public bool ToothModelMatrixSpecified { get { return ToothModelMatrix!=null && !ToothModelMatrix.Value.isNaN_Or_Infinity && !ToothModelMatrix.Value.isZero; } }
        [XmlIgnore]
        public bool ToothModelAxisOcclusalSpecified { get { return !ToothModelAxisOcclusal.isNaN_Or_Infinity && !ToothModelAxisOcclusal.isZeroVector; } }
        [XmlIgnore]
        public bool ToothModelAxisMesialSpecified { get { return !ToothModelAxisMesial.isNaN_Or_Infinity && !ToothModelAxisMesial.isZeroVector; } }
        [XmlIgnore]
        public bool ToothModelOBox3Specified { get { return ToothModelOBox3 != null; } }
        [XmlIgnore]
        public bool WasFreeformAppliedSpecified { get { return WasFreeformApplied != null; } }



    }


}
