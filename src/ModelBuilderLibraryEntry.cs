using DentalBaseDotNet;

using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace EvreNor
{
    /// <summary>
    /// One library entry, read from and written to XML; fields left at their defaults or null are
    /// kept out of the output by the DefaultValue attributes and ShouldSerialize methods.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class ModelBuilderLibraryEntry : IModelBuilderLibraryEntry
    {
        /// <summary>
        /// If not null, the base plate is a reference to this file.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string BasePlateFilename;
        /// <summary>
        /// If this one is not null, pin positions are determined by this file.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string PinsFilename;

        /// <summary>
        /// If not null, the upper base plate for an explicit jaw relation type is a reference to this file.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string UpperBasePlateFilename;
        /// <summary>
        /// If not null, the lower base plate for an explicit jaw relation type is a reference to this file.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string LowerBasePlateFilename;
        /// <summary>
        /// If this is not null, pin positions for the upper jaw are determined by this file.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string UpperPinsFilename;
        /// <summary>
        /// If this is not null, pin positions for the lower jaw are determined by this file.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string LowerPinsFilename;
        /// <summary>
        /// Serialized only when the list has at least one point.
        /// </summary>
        public System.Collections.Generic.List<DentalBaseDotNet.Vec3> JawCurveControlPoints;
        /// <summary>
        /// The plane, in which all (at least six) pins must be placed, as well as the base plate
        /// if it is flat. If this plane this null, it will be calculated from the base plate.
        /// </summary>
        public System.Nullable<DentalBaseDotNet.CPlane> OcclusalPlane;

        /// <summary>
        /// The upper limit for the model height value that is being used.
        /// </summary>
        public System.Nullable<double> ModelHeightMaximum;

        /// <summary>
        /// The lower limit for the model height value that is being used.
        /// </summary>
        public System.Nullable<double> ModelHeightMinimum;

        /// <summary>
        /// Whether the pins shall be added inwards or outwards.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool PinsInward = true;

        /// <summary>
        /// Whether pins for the model are optional. Does not apply to container models.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool PinsAreOptional;

        /// <summary>
        /// The minimal Euclidean distance between the preparation surface and plate. Whenever this
        /// requirement is not fulfilled, it will be enforced during model construction.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public double MinRequiredPrepPlateDist;

        /// <summary>
        /// Whether this model offers printer presets.
        /// </summary>
        public bool PrinterPresetsAvailable = true;

        /// <summary>
        /// The height of the model that comes into question when cutting the surface scan is the moving edge of the selection tool.
        /// </summary>
        [System.ComponentModel.DefaultValue(40)]
        public double ModelHeight = 40;

        /// <summary>
        /// The width of the model that comes into question when cutting the surface scan is the selection tool's width.
        /// </summary>
        [System.ComponentModel.DefaultValue(20)]
        public double CutRectangleWidth = 20;

        /// <summary>
        /// Responsible for the model's displayed name in DentalConfigureDialog
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string DisplayInformation;

        /// <summary>
        /// Support information for the model displayed in the InitialTeethSelectionDialog.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string Supplier;

        /// <summary>
        /// The center of the bounding planes.
        /// </summary>
        public System.Nullable<DentalBaseDotNet.Vec3> BoundingPlanesCenter;

        /// <summary>
        /// Whether bounding planes shall initially be inactive in the model parts view - this setting should be <b>true</b> for all models created in 2011 and
        /// later.
        /// </summary>
        public System.Nullable<bool> HideBoundingPlanes;

        /// <summary>
        /// Not written to XML; set after loading by whatever reads the entry.
        /// </summary>
        [XmlIgnore]
        public string FullDirectoryName;

        /// <summary>
        /// XmlSerializer calls ShouldSerializeX by name convention; returning false omits the
        /// element, so null and empty lists both load back as null.
        /// </summary>
        public bool ShouldSerializeJawCurveControlPoints() { return JawCurveControlPoints != null && JawCurveControlPoints.Count > 0; }
        /// <summary>
        /// Nullable values are written only when set, so an absent element reads back as null
        /// rather than a default value.
        /// </summary>
        public bool ShouldSerializeOcclusalPlane() { return OcclusalPlane.HasValue; }
        public bool ShouldSerializeModelHeightMaximum() { return ModelHeightMaximum.HasValue; }
        public bool ShouldSerializeModelHeightMinimum() { return ModelHeightMinimum.HasValue; }
        public bool ShouldSerializeBoundingPlanesCenter() { return BoundingPlanesCenter.HasValue; }
        public bool ShouldSerializeHideBoundingPlanes() { return HideBoundingPlanes.HasValue; }

        /// <summary>
        /// Not part of the XML; ToString falls back to it when DisplayInformation is null or empty.
        /// </summary>
        [XmlIgnore]
        public string Keyword { get; set; }

        /// <summary>
        /// A DisplayInformation of "" counts as missing, so Keyword is shown instead, and that may
        /// itself be null.
        /// </summary>
        public override String ToString()
        {
            if (!string.IsNullOrEmpty(DisplayInformation))
                return DisplayInformation;
            return Keyword;
        }
        public bool IsPlatedType
        {
            // Plated if a single base plate is given, or both the upper and lower plates are; a
            // lone upper or lower plate does not count.
            get { return !string.IsNullOrEmpty(BasePlateFilename) || (!string.IsNullOrEmpty(UpperBasePlateFilename) && !string.IsNullOrEmpty(LowerBasePlateFilename)); }
        }

        /// <summary>
        /// DefaultValue must match the enum's default member Classic, otherwise a Classic value
        /// would still be written.
        /// </summary>
        [System.ComponentModel.DefaultValue(DieStyles.Classic)]
        public DieStyles DieStyle;
        [System.ComponentModel.DefaultValue(GingivaStyles.Classic)]
        public GingivaStyles GingivaStyle;

        public bool? ImplantSupport;
        public bool ShouldSerializeImplantSupport() { return ImplantSupport.HasValue; }

        public bool? SpecialCaseNoStumpHolesType1;
        public bool ShouldSerializeSpecialCaseNoStumpHolesType1() { return SpecialCaseNoStumpHolesType1.HasValue; }

        public bool? WaxupModel;
        public bool ShouldSerializeWaxupModel() { return WaxupModel.HasValue; }

        /// <summary>
        /// Parameters for model construction that are also shown to and can be customized by users.
        /// </summary>
        public List<ConstructionParamValues> ConstructionParameters;

        /// <summary>
        /// A list of the preview meshes that belong to the model creator.
        /// </summary>
        public List<VisualizationMesh> VisualizationMeshes;

        /// <summary>
        /// Preconfigured attachments for a model that the user may not change.
        /// </summary>
        public List<string> EnforcedAttachments;

        /// <summary>
        /// A list of user-selectable attachments for this model.
        /// </summary>
        public List<string> AllowedAttachments;

        public bool ShouldSerializeConstructionParameters() { return ConstructionParameters != null && ConstructionParameters.Count > 0; }
        public bool ShouldSerializeVisualizationMeshes() { return VisualizationMeshes != null && VisualizationMeshes.Count > 0; }
        public bool ShouldSerializeEnforcedAttachments() { return EnforcedAttachments != null && EnforcedAttachments.Count > 0; }
        public bool ShouldSerializeAllowedAttachments() { return AllowedAttachments != null && AllowedAttachments.Count > 0; }

        /// <summary>
        /// The direction along which the model has been aligned to a specific configuration, e.g. X=Median, Y=Anterior-Posterior, Z=Dorsal-Ventral. Default: Depends
        /// on the model.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string ArticulatorAlignmentType;

        /// <summary>
        /// The raw string is serialized under the element name AntagonistType, so an unknown value
        /// still loads instead of failing the whole entry.
        /// </summary>
        [XmlElement("AntagonistType")] // suppress warning, the property will handle this itself
        [System.ComponentModel.DefaultValue(null)]
        public string AntagonistTypeXml;

        [XmlIgnore]
        public AntagonistType AntagonistType
        {
            get
            {
                // Null or empty means the antagonist type was never set.
                if (string.IsNullOrEmpty(AntagonistTypeXml))
                    return AntagonistType.Undefined;
                else
                {
                    AntagonistType at;
                    // Enum.Parse is case-sensitive here and also accepts numeric strings, e.g. "1"
                    // maps to the member with value 1.
                    try { at=(AntagonistType)Enum.Parse(typeof(AntagonistType),AntagonistTypeXml); }
                    catch(Exception ex)
                    {
                        string unknownValue=AntagonistTypeXml;
                        // Clears the bad value so the error is reported only once; later reads
                        // return Undefined without parsing, and the cleared value is not written
                        // back as long as DefaultValue(null) does not match "".
                        AntagonistTypeXml="";
                        DentalConfig.ErrorReporting.HandleException(new Exception("Unknown AntaognistType for model creator entry:"+unknownValue,ex),true);
                        at=AntagonistType.Undefined;
                    }
                    return at;
                }
            }
        }

        public bool? DisableCutTilting;
        public bool ShouldSerializeDisableCutTilting() { return DisableCutTilting.HasValue; }

        public bool? SparsePlateCoverage; 
        public bool ShouldSerializeSparsePlateCoverage() { return SparsePlateCoverage.HasValue; }

		public bool? AllowCutInPreparationInterior;
		public bool ShouldSerializeAllowCutInPreparationInterior () { return AllowCutInPreparationInterior.HasValue; }

        public PlateOffsetParams? LowerPlateOffset;
        public bool ShouldSerializeLowerPlateOffset() { return LowerPlateOffset.HasValue; }

        public PlateOffsetParams? UpperPlateOffset;
        public bool ShouldSerializeUpperPlateOffset() { return UpperPlateOffset.HasValue; }

        public bool? UseExactPinMesh;
        public bool ShouldSerializeUseExactPinMesh() { return UseExactPinMesh.HasValue; }

        /// <summary>
        /// It has no ShouldSerialize method, so it is always written, as an empty nil element when
        /// null.
        /// </summary>
        public bool? DrawExactBottomFlat;
        public bool? AllowAdditiveText;
        public bool ShouldSerializeAllowAdditiveText() { return AllowAdditiveText.HasValue; }
        public bool? AllowSubtractiveText;
        public bool ShouldSerializeAllowSubtractiveText() { return AllowSubtractiveText.HasValue; }

        public List<DrillInfo> DrillInfoList;
        public bool ShouldSerializeDrillInfoList() { return DrillInfoList != null && DrillInfoList.Count > 0; }

        public double? MinimumSeatingAreaEdgeHeight;
        public bool ShouldSerializeMinimumSeatingAreaEdgeHeight() { return MinimumSeatingAreaEdgeHeight.HasValue; }

        /// <summary>
        /// A plain bool with no DefaultValue, so it is always written, including when false.
        /// </summary>
        public bool ModelIsInArticulatorCoordinateSystem;

        /// <summary>
        /// Enumeration of possible die styles.
        /// </summary>
        public enum DieStyles
        {
            Classic,
            Wedge,
            Prismatic,
            None
        }

        /// <summary>
        /// Enumeration of possible gingiva styles.
        /// </summary>
        public enum GingivaStyles
        {
            Classic,
            Flat,
            None
        }

        /// <summary>
        /// References of a visualization mesh.
        /// </summary>
        public enum JawReferences
        {
            None,
            Upper,
            Lower,
            Both
        }

        /// <summary>
        /// A visualization mesh for a model.
        /// </summary>
        [Serializable]
        public class VisualizationMesh
        {
            /// <summary>
            /// Name of the mesh asset file (i.e. 'Foo.ply'), excluding file path.
            /// </summary>
            public string FileName;

            /// <summary>
            /// An optional name of a file containing texture to apply whenever this visualization mesh is visualized. If not null, this file
            /// will be looked up in textures/ subdirectory of the model. This is only applicable to models of version
            /// 1.3 and later.
            /// </summary>
            public string TextureFileName;

            /// <summary>
            /// A descriptor of the color in which to render the mesh. This should be either a well known color name or a Colorarray entryname.
            /// </summary>
            public DentalConfig.ColorDefinition Material;

            /// <summary>
            /// Indicates if the mesh should be stippled while being transparent.
            /// </summary>
            public bool? StippleTransparency;

            /// <summary>
            /// References this visualization mesh to a jaw. This should ether be None, Upper, Lower, Or Both.
            /// </summary>
            [System.ComponentModel.DefaultValue(JawReferences.None)]
            public JawReferences RelativeToJaw;

            /// <summary>
            /// This visualization mesh cannot pass underneath a jaw?
            /// </summary>
            public bool? RelativeToBottom;

            /// <summary>
            /// To be considered for occlusal shell fit thickness. 
            /// </summary>
            public bool? HidesBasePlate;

            /// <summary>
            /// To be automatically hidden if a preparation is visible
            /// </summary>
            public bool? AutoHide;
            /// <summary>
            /// Should the mesh be persistent over a complete design session?
            /// </summary>
            public bool? Persistent;

            /// <summary>
            /// The visualization mesh is used to determine a spatial limit of the model creator
            /// </summary>
            public bool? SpatiallyBounding;
            
            /// <summary>
            /// The Visualization Mesh is used to determine the base shape and relative dimensions of the model creator
            /// </summary>
            public bool? BaseShapeDefining;

            /// <summary>
            /// Whether the model shall be saved using the coordinate system the mesh is stored in.
            /// </summary>
            public bool? SaveModelInMeshResourceCoordinates;

            /// <summary>
            /// The same flag under the name the library check reports.
            /// </summary>
            [XmlIgnore]
            public bool? SaveModelInVisualizationMeshCoordinates => SaveModelInMeshResourceCoordinates;

            /// <summary>
            /// Indicates if the Mesh should be rendered flat shaded
            /// </summary>
            public bool? UseFlatShading=false;

        }

        /// <summary>
        /// Both vectors are value types, so an unset offset is represented by the nullable wrapper
        /// on the entry's fields.
        /// </summary>
        [Serializable]
        public struct PlateOffsetParams
        {
            public Vec3 Slope;
            public Vec3 Intercept;
        }

        [Serializable]
        public struct ConstructionParamValues
        {
            /// <summary>
            /// MinValue and MaxValue are optional bounds; null leaves that side of the value open.
            /// </summary>
            public ConstructionParam Param;
            public double DefaultValue;
            public double? MinValue;
            public double? MaxValue;
        }

        [Serializable]
        public struct DrillInfo
        {
            /// <summary>
            /// Meant to be similar to visualization mesh keyword ('visualization mesh keyword'_HOLE[_'start|end'])
            /// </summary>
            public string Keyword;
            /// <summary>
            /// Start and End give the hole axis; its length is the distance between them.
            /// </summary>
            public DentalBaseDotNet.Vec3 Start;
            public DentalBaseDotNet.Vec3 End;
            /// <summary>
            /// Diameter in mm
            /// </summary>
            public float Diameter;
        }
    }
}
