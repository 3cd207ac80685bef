/*
 * Defines the XML data model of a dental project file: a treatment with its teeth and their
 * construction parameters, materials and colors, implant positions, 2D images and smile-design
 * helpers, library favourites, and a small set of exchange records for positions and update
 * results. Enum-valued members use a common pattern. The enum field is marked XmlIgnore, and a
 * string property carries it to and from XML, so names the enum does not know are kept and written
 * back on save. Parameter keeps a process-wide static map that gives each unknown parameter name a
 * synthetic negative enum value. Public read-only "Specified" properties tell XmlSerializer when
 * to leave an optional element out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using welnodor;

// ReSharper disable InconsistentNaming
// ReSharper disable PossibleNullReferenceException
#pragma warning disable IDE1006 // Benennungsstile

namespace ProjectFileXML
{
    [GenerateXmlSerializerInclude]
    public class ToothLibraryPreselection
    {
        public string Default;
    }

    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Not serialized directly; TypeForXmlDeserialization carries it as the "Type" element, so
        /// unknown names can be kept through a load and save.
        /// </summary>
        [XmlIgnore]
        public EvreNor.ConstructionParam Type = EvreNor.ConstructionParam.UnknownParameter;

        [XmlElement("Value")]
        public double Value = 0.0;

        /// <summary>
        /// MinValue and MaxValue stay NaN when their elements are absent from the XML; they have no
        /// Specified companion, so they are always written.
        /// </summary>
        [XmlElement("MinValue")]
        public double MinValue = double.NaN;

        [XmlElement("MaxValue")]
        public double MaxValue = double.NaN;

        /// <summary>
        /// Written only when StepSizeSpecified is true, so a null, NaN, zero or negative step size
        /// is left out of the output.
        /// </summary>
        [XmlElement("StepSize")]
        public double? StepSize = null;

        /// <summary>
        /// Serialized as an XML attribute of the parameter element rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public string IsRequiredFor;

        /// <summary>
        /// Runtime-only error text; it is not serialized, but DeepCopy carries it over.
        /// </summary>
        [XmlIgnore]
        public string XMLError;

        /// <summary>
        /// Is the construction parameter type an unknown/custom value not covered by the library
        /// (or outdated, because this library does not know this parameter anymore, at least)?
        /// </summary>
        public bool IsUnkownParameter => (int)Type <= 0;

        /// <summary>
        /// For an unknown parameter type, returns the name it was deserialized from.
        /// </summary>
        public string GetOriginalUnknownParameterName
        {
            // Takes the lock on the forward map, the same lock object ConvertFromString and
            // ConvertToString use, so both dictionaries are always read and written under one
            // lock. Known values and negative values that were never registered fall back to the
            // enum's ToString.
            get
            {
                lock(UnknownParameterAfterDeserializationMap)
                {
                    if (UnknownParameterAfterDeserializationMapInverse.TryGetValue(Type, out var val))
                    {
                        return val;
                    }

                    return Type.ToString();
                }

            }
        }

        /// <summary>
        /// Shared by every Parameter in the process; maps an unparsable name to the synthetic
        /// negative value it was given. Entries are never removed, so a name keeps the same value
        /// for the lifetime of the process.
        /// </summary>
        private static Dictionary<string, EvreNor.ConstructionParam> UnknownParameterAfterDeserializationMap = new Dictionary<string, EvreNor.ConstructionParam>();

        /// <summary>
        /// Reverse of the forward map, filled only inside the same lock and at the same moment, so
        /// both hold the same pairs.
        /// </summary>
        private static Dictionary<EvreNor.ConstructionParam, string> UnknownParameterAfterDeserializationMapInverse = new Dictionary<EvreNor.ConstructionParam, string>();

        /// <summary>
        /// Used by deserializer.
        /// </summary>
        public static EvreNor.ConstructionParam ConvertFromString(string value)
        {
            // Null or empty input yields UnknownParameter without registering anything or logging
            // a warning.
            if (string.IsNullOrEmpty(value))
                return EvreNor.ConstructionParam.UnknownParameter;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric strings, so a
            // digit string parses even if no member has that value.
            if (!Enum.TryParse(value, out EvreNor.ConstructionParam type))
            {
                lock(UnknownParameterAfterDeserializationMap)
                {
                    // Reusing an existing entry keeps repeated occurrences of the same unknown
                    // name on one value.
                    if (!UnknownParameterAfterDeserializationMap.TryGetValue(value, out type))
                    {
                        // The value is derived from the map size. The first unknown name gets -(0
                        // + 1000) = -1000, the second -1001, and so on. Values below zero count as
                        // unknown for IsUnkownParameter and ConvertToString.
                        type = (EvreNor.ConstructionParam)(-(UnknownParameterAfterDeserializationMap.Count + 1000));

                        UnknownParameterAfterDeserializationMap[value] = type;
                        UnknownParameterAfterDeserializationMapInverse[type] = value;
                    }
                }

                // The warning is emitted on every unparsable call, including names that were
                // mapped earlier.
                Trace.WriteLine("ConstructionParamXML error deserializing Type=" + value + " mapping to " + type.ToString());
                Console.WriteLine("ConstructionParamXML error deserializing Type=" + value + " mapping to " + type.ToString());
                ErrorReporting.AddSessionEvent("UnknownConstructionParamWarning("+value+"->"+type.ToString()+")");
            }

            return type;
        }

        /// <summary>
        /// Used by serializer.
        /// </summary>
        public static string ConvertToString(EvreNor.ConstructionParam Type)
        {
            // Non-negative values are written by their enum name without touching the map.
            if ((int)Type >= 0)
                return Type.ToString();

            // Search in the registered Unknown Construction Parameters for
            // the name of 'Type'
            lock(UnknownParameterAfterDeserializationMap)
            {
                // Linear scan of the forward map for the name registered with this value. For
                // example, if "Foo" was mapped to -1000 on load, saving writes "Foo" again instead
                // of the number.
                foreach(string ut in UnknownParameterAfterDeserializationMap.Keys)
                {
                    if (UnknownParameterAfterDeserializationMap[ut]==Type)
                    {
                        return ut;
                    }
                }
            }                

            // A negative value that was never registered falls back to Enum.ToString, which for an
            // undefined value gives its number as text, for example "-5".
            return Type.ToString();
        }

        /// <summary>
        /// The serializer reads and writes Type only through this property; every deserialized
        /// "Type" element passes through ConvertFromString.
        /// </summary>
        [XmlElement("Type")]
        public string TypeForXmlDeserialization
        {
            get
            {
                return ConvertToString(Type);
            }
            set
            {
                Type = ConvertFromString(value);
            }
        }

        /// <summary>
        /// Read-only, so only the serializer's write side consults it.
        /// </summary>
        [XmlIgnore]
        public bool StepSizeSpecified => StepSize.HasValue && !double.IsNaN(StepSize.Value) && (StepSize.Value > 0.0);

        /// <summary>
        /// Returns a true deep copy, e.g. also copies all material names.
        /// </summary>
        /// <returns></returns>
        public Parameter DeepCopy()
        {
            // Copies all seven fields by assignment; each one is a value type, a nullable value
            // type or a string.
            return new Parameter() { Type = Type, XMLError = XMLError, Value = Value, MinValue = MinValue, MaxValue = MaxValue, StepSize = StepSize, IsRequiredFor = IsRequiredFor };
        }
    }

    /// <summary>
    /// Adds no members; it serializes as a sequence of Parameter entries.
    /// </summary>
    [Serializable]
    [GenerateXmlSerializerInclude]
    public class ParameterList : List<Parameter>
    {
    }

    /// <summary>
    /// Per-tooth settings within a treatment: reconstruction and implant type with their raw
    /// strings kept, construction parameters, optional scan flags, and material, material-name and
    /// color strings for each component.
    /// </summary>
    [Serializable]
    public class Tooth
    {
        public int Number;

        /// <summary>
        /// Not serialized directly; ReconstructionTypeForXmlDeserialization carries it.
        /// </summary>
        [XmlIgnore]
        public EvreNor.ReconstructionType ReconstructionType;

        [XmlElement("ReconstructionType")]
        public string ReconstructionTypeForXmlDeserialization
        {
            get
            {
                // After a failed parse, the raw string read from XML is written back unchanged, so
                // an unrecognized type survives a load and save. An empty input, which became
                // Undefined, is written as the name of Undefined.
                if (ReconstructionType == EvreNor.ReconstructionType.UnknownDueToParseError)
                    return ReconstructionTypeFromXmlDeserializationString;

                return ReconstructionType.ToString();
            }
            set
            {
                // The raw value is stored before parsing so the getter can return it when parsing
                // fails.
                this.ReconstructionTypeFromXmlDeserializationString = value;

                if (string.IsNullOrEmpty(value))
                    ReconstructionType = EvreNor.ReconstructionType.Undefined;
                else
                {
                    // TryParse writes straight into the field; on failure it leaves the default
                    // value there, and the next line replaces that with UnknownDueToParseError.
                    if (!Enum.TryParse(value, out ReconstructionType))
                        ReconstructionType = EvreNor.ReconstructionType.UnknownDueToParseError;
                }
            }
        }

        /// <summary>
        /// Set only by the XML setter, so it stays null for teeth built in code.
        /// </summary>
        [XmlIgnore]
        public string ReconstructionTypeFromXmlDeserializationString=null;


        /// <summary>
        /// Starts empty so code can add to it at once; entries read from XML go into this list.
        /// </summary>
        public List<Parameter> Parameters = new List<Parameter>();

        public string PreparationType;

        public bool? SeparateGingivaScan = null;

        public bool? ScanAbutmentScan = null;

        public bool? DentureScanAbutmentScan = null;

        /// <summary>
        /// Non-nullable, unlike the other scan flags, so it is always written and defaults to
        /// false.
        /// </summary>
        public bool SituScan = false;

        public bool? SeparateWaxupScan = null;

        public bool? AestheticPlateScan = null;


        public bool? SeparateDentureScan;

        public bool? PostAndCoreScan;

        public bool? PostMarkerScan;

        public bool? MesialConnector;

        /// <summary>
        /// Same raw-string scheme as ReconstructionType, but an empty or missing value means None
        /// instead of Undefined.
        /// </summary>
        [XmlIgnore]
        public EvreNor.ImplantType ImplantType = EvreNor.ImplantType.None;

        [XmlElement("ImplantType")]
        public String ImplantTypeForXmlDeserialization
        {
            get
            {
                // Writes back the unparsed original text when the stored string did not name a
                // known implant type.
                if (ImplantType == EvreNor.ImplantType.UnknownDueToParseError)
                    return ImplantTypeFromXmlDeserializationString;
                return ImplantType.ToString();
            }
            set
            {
                this.ImplantTypeFromXmlDeserializationString = value;

                if (string.IsNullOrEmpty(value))
                    ImplantType = EvreNor.ImplantType.None;
                else
                {
                    // On failure the out parameter holds the default, which is then replaced with
                    // UnknownDueToParseError.
                    if(!Enum.TryParse(value, out ImplantType))
                        ImplantType = EvreNor.ImplantType.UnknownDueToParseError;
                }
            }
        }

        [XmlIgnore]
        public string ImplantTypeFromXmlDeserializationString=null;

        public String DentureImplantType;

        /// <summary>
        /// Material strings that default to "" are never null; those with no initializer, such as
        /// the partial-denture ones, stay null and XmlSerializer omits them.
        /// </summary>
        public string Material = "";

        public string MaterialName = "";


        public string MaterialOverpress = "";

        public string MaterialNameOverpress = "";


        public string MaterialPartialTooth;

        public string MaterialNamePartialTooth;

        public string MaterialPartialGingiva;

        public string MaterialNamePartialGingiva;

        public string MaterialPartialFramework;

        public string MaterialNamePartialFramework;

        public string MaterialAbutment = "";

        public string MaterialNameAbutment = "";

        /// <summary>
        /// Alias of MaterialNameAbutment. Both are public read-write members, so both elements are
        /// written with the same value, and on load whichever element is read last sets the shared
        /// field.
        /// </summary>
        public string MaterialAbutmentName { 
            get => MaterialNameAbutment;
            set => MaterialNameAbutment = value;
        }

        public string ForceImplantLibrary;

        public string ForceImplantLibraryAbutment;

        public string ForceProstheticToothSets;


        public string MaterialThimbleCrown = "";

        public string MaterialNameThimbleCrown = "";


        public string MaterialThimbleSubstructure = "";

        public string MaterialNameThimbleSubstructure = "";


        public string PostAndCoreMaterial = "";

        public string PostAndCoreMaterialName = "";


        public string MaterialModel = "";

        public string MaterialNameModel = "";


        public string MaterialModelGingiva = "";

        public string MaterialNameModelGingiva = "";


        public string MaterialSurgicalGuide = "";

        public string MaterialNameSurgicalGuide = "";


        public string MaterialFixationGuide = "";

        public string MaterialNameFixationGuide = "";


        public string MaterialProstheticTooth = "";

        public string MaterialNameProstheticTooth = "";


        public string MaterialProstheticGingiva = "";

        public string MaterialNameProstheticGingiva = "";


        public string MaterialProstheticMonoblock = "";

        public string MaterialNameProstheticMonoblock = "";


        public string MaterialProstheticBaseWithTeeth = "";

        public string MaterialNameProstheticBaseWithTeeth = "";


        public string Color = "";

        public string ColorProstheticTooth = "";

        public string ColorProstheticGingiva = "";

        public string ColorProstheticMonoblock = "";

        public string ColorProstheticBaseWithTeeth = "";

        public string ColorAbutment = "";

        public string ColorPartialTooth = "";

        public string ColorPartialGingiva = "";

        public string ColorPartialFramework = "";

        public string FilenamePrefix = "";

        public string FilenamePrefixAbutment = "";


        public string DieDescription = "";


        public string RegulatoryMarketComplianceRequiredForAbutmentCAD;

        /// <summary>
        /// Material TB-57b "project.xml#treatment.tooth#RenderEffectMaterialName"
        /// </summary>
        public string RenderEffectMaterialName = "";

        /// <summary>
        /// Material TB-57b "project.xml#treatment.tooth#RenderEffectMaterialNameAbutment"
        /// </summary>
        public string RenderEffectMaterialNameAbutment = "";
    }

    /// <summary>
    /// Root record of one treatment: patient, practice and technician data, the teeth, database and
    /// signature identifiers, and optional scan settings.
    /// </summary>
    [Serializable]
    [GenerateXmlSerializerInclude]
    public class Treatment
    {
        public bool? MovementMarkerScan = null;

        [XmlIgnore]
        public EvreNor.AntagonistType AntagonistType;

        /// <summary>
        /// Raw AntagonistType text from XML, cut before any "="; it takes priority over the enum
        /// when saving.
        /// </summary>
        private string _AntagonistTypeForXmlDeserialization;

        [XmlElement("AntagonistType")]
        public string AntagonistTypeForXmlDeserialization
        {
            get
            {
                // Enforce that we can restore whatever was originally descirbed if we ever save this; in any case, the original sentence wins.
                if (!string.IsNullOrWhiteSpace(_AntagonistTypeForXmlDeserialization))
                    return _AntagonistTypeForXmlDeserialization;
                
                // Used only when no non-blank raw text was read, for example for treatments built
                // in code.
                return EvreNor.AntagonistTypeExtensionMethods.ConvertToString(AntagonistType);
            }
            set
            {
                // Stored before trimming, so a value without "=" is kept whole.
                _AntagonistTypeForXmlDeserialization = value;

                // For example, "Foo=Bar" is stored as "Foo", while the conversion below still
                // receives the full "Foo=Bar".
                if (_AntagonistTypeForXmlDeserialization != null && _AntagonistTypeForXmlDeserialization.Contains("="))
                {
                    // if the string contains a "=", only keep the part before it
                    _AntagonistTypeForXmlDeserialization = _AntagonistTypeForXmlDeserialization.Split('=')[0];
                }

                AntagonistType = EvreNor.AntagonistTypeExtensionMethods.ConvertFromString(value);
            }
        }

        /// <summary>
        /// True only when a non-blank value was read; whitespace-only input counts as not provided.
        /// XmlSerializer skips read-only properties like this one, so it is not written.
        /// </summary>
        public bool AntagonistTypeForXmlDeserializationWasProvided
        {
            get
            {
                return !string.IsNullOrWhiteSpace(_AntagonistTypeForXmlDeserialization);
            }
        }

        public bool? TiltProjectRequired = null;

        public string Dicom_GenericHeadScan = null;

        /// <summary>
        /// Written only when ScannerAxisNasalSpecified is true, so the NaN default is left out.
        /// </summary>
        public Vec3 ScannerAxisNasal = Vec3.NaN;

        public string ToothColor = "";

        [XmlIgnore]
        public bool ScannerAxisNasalSpecified => !ScannerAxisNasal.isNaN_Or_Infinity;

        public bool? UseFaceScan = null;

        /// <summary>
        /// Leaves the element out while UseFaceScan is null.
        /// </summary>
        [XmlIgnore]
        public bool UseFaceScanSpecified => UseFaceScan != null && UseFaceScan.HasValue;

        /// <summary>
        /// Leaves the element out for both null and an empty string.
        /// </summary>
        [XmlIgnore]
        public bool Dicom_GenericHeadScanSpecified => Dicom_GenericHeadScan != null && Dicom_GenericHeadScan != "";

        public List<Tooth> Teeth = new List<Tooth>();



        public DateTime? DateTime;

        public string DentalDBBuildDate;

        public string DentalDBProductName;

        public string DatabaseGUID;

        public string WorkParamsSHA;

        public string ProjectGUID;

        public string ImportedOrderId;

        public string WorkParamsSignature;

        public string ImportedFromDevice;

        public EvreNor.EvreNorSoftwareVersionConstraint SoftwareVersionConstraintDentalCADApp;

        [XmlIgnore]
        private bool SoftwareVersionConstraintDentalCADAppSpecified => SoftwareVersionConstraintDentalCADApp != null && SoftwareVersionConstraintDentalCADApp.HasValue;

        public string RegulatoryMarketComplianceRequiredForAbutmentCAD;


        public Practice Practice { get; set; }

        public Technician Technician { get; set; }

        public Patient Patient { get; set; }

        public int PatientId { get; set; }

        public string PatientIdForSyriBexBackend { get; set; }

        public int? TechnicianId { get; set; }

        public int PracticeId { get; set; }

        /// <summary>
        /// If logged into a cloud account, then the account hash of the user who created the case.
        ///</summary>
        public string LoggedInUserHashWhoCreatedTheCase { get; set; }

        /// <summary>
        /// Leaves the hash out when it is null or empty; the same rule applies to the last-saved
        /// hash below.
        /// </summary>
        [XmlIgnore]
        public bool LoggedInUserHashWhoCreatedTheCaseSpecified => !string.IsNullOrEmpty(LoggedInUserHashWhoCreatedTheCase);

        /// <summary>
        /// If logged into a cloud account, then the account hash of the user who last saved the case.
        /// </summary>
        public string LoggedInUserHashWhoLastSavedTheCase { get; set; }

        [XmlIgnore]
        public bool LoggedInUserHashWhoLastSavedTheCaseSpecified => !string.IsNullOrEmpty(LoggedInUserHashWhoLastSavedTheCase);

        public string Notes = "";
    }

    [Serializable]
    public class Patient
    {
        public int PatientId { get; set; }
        public string PatientName { get; set; }
        public string PatientFirstName { get; set; }
        public DateTime? PatientDateOfBirth { get; set; }
    }

    [Serializable]
    public class Technician
    {
        public int? TechnicianId { get; set; }
        public string TechnicianName { get; set; }
        public string TechnicianFirstName { get; set; }
    }

    [Serializable]
    public class Practice
    {
        public int PracticeId { get; set; }
        public string PracticeName { get; set; }
        public string PracticeEmail { get; set; }
    }

    [Serializable]
    [GenerateXmlSerializerInclude]
    public class ImplantPosition
    {
        /// <summary>
        /// Position, Axis and Orientation default to NaN vectors when the XML does not supply them.
        /// </summary>
        public Vec3 Position = Vec3.NaN;

        public Vec3 Axis = Vec3.NaN;

        public Vec3 Orientation = Vec3.NaN;

        public EvreNor.CoordinateSystem CoordinateSystem;

        public string Library;

        public string Type;

        public string Subtype;

        public Matrix4 MatrixImplantGeometry = Matrix4.Zero;

        public string ImportImplantGeometry;

        /// <summary>
        /// Default screw axis for imported geometry is the unit Y vector.
        /// </summary>
        public Vec3 ImportGeometryAxisScrew = new Vec3(0, 1, 0);

        public bool ImportGeometryInvertMesh = false;

        /// <summary>
        /// Defaults to the all-zero matrix, not identity, when the element is absent.
        /// </summary>
        public Matrix4 TransformationMatrix = Matrix4.Zero;

        /// <summary>
        /// The name of the file containing the selected implant configuration. File name only, no path.
        /// </summary>
        [XmlIgnore]
        public string ImplantPositionFilename;
        /// <summary>
        /// The SHA hash of the file used containing the selected implant configuration.
        /// </summary>
        [XmlIgnore]
        public string ImplantPositionFileHashSHA256;
    }

    [GenerateXmlSerializerInclude]
    public class Implant
    {
        public float AxisK;

        public float AxisJ;

        public float AxisI;

        public float OriginK;

        public float OriginJ;

        public float OriginI;

        public float OrientationK;

        public float OrientationJ;

        public float OrientationI;

        public string System;
    }

    public class DicomRegistration
    {
        public Matrix4 MatrixDicomToScans = Matrix4.Zero;
    }

    [GenerateXmlSerializerInclude]
    public class Image
    {
        public string Filename;

        public string DisplayName;

        public string ImageType;

        public bool? ApplyImage2DToArticulatorCoordinateSystem = null;

        public bool? IsRegisteredToJawScanData = null;

        public Vec3 TopLeft = Vec3.Zero;

        public Vec3 TopRight = Vec3.Zero;

        /// <summary>
        /// The bottom corners default to NaN, while the top corners and view vectors default to
        /// zero.
        /// </summary>
        public Vec3 BottomLeft = Vec3.NaN;

        public Vec3 BottomRight = Vec3.NaN;

        /// <summary>
        /// Leaves BottomRight out when it is not a finite vector; BottomLeft has no such property
        /// and is always written.
        /// </summary>
        [XmlIgnore]
        public bool BottomRightSpecified => !BottomRight.isNaN_Or_Infinity;

        public bool AutodetectDepth = true;

        public Vec3 ViewDirection = Vec3.Zero;
        public Vec3 ViewAxisX = Vec3.Zero;
        public Vec3 ViewAxisY = Vec3.Zero;

        public List<ImageBoundaryCurve> BoundaryCurves;

        public string imageHash = null;

        public int? ImagePixelsX = null;

        public int? ImagePixelsY = null;

        /// <summary>
        /// Rounds each of the three components; NaN components are skipped, so unset corners stay
        /// NaN. For example, with decimals 2, (1.23456, NaN, 7) becomes (1.23, NaN, 7).
        /// </summary>
        private static Vec3 RoundImageCoordinateToDecimals(Vec3 p, int decimals)
        {
            for (int x = 0; x < 3; ++x)
            {
                var val = p[x];

                if (!double.IsNaN(val))
                {
                    // Vec3 is a struct, since it is used as Vec3?, so this changes only the local
                    // copy; the caller must store the returned value.
                    p[x] = Math.Round(val, decimals);
                }
            }
            return p;
        }

        /// <summary>
        /// Each corner is assigned back because the helper works on and returns a struct copy.
        /// </summary>
        public void RoundImageCoordinatesToDecimals(int decimals)
        {
            this.TopLeft = RoundImageCoordinateToDecimals(this.TopLeft, decimals);
            this.TopRight = RoundImageCoordinateToDecimals(this.TopRight, decimals);
            this.BottomLeft = RoundImageCoordinateToDecimals(this.BottomLeft, decimals);
            this.BottomRight = RoundImageCoordinateToDecimals(this.BottomRight, decimals);
        }
    }

    [GenerateXmlSerializerInclude]
    public class ImageBoundaryCurve
    {
        public List<Vec3> BoundaryCurve;
        public List<ImagePoint> BoundaryCurve2D;
        public string BoundaryType;
        public Vec3? DisplacementVector;
        /// <summary>
        /// Written only when a value is present and finite.
        /// </summary>
        [XmlIgnore]
        public bool DisplacementVectorSpecified => DisplacementVector != null && DisplacementVector.HasValue && !DisplacementVector.Value.isNaN_Or_Infinity;
    }


    [GenerateXmlSerializerInclude]
    public class Helper
    {
        public bool RotationControl2ScaleOnly;

        public bool RotationControlRotationOnly;

        public Vec3 RotationControlDirection = Vec3.Zero;

        public double RotationControlDifference;

        public double Scale = 1;

        public Vec3 RotationControl2Direction = Vec3.Zero;

        public double RotationControl2Difference;

        public Vec3 RotationControl = Vec3.Zero;

        public Vec3 Center = Vec3.Zero;

        public double? SplineScaleX = null;

        /// <summary>
        /// Computed and not serialized. It builds an identity matrix with the X and Y scales placed
        /// on the diagonal. For example, SplineScaleX = 1.5 with SplineScaleY null gives diag(1.5,
        /// 1, 1, 1).
        /// </summary>
        [XmlIgnore]
        public Matrix4 SplineScaling {
            get
            {
                var res = Matrix4.Identity;

                // Values with magnitude up to 0.0001, including 0, are ignored and the diagonal
                // stays 1, so a near-zero factor never flattens an axis.
                if (SplineScaleX != null && SplineScaleX.HasValue && Math.Abs(SplineScaleX.Value) > 0.0001)
                {
                    res[0] = SplineScaleX.Value; // res[0][0] is our scale_x factor
                }

                if (SplineScaleY != null && SplineScaleY.HasValue && Math.Abs(SplineScaleY.Value) > 0.0001)
                {
                    // Index 5 in the flat 16-element layout is row 1, column 1.
                    res[5] = SplineScaleY.Value; // res[1][1] is our scale_y factor
                }
                
                return res;
            }
        }

        public double? SplineScaleY = null;

        public Matrix4 Orientation = Matrix4.Zero;

        public Matrix4 ViewOrientation = Matrix4.Zero;

        public double Width;

        public double Height;

        public string ImageFilename;

        public List<Vec3> ControlPoints;

        public EvreNor.SmileDesign.ProportionGuideLibrary.ProportionGuide ProportionGuide;

        public bool OrientationLocked;

        public string HelperType;
    }


    [Serializable]
    public class ColorWithKeyword
    {
        public string Keyword;

        public string Color;
    }


    [Serializable]
    public class SmileDesignColorDefinition
    {
        /// <summary>
        /// Serialized as a "SmileDesignColors" wrapper element with one "SmileDesignColor" element
        /// per entry.
        /// </summary>
        [XmlArray("SmileDesignColors")]
        [XmlArrayItem("SmileDesignColor")]
        public List<ColorWithKeyword> SmileDesignColors;
    }


    [GenerateXmlSerializerInclude]
    public class TreatmentImages
    {
        public List<Image> Images;

        public List<Helper> Helpers;

        public double? MouthShadingFalloffDistance = null;

        public double? MouthShadingStartOffset = null;

        public double? MouthShadingMaxDarkening = null;

        public double? MouthShadingGingivaSpecular = null;

        public double? Shininess = null;

        /// <summary>
        /// Name of the ambient color only.
        /// </summary>
        public String MouthShadingAmbientColorName = null;

        /// <summary>
        /// These nullable Fov values default to zero rather than null, so they are written as 0
        /// unless code sets them to null.
        /// </summary>
        public double? FovFrontDepth = 0;

        public double? FovReferenceWidth = 0;

        public double? FovReferenceValue = 0;

        public Vec3? FovFocalPoint = Vec3.Zero;

        public Vec3? RotationCenter = Vec3.Zero;

        public string GeneratedBy;

        public String GeneratedByStaticInfo;

        public string GeneratedByProductName;

        public string GeneratedByEngineBuildString;

        public string SaveTime;

        public int EngineBuild = 0;

        /// <summary>
        /// Leaves the build number out while it is zero or negative.
        /// </summary>
        [XmlIgnore]
        public bool EngineBuildSpecified => EngineBuild > 0;

        public string GeneratedForProjectName;

        public string GeneratedForSceneFileName;

        public string GeneratedForProjectGUID;

        public string GeneratedForDesignGUID;

        public SmileDesignColorDefinition ToothColorSmileDesign;

        /// <summary>
        /// Leaves the color definition out while it is null.
        /// </summary>
        [XmlIgnore]
        public bool ToothColorSmileDesignSpecified => ToothColorSmileDesign != null;
    }


    public class Part
    {
        public EvreNor.ToothPartType PartType;

        public string Filename = "";

        /// <summary>
        /// Defaults to NaN when no occlusal axis is given.
        /// </summary>
        public Vec3 OcclusalAxis = Vec3.NaN;
    }


    public class DentalObjects
    {
        public List<Part> PartsList = new List<Part>();
    }



    [GenerateXmlSerializerInclude]
    public class LibraryFavourites
    {
    }

    
    [GenerateXmlSerializerInclude]
    public class ImplantLibraryFavourites : LibraryFavourites
    {
        public bool ShowFavouritesOnly = false;
        /// <summary>
        /// A set, so duplicate names in the XML collapse into one entry.
        /// </summary>
        public System.Collections.Generic.HashSet<string> Favourites = new System.Collections.Generic.HashSet<string>();
    }
    
    [GenerateXmlSerializerInclude]
    public class ProductionBlankLibraryFavourites : LibraryFavourites
    {
        public bool ShowFavouritesOnly = false;
        /// <summary>
        /// Each favourite is written as an "Entry" element inside the Favourites element.
        /// </summary>
        [XmlArrayItem("Entry")]
        public System.Collections.Generic.HashSet<string> Favourites = new System.Collections.Generic.HashSet<string>();
    }

}

namespace ConnectionXML
{
    public class PositionInformation
    {
        public ChangeType Action;

        /// <summary>
        /// Three string fields declared on one line, each defaulting to "" rather than null.
        /// </summary>
        public string ObjectID = "", ObjectType = "", Description = "";

        public int ToothNumber;

        public Matrix4 MatrixGeometry;

        public EvreNor.CoordinateSystem CoordinateSystem;

        public string Filename = "", FilenameShort = "";

        /// <summary>
        /// Defaults to 1 so that an absent value means no scaling.
        /// </summary>
        public Double ScaleFactor = 1;
    }


    public class DentalCADData
    {
        public string Project;

        public InfoType InfoType;

        public Matrix4 MatrixProject;

        /// <summary>
        /// Starts empty so positions can be added without a null check.
        /// </summary>
        public List<PositionInformation> Positions = new List<PositionInformation>();
    }


    public class UpdateResult
    {
        public ResultType Status;

        public int ErrorCode;

        public string Message;
    }

}
#pragma warning restore IDE1006 // Benennungsstile
