/*
 * Per-tooth entry of a treatment: number, parameters, reconstruction and implant types, and many
 * material, material-name and color strings plus nullable scan and planning flags. Both enum
 * fields are ignored by the serializer. Instead, they reach XML through string properties that
 * parse on read and keep the raw text. As a result, a value that matches no enum member is written
 * back unchanged instead of being lost.
 */
using System.Collections.Generic;
using DentalBaseDotNet;
using welnodor;

namespace ProjectFileXML
{
    [System.Serializable]
    public class Tooth
    {
        public Tooth()
        {

        }

        public int Number;

        public List<Parameter> Parameters = new List<Parameter>();
        /// <summary>
        /// use the XmlElement 'ImplantType', see <see cref="ImplantTypeForXmlDeserialization"/>
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public EvreNor.ImplantType ImplantType = EvreNor.ImplantType.None;
        
        /// <summary>
        /// use the XmlElement 'ReconstructionType', see <see cref="ReconstructionTypeForXmlDeserialization"/>
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public EvreNor.ReconstructionType ReconstructionType;

        /// <summary>
        /// On read the setter keeps the raw text and parses it into ReconstructionType; on write
        /// the getter returns the enum name, or the kept raw text when parsing had failed.
        /// </summary>
        [System.Xml.Serialization.XmlElement( "ReconstructionType" )]
        public string ReconstructionTypeForXmlDeserialization
        {
            get
            {
                // Returning the kept text preserves an unrecognised value across a read and write:
                // text matching no enum name parses to UnknownDueToParseError and is written back
                // as the same text.
                if( ReconstructionType == EvreNor.ReconstructionType.UnknownDueToParseError )
                {
                    return ReconstructionTypeFromXmlDeserializationString;
                }
                else
                {
                    return ReconstructionType.ToString();
                }
            }
            set
            {
                // Stored before parsing so the getter has it if parsing fails.
                ReconstructionTypeFromXmlDeserializationString = value;

                // A missing or empty element gives Undefined, not a parse error.
                if( string.IsNullOrEmpty( value ) )
                {
                    ReconstructionType = EvreNor.ReconstructionType.Undefined;
                }
                else
                {
                    // TryParse writes straight into the field and is case-sensitive; a numeric
                    // string is accepted even if no member has that value, and on failure the next
                    // line replaces the field's default.
                    if( ! System.Enum.TryParse<EvreNor.ReconstructionType>( value, out ReconstructionType ) )
                    {
                        ReconstructionType = EvreNor.ReconstructionType.UnknownDueToParseError;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the last raw text given to the property above, including text that parsed
        /// successfully.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string ReconstructionTypeFromXmlDeserializationString;

        public string PreparationType;

        /// <summary>
        /// Same scheme as ReconstructionTypeForXmlDeserialization, except that an empty element
        /// gives None, the field's initial value.
        /// </summary>
        [System.Xml.Serialization.XmlElement( "ImplantType" )]
        public string ImplantTypeForXmlDeserialization
        {
            get
            {
                if( ImplantType == EvreNor.ImplantType.UnknownDueToParseError )
                {
                    return ImplantTypeFromXmlDeserializationString;
                }
                else
                {
                    return ImplantType.ToString();
                }
            }
            set
            {
                ImplantTypeFromXmlDeserializationString = value;

                if( string.IsNullOrEmpty( value ) )
                {
                    ImplantType = EvreNor.ImplantType.None;
                }
                else
                {
                    if( ! System.Enum.TryParse<EvreNor.ImplantType>( value, out ImplantType ) )
                    {
                        ImplantType = EvreNor.ImplantType.UnknownDueToParseError;
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string ImplantTypeFromXmlDeserializationString;

        /// <summary>
        /// The material and material-name strings in this block default to empty; the
        /// partial-denture materials, colors and forced-library strings further down have no
        /// initializer and start as null.
        /// </summary>
        public string Material = "";

        public string MaterialName = "";

        public string MaterialOverpress = "";

        public string MaterialNameOverpress = "";

        public string MaterialAbutment = "";

        /// <summary>
        /// Alias of MaterialNameAbutment: getting or setting either name reads or writes the same
        /// field.
        /// </summary>
        public string MaterialAbutmentName
        {
            get { return MaterialNameAbutment; }
            set { MaterialNameAbutment = value; }
        }

        public string MaterialNameAbutment = "";

        public string MaterialThimbleCrown = "";

        public string MaterialNameThimbleCrown = "";

        public string MaterialThimbleSubstructure = "";

        public string MaterialNameThimbleSubstructure = "";

        public string MaterialBar = "";

        public string MaterialNameBar = "";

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

        public string FilenamePrefix = "";

        public string FilenamePrefixAbutment = "";

        /// <summary>
        /// The nullable flags keep "not given" apart from false; SituScan is the only plain bool
        /// among these flags and defaults to false.
        /// </summary>
        public bool? SeparateGingivaScan;
        public bool? ScanAbutmentScan;
        public bool? DentureScanAbutmentScan;
        public bool SituScan;
        public bool? SeparateWaxupScan;
        public bool? AestheticPlateScan;
        public bool? SeparateDentureScan;
        public bool? PostAndCoreScan;
        public bool? PostMarkerScan;
        public bool? MesialConnector;
        public bool? ToothReductionPlanForCrown;
        public bool? ToothReductionPlanForVeneer;
        public string DentureImplantType;
        public string MaterialPartialTooth;
        public string MaterialNamePartialTooth;
        public string MaterialPartialGingiva;
        public string MaterialNamePartialGingiva;
        public string MaterialPartialFramework;
        public string MaterialNamePartialFramework;
        public string ForceImplantLibrary;
        public string ForceImplantLibraryAbutment;
        public string ForceProstheticToothSets;
        public string Color;
        public string ColorProstheticTooth;
        public string ColorProstheticGingiva;
        public string ColorProstheticMonoblock;
        public string ColorProstheticBaseWithTeeth;
        public string ColorAbutment;
        public string ColorPartialTooth;
        public string ColorPartialGingiva;
        public string ColorPartialFramework;
        public string RegulatoryMarketComplianceRequiredForAbutmentCAD;
        public string OcclusalPlaneRegistrationDeviceID;
        public string GothicArchTracerID;
        public string DieDescription = "";
        public string RenderEffectMaterialName = "";
        public string RenderEffectMaterialNameAbutment = "";
    }
}
