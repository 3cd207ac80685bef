/*
 * Defines the abstract base for nodes of an implant library tree, whose public fields form the XML
 * configuration of one entry: part file names, design limits, connection IDs, offsets and
 * orientation data. The attributes on each field place it in signature versions, file signature
 * indexes, design-constraint and regulatory groups. Paired *Specified properties follow the
 * XmlSerializer convention and decide whether each optional member is written. Subclasses supply
 * the child list, and UpdateParentStructure, Parent and Root link the tree so that lookups can
 * walk upward. Static regex helpers check keywords and folder names, and CheckConnectionIDs
 * validates ID lists down the whole subtree. A per-entry cache of LibraryPartInfo objects, loaded
 * beside the part files, backs a full-text keyword search across the entry, its children and the
 * part metadata of its files.
 */
using System.Drawing;

using System.Text.RegularExpressions;

using System.Xml.Serialization;



using DentalBaseDotNet;

using DentalConfig;

using System;

using System.Collections.Generic;

using System.IO;

using System.Linq;

using EvreNor.LibraryPartInfoNS;

using EvreNor.LibraryServices;


using System.Runtime.Serialization;



using static DentalConfig.ErrorReporting;
using static EvreNor.IncludeInSignatureAttribute;

using DentalConfig.GenericLibrary;

using System.Runtime.InteropServices;



namespace EvreNor

{
    /// <summary>
    /// Base of every library tree node; subclasses decide through HasChilds, Childs and Add whether
    /// a node holds children, and the recursive helpers below read Childs only after HasChilds
    /// returns true.
    /// </summary>
    [Serializable]

    public abstract class IImplantLibraryEntry

    {

        /// <summary>
        /// Kept out of XML and taken from ConfigBase.Translation at construction;
        /// CheckConnectionIDs uses it to build the localized FormatException message.
        /// </summary>
        [XmlIgnore]
        internal ITranslationProvider TranslationProvider { get; set; } = DentalConfig.ConfigBase.Translation;



        /// <summary>
        /// Stored through the nullable OrientationSuggestion field, which is written only when it
        /// is not null.
        /// </summary>
        public enum OrientationSuggestionType

        {

            Occlusal,

            Vestibular,

            Buccal,

            Labial,

            Arbitrary

        }



        #region Dental Config File Structure



        /// <summary>
        /// File-name fields hold names that GetLibraryPartInfoForFileNameInternal resolves against
        /// the root entry's FullDirectoryName when they are not full paths. The explicit
        /// IncludeInFileSignatures indexes 0 to 7 are spread over eight file fields, and the
        /// remaining file fields use the attribute without an index.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        [IncludeInFileSignatures(0)]
        [NotEncryptedByDefault]
        public string MarkerFilename;



        /// <summary>
        /// Besides its signature role, this name is one of the files searched for part metadata
        /// when the full-text match runs with the AbutmentMatching flag.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        [IncludeInFileSignatures(1)]
        [IsNonPhysicalPart]
        public string SupportFilename;



        /// <summary>
        /// Interface part file, carrying file signature index 2.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        [IncludeInFileSignatures(2)]
        public string InterfaceFilename;



        /// <summary>
        /// Collider file for premill abutments, listed from signature V2 on with file signature
        /// index 6.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IncludeInFileSignatures(6)]
        [IsDesignConstraint]
        [IsNonPhysicalPart]
        public string PremillAbutmentColliderFilename;



        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        [IncludeInFileSignatures(4)]
        public string ScrewFilename;



        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        [IncludeInFileSignatures(3)]
        public string ImplantFilename;



        /// <summary>
        /// Condition name handed to the two StockAbutment regulatory attributes on
        /// MinimumThicknessFilename below; the CADProsthetic attributes on that field carry no
        /// condition.
        /// </summary>
        [NonSerialized]
        private const string IsRequiredIfStockAbutmentSupportExists = "IsValidStockAbutmentWithSupport";



        /// <summary>
        /// Minimum-thickness file with file signature index 5; its regulatory attributes apply
        /// unconditionally for CADProsthetic libraries and, for StockAbutment libraries, only under
        /// the condition named by the constant above.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IncludeInFileSignatures(5)]
        [IsDesignConstraint]
        [IsNonPhysicalPart]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA")]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA_AG")]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.StockAbutment, "FDA", IsRequiredIfStockAbutmentSupportExists)]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.StockAbutment, "FDA_AG", IsRequiredIfStockAbutmentSupportExists)]
        public string MinimumThicknessFilename;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IncludeInFileSignatures]
        [IsDesignConstraint]
        [IsNonPhysicalPart]
        public string ImplantTransitionColliderFilename;



        /// <summary>
        /// Text returned by ToString and searched, case-insensitively, by
        /// IsMatchByFullTextKeywordInternal.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        public string DisplayInformation;



        /// <summary>
        /// Null by default, leaving the interface flag undecided for this entry.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        public bool? IsWithInterface = null;



        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        public bool? IsWithRotationLock = null;



        /// <summary>
        /// Its signature attribute asks for evaluation from the root keyword of the XML file;
        /// KeywordSpecified writes it whenever it is not null, so an empty keyword is still
        /// emitted.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None, EvaluationMode.UseRootKeywordFromXMLFile)]
        public string Keyword;



        /// <summary>
        /// Signature attribute flags: skipped when null or empty, and kept out of the
        /// required-signature check.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3), ConditionFlags.IgnoreIfIsStringNullOrEmpty | ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck)]
        public string GeometryType;



        /// <summary>
        /// Carries a design-constraint attribute but no signature attribute.
        /// </summary>
        [IsDesignConstraint]
        public double? AngleLimit;



        /// <summary>
        /// Vec3.NaN marks an unset click point; HasValuesDependingOnItsAxisAsymmetric looks at this
        /// value only when its ignoreClickPoint argument is false.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        public Vec3 RegistrationClickCenter = Vec3.NaN;



        /// <summary>
        /// A NaN axis means this entry defines none of its own;
        /// PossibleSelectionsInheritingThisAxisAsymmetric treats children and grandchildren with a
        /// NaN axis as taking the axis from the entry above them.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None, EvaluationMode.AlwaysUseRootValue_ExceptForV3OrAbove)]
        public Vec3 AxisAsymmetric = Vec3.NaN;



        /// <summary>
        /// NaN means unset; MinimumThicknessFileConstructionParamSpecified writes it only when it
        /// is a number of at least 0, and OnDeserializing resets it to NaN before data is read.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IgnoreIfIsStringNullOrEmpty | ConditionFlags.IgnoreIfNullableTypeIsNull | ConditionFlags.IgnoreIfMinimumThicknessFilenameIsNullOrEmpty_ExceptForV3OrAbove)]
        [IsDesignConstraint]
        public double MinimumThicknessFileConstructionParam = double.NaN;



        /// <summary>
        /// Starts as NaN, meaning no minimum height is given on this entry.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.None)]
        public double MinHeight = double.NaN;



        /// <summary>
        /// Defaults to NaN here, but OnDeserializing sets 0 for ImplantLibraryEntry instances;
        /// MinSupportRadiusOffsetSpecified checks against the matching default for each kind of
        /// entry.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck)]
        [IsDesignConstraint]
        public double MinSupportRadiusOffset = double.NaN;



        /// <summary>
        /// The three premill values start as NaN, are reset to NaN by OnDeserializing, and are
        /// written only when they hold a number.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck)]
        public double PremillHeight = double.NaN;



        [IncludeInSignature(typeof(InfoSignatureV3), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck)]
        public Vec3 PremillAxisAsymmetric = Vec3.NaN;



        [IncludeInSignature(typeof(InfoSignatureV3), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck)]
        [IsDesignConstraint]
        public double PremillUsableHeightLimitFromTop = double.NaN;



        /// <summary>
        /// Zero is the unset value: SupportOrientationSpecified keeps 0 out of the XML.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck)]
        public int SupportOrientation;



        /// <summary>
        /// First listed in signature V6; written only when the name is not blank.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV6))]
        [IncludeInFileSignatures]
        [IsNonPhysicalPart]
        public string ClosedSupportFilename;



        /// <summary>
        /// Null means no screw channel axis; written only when a value is present.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IgnoreTypeAndSubtype_ExceptForV3OrAbove)]
        public Vec3? AxisScrewChannel = null;



        /// <summary>
        /// Upper bound of the user angle range; the AxisScrewChannelUserAngleLimit property reads
        /// and writes it together with the lower bound.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV1), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse | ConditionFlags.IgnoreTypeAndSubtype_ExceptForV3OrAbove)]
        [IsDesignConstraint]
        public double? AxisScrewChannelMaxUserAngle = null;



        /// <summary>
        /// Lower bound of the same range, first listed in signature V2.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2), ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse)]
        [IsDesignConstraint]
        public double? AxisScrewChannelMinUserAngle = null;



        /// <summary>
        /// Angulated screw channel fields are written only when their value is present, as the
        /// companion properties show.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        public int? AngulatedScrewChannelType;

        /// <summary>
        /// True only when AngulatedScrewChannelType holds a value.
        /// </summary>
        public bool AngulatedScrewChannelTypeSpecified
        {
            get { return AngulatedScrewChannelType.HasValue; }
        }


        /// <summary>
        /// The bend point height, radial position and diameter below are all first listed in
        /// signature V6.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV6))]
        public double? AngulatedScrewChannelBendPointHeight;

        public bool AngulatedScrewChannelBendPointHeightSpecified
        {
            get { return AngulatedScrewChannelBendPointHeight.HasValue; }
        }


        [IncludeInSignature(typeof(InfoSignatureV6))]
        public double? AngulatedScrewChannelBendPointRadialPosition;

        public bool AngulatedScrewChannelBendPointRadialPositionSpecified
        {
            get { return AngulatedScrewChannelBendPointRadialPosition.HasValue; }
        }


        [IncludeInSignature(typeof(InfoSignatureV6))]
        public double? AngulatedScrewChannelDiameter;

        public bool AngulatedScrewChannelDiameterSpecified
        {
            get { return AngulatedScrewChannelDiameter.HasValue; }
        }



        /// <summary>
        /// Implant dimensions from signature V3 on; each is written only when a value is present.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? ImplantDrillChannelDiameter = null;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? ImplantLength = null;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? ImplantDiameter = null;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? ImplantBodyDiameter = null;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? ImplantPlatformDiameter = null;



        /// <summary>
        /// Range limits held as nullable MinMaxDoubleNullable; the first four carry regulatory
        /// attributes for CADProsthetic libraries, and each is written only when the nullable holds
        /// a value.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA")]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA_AG")]
        public MinMaxDoubleNullable? HeightAbutmentLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA")]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA_AG")]
        public MinMaxDoubleNullable? HeightAbutmentPostLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA")]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA_AG")]
        public MinMaxDoubleNullable? GingivalMarginDiameterLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA")]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA_AG")]
        public MinMaxDoubleNullable? GingivalMarginHeightLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA")]
        [LibraryServices.IsRegulatoryRequirement(ImplantLibraryType.CADProsthetic, "FDA_AG")]
        public MinMaxDoubleNullable? AngulationAbutmentLimit = null;



        /// <summary>
        /// The taper and bridge limits below are design constraints without regulatory attributes.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        public MinMaxDoubleNullable? AngulationAbutmentTaperLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        public MinMaxDoubleNullable? BridgeLengthLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        public MinMaxDoubleNullable? BridgeLengthOverallLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        public MinMaxDoubleNullable? BridgeExtensionLengthLimit = null;



        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        public MinMaxDoubleNullable? BridgeExtensionLengthSingleUnitLimit = null;



        /// <summary>
        /// Written only when it has non-whitespace text.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IsDesignConstraint]
        public string RestrictToTeeth = null;



        /// <summary>
        /// The two regulatory strings are written when not null or empty, so whitespace-only text
        /// is still written, unlike fields that use IsNullOrWhiteSpace.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV5))]
        [IsDesignConstraint]
        public string RegulatoryClearance;



        [IncludeInSignature(typeof(InfoSignatureV5))]
        [IsDesignConstraint]
        public string RegulatoryUnavailability;



        /// <summary>
        /// File with index 7, the highest explicit file signature index in this class.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures(7)]
        [NotEncryptedByDefault]
        [IsNonPhysicalPart]
        public string ImplantDummyObjectFilename;



        /// <summary>
        /// Written as an ImplantConnection element with one ID child per entry, and only when the
        /// list has at least one item; CheckConnectionIDs validates its contents.
        /// </summary>
        [XmlArray("ImplantConnection")]
        [XmlArrayItem("ID")]
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public List<string> ImplantConnectionIDs;



        /// <summary>
        /// Checked by CheckConnectionIDs as a one-item list when it is not blank.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public string ImplantID;



        /// <summary>
        /// Checked the same way as ImplantID.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public string ImplantCompatibilityID;



        [IncludeInSignature(typeof(InfoSignatureV3))]

        public double? BoneHeightOffset;



        /// <summary>
        /// XML name is SecondaryStructureConnection with ID items; an empty or null list is not
        /// written.
        /// </summary>
        [XmlArray("SecondaryStructureConnection")]
        [XmlArrayItem("ID")]
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public List<string> SecondaryConnectionIDs;



        /// <summary>
        /// The four offsets below count as absent when null and also when they hold NaN, as their
        /// Specified properties show.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? ReferenceHeightOffset;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? BoneLevelToCatalogOffset;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? ReferenceRotationOffset;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        public double? RotationMarkerToReferenceOffset;



        /// <summary>
        /// Kept out of XML directly; the value travels as an HTML color string through
        /// ReferenceColorHtml.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        [XmlIgnore]
        public Color? ReferenceColor = null;



        /// <summary>
        /// Read back by HasValuesDependingOnItsAxisAsymmetric through the selected config; a
        /// non-null matrix marks a dependent selection.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public Matrix4? MatrixToSecondaryConnection;



        /// <summary>
        /// Written only when a value is present.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public int? RotationLockCount;



        /// <summary>
        /// The V3 file names below are written only when they are not blank.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        public string ImplantForImplantPlanningFilename;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        public string ImplantScrewFilename;



        /// <summary>
        /// Also marked as a mandatory part-info property for the manufacturer.
        /// </summary>
        [MandatoryPartInfoPropertyAttribute(MandatoryPartInfoPropertyAttribute.PartInfoProperty.Manufacturer, false, true)]
        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        public string StockAbutmentFileName;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        [IsNonPhysicalPart]
        public string StockAbutmentSupportFileName;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        public string StockAbutmentCapFileName;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        public string ImplantModelAnalogFilename;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        [IsNonPhysicalPart]
        public string ImplantModelAnalogRetentionFilename;



        /// <summary>
        /// Public key data when signing the implantconfig.xml that is used to check the signature of partinfo that is referenced in the library.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public PartInfoKeyValue PartInfoKeyInfo = null;

        /// <summary>
        /// When no key is set it is omitted from XML, and the part-info adapter below falls back to
        /// LibraryPartInfo.DefaultPartInfoPublicKey.
        /// </summary>
        public bool PartInfoKeyInfoSpecified => PartInfoKeyInfo != null;




        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        public string FixationFilename;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        [IsNonPhysicalPart]
        public string FixationSupportFilename;



        [IncludeInSignature(typeof(InfoSignatureV3))]
        [IncludeInFileSignatures]
        public string FixationSleeveFilename;



        /// <summary>
        /// Null means no orientation suggestion is given.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV3))]
        public OrientationSuggestionType? OrientationSuggestion;



        /// <summary>
        /// Written only when the name is not blank.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV2))]
        [IncludeInFileSignatures]
        public string MarkerCompleteFilename;



        /// <summary>
        /// The OEM can make the AngulatedScrewChannelType mandatory. In this case, this stores the value.
        /// </summary>
        /// <remarks>
        /// Primarly used to check wheter manually entered values correspond with the values of the OEM.
        /// </remarks>
        [IncludeInSignature(typeof(InfoSignatureV2), ConditionFlags.IgnoreIfNullableTypeIsNull)]
        public int? OEMSpecificAngulatedScrewChannelType;

        /// <summary>
        /// True only when the OEM type holds a value; XmlIgnore keeps the flag itself out of the
        /// XML.
        /// </summary>
        [XmlIgnore]
        public bool OEMSpecificAngulatedScrewChannelTypeSpecified
        {
            get { return OEMSpecificAngulatedScrewChannelType.HasValue; }
        }


        /// <summary>
        /// The OEM can make the PlatformType mandatory. In this case, this stores the value.
        /// </summary>
        /// <remarks>
        /// Primarly used to check wheter manually entered values correspond with the values of the OEM.
        /// </remarks>
        [IncludeInSignature(typeof(InfoSignatureV2), ConditionFlags.IgnoreIfNullableTypeIsNull)]
        public int? OEMSpecificPlatformType;

        /// <summary>
        /// Same pattern for the OEM platform type.
        /// </summary>
        [XmlIgnore]
        public bool OEMSpecificPlatformTypeSpecified
        {
            get { return OEMSpecificPlatformType.HasValue; }
        }


        /// <summary>
        /// Skipped in the signature when null or empty; first listed in signature V6.
        /// </summary>
        [IncludeInSignature(typeof(InfoSignatureV6), ConditionFlags.IgnoreIfIsStringNullOrEmpty)]
        public string OEMAllowDirectMillingWithoutInterfaceInCAMKeywords;

        /// <summary>
        /// Written only when the keyword text is not null or empty.
        /// </summary>
        [XmlIgnore]
        public bool OEMAllowDirectMillingWithoutInterfaceInCAMKeywordsSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(OEMAllowDirectMillingWithoutInterfaceInCAMKeywords);
            }
        }

        /// <summary>
        /// Null leaves the flag undecided; IsZygomaticImplantSpecified keeps a null out of the XML.
        /// </summary>
        public bool? IsZygomaticImplant = null;

        [XmlIgnore]
        public bool IsZygomaticImplantSpecified => IsZygomaticImplant.HasValue;

        #endregion Dental Config File Format



        /// <summary>
        /// Must be true before Childs is read; the recursive methods in this class check it first.
        /// </summary>
        [XmlIgnore]
        public abstract bool HasChilds
        {
            get;
        }



        /// <summary>
        /// Child entries of this node; UpdateParentStructure sets their Parent links.
        /// </summary>
        [XmlIgnore]
        public abstract List<IImplantLibraryEntry> Childs
        {
            get;
        }



        /// <summary>
        /// Adds a child entry; how and whether a subclass accepts it is up to that subclass.
        /// </summary>
        public abstract void Add(IImplantLibraryEntry e);



        #region Wrapper for nullable values (for proper XML serialization)



        /// <summary>
        /// Example: NaN and -1 both give false and are not written, while 0.5 gives true.
        /// </summary>
        [XmlIgnore]
        public bool MinimumThicknessFileConstructionParamSpecified
        {

            get
            {
                // The NaN test comes first, and a comparison with NaN is false anyway, so any
                // negative or unset value is excluded.
                return !double.IsNaN(MinimumThicknessFileConstructionParam) &&
                    MinimumThicknessFileConstructionParam >= 0.0;
            }

        }



        [XmlIgnore]
        public bool KeywordSpecified
        {

            get
            {
                return Keyword != null;
            }

        }



        /// <summary>
        /// Uses the default that OnDeserializing sets for each kind of entry: an
        /// ImplantLibraryEntry with 0 is not written, while another entry with NaN is not written
        /// but with 0 is.
        /// </summary>
        [XmlIgnore]
        public bool MinSupportRadiusOffsetSpecified
        {

            get
            {
                // For an ImplantLibraryEntry only the comparison with 0 is made, so a NaN value
                // there counts as specified.
                return (this is ImplantLibraryEntry) ?
                    MinSupportRadiusOffset != 0 : !double.IsNaN(MinSupportRadiusOffset);
            }

        }



        /// <summary>
        /// Returns the display text, which can be null when none was set.
        /// </summary>
        public override string ToString()
        {
            return DisplayInformation;
        }



        /// <summary>
        /// True for any non-zero orientation, negative values included.
        /// </summary>
        [XmlIgnore]
        public bool SupportOrientationSpecified
        {
            get { return SupportOrientation != 0; }
        }



        /// <summary>
        /// Whitespace-only names count as absent.
        /// </summary>
        [XmlIgnore]
        public bool ClosedSupportFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(ClosedSupportFilename); }
        }



        #region AxisScrewChannel



        /// <summary>
        /// Screw channel axis and angle flags mirror HasValue of their nullable fields.
        /// </summary>
        [XmlIgnore]
        public bool AxisScrewChannelSpecified
        {

            get
            {
                return AxisScrewChannel.HasValue;
            }

        }



        [XmlIgnore]
        public bool AxisScrewChannelMaxUserAngleSpecified
        {

            get
            {
                return AxisScrewChannelMaxUserAngle.HasValue;
            }

        }



        [XmlIgnore]
        public bool AxisScrewChannelMinUserAngleSpecified
        {

            get
            {
                return AxisScrewChannelMinUserAngle.HasValue;
            }

        }



        /// <summary>
        /// Combines the separate min and max angle fields into one range; XmlIgnore keeps it out of
        /// the XML because the two fields are written themselves.
        /// </summary>
        [XmlIgnore]
        public MinMaxDoubleNullable? AxisScrewChannelUserAngleLimit
        {

            get
            {
                // The getter always builds a range, even when both angles are null, so the
                // returned nullable always holds a value.
                return new MinMaxDoubleNullable(
                    AxisScrewChannelMinUserAngle, AxisScrewChannelMaxUserAngle);
            }

            set
            {
                // A range sets both bounds at once, and a null clears both.
                if (value.HasValue)
                {
                    AxisScrewChannelMinUserAngle = value.Value.Min;
                    AxisScrewChannelMaxUserAngle = value.Value.Max;
                }
                else
                {
                    AxisScrewChannelMinUserAngle = null;
                    AxisScrewChannelMaxUserAngle = null;
                }
            }

        }



        #endregion AxisScrewChannel



        /// <summary>
        /// Implant dimension flags mirror HasValue of each nullable field.
        /// </summary>
        [XmlIgnore]
        public bool ImplantDrillChannelDiameterSpecified
        {

            get
            {
                return ImplantDrillChannelDiameter.HasValue;
            }

        }



        [XmlIgnore]
        public bool ImplantLengthSpecified
        {

            get
            {
                return ImplantLength.HasValue;
            }

        }



        [XmlIgnore]
        public bool ImplantDiameterSpecified
        {

            get
            {
                return ImplantDiameter.HasValue;
            }

        }



        [XmlIgnore]
        public bool ImplantBodyDiameterSpecified
        {

            get
            {
                return ImplantBodyDiameter.HasValue;
            }

        }



        [XmlIgnore]
        public bool ImplantPlatformDiameterSpecified
        {

            get
            {
                return ImplantPlatformDiameter.HasValue;
            }

        }



        /// <summary>
        /// Limit flags: each range is written only when its nullable holds a value.
        /// </summary>
        [XmlIgnore]
        public bool HeightAbutmentLimitSpecified
        {

            get
            {
                return HeightAbutmentLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool HeightAbutmentPostLimitSpecified
        {

            get
            {
                return HeightAbutmentPostLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool GingivalMarginDiameterLimitSpecified
        {

            get
            {
                return GingivalMarginDiameterLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool GingivalMarginHeightLimitSpecified
        {

            get
            {
                return GingivalMarginHeightLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool AngulationAbutmentLimitSpecified
        {

            get
            {
                return AngulationAbutmentLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool AngulationAbutmentTaperLimitSpecified
        {

            get
            {
                return AngulationAbutmentTaperLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool BridgeLengthLimitSpecified
        {

            get
            {
                return BridgeLengthLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool BridgeLengthOverallLimitSpecified
        {

            get
            {
                return BridgeLengthOverallLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool BridgeExtensionLengthLimitSpecified
        {

            get
            {
                return BridgeExtensionLengthLimit.HasValue;
            }

        }



        [XmlIgnore]
        public bool BridgeExtensionLengthSingleUnitLimitSpecified
        {

            get
            {
                return BridgeExtensionLengthSingleUnitLimit.HasValue;
            }

        }



        /// <summary>
        /// Whitespace-only text is treated as no restriction and is not written.
        /// </summary>
        [XmlIgnore]
        public bool RestrictToTeethSpecified
        {
            get { return !string.IsNullOrWhiteSpace(RestrictToTeeth); }
        }



        /// <summary>
        /// Only null or empty counts as absent here, not whitespace.
        /// </summary>
        [XmlIgnore]
        public bool RegulatoryClearanceSpecified
        {

            get
            {
                return !string.IsNullOrEmpty(RegulatoryClearance);
            }

        }



        [XmlIgnore]
        public bool RegulatoryUnavailabilitySpecified
        {

            get
            {
                return !string.IsNullOrEmpty(RegulatoryUnavailability);
            }

        }



        /// <summary>
        /// Empty names are not written.
        /// </summary>
        [XmlIgnore]
        public bool ImplantDummyObjectFilenameSpecified
        {
            get { return !string.IsNullOrEmpty(ImplantDummyObjectFilename); }
        }



        /// <summary>
        /// NaN is the unset value for the premill fields.
        /// </summary>
        [XmlIgnore]
        public bool PremillHeightSpecified
        {
            get { return !double.IsNaN(PremillHeight); }
        }



        [XmlIgnore]
        public bool PremillAxisAsymmetricSpecified
        {
            // Uses the isNaN check of Vec3 against the Vec3.NaN default.
            get { return !PremillAxisAsymmetric.isNaN; }
        }



        [XmlIgnore]
        public bool PremillUsableHeightLimitFromTopSpecified
        {
            get { return !double.IsNaN(PremillUsableHeightLimitFromTop); }
        }



        /// <summary>
        /// An empty list is treated like null and not written.
        /// </summary>
        [XmlIgnore]
        public bool ImplantConnectionIDsSpecified
        {
            get { return ImplantConnectionIDs != null && ImplantConnectionIDs.Count > 0; }
        }



        [XmlIgnore]
        public bool ImplantIDSpecified
        {
            get { return !string.IsNullOrWhiteSpace(ImplantID); }
        }



        [XmlIgnore]
        public bool ImplantCompatibilityIDSpecified
        {
            get { return !string.IsNullOrWhiteSpace(ImplantCompatibilityID); }
        }



        /// <summary>
        /// Written only when a value is present.
        /// </summary>
        [XmlIgnore]
        public bool BoneHeightOffsetSpecified
        {
            get { return BoneHeightOffset.HasValue; }
        }


        /// <summary>
        /// Same rule as ImplantConnectionIDsSpecified.
        /// </summary>
        [XmlIgnore]
        public bool SecondaryConnectionIDsSpecified
        {
            get { return SecondaryConnectionIDs != null && SecondaryConnectionIDs.Count > 0; }
        }



        /// <summary>
        /// The cast runs only after the null check, so it cannot fail; a NaN value is treated as
        /// absent, like null.
        /// </summary>
        public bool ReferenceHeightOffsetSpecified
        {
            get { return ReferenceHeightOffset != null && !double.IsNaN((double)ReferenceHeightOffset); }
        }



        public bool BoneLevelToCatalogOffsetSpecified
        {
            get { return BoneLevelToCatalogOffset != null && !double.IsNaN((double)BoneLevelToCatalogOffset); }
        }



        public bool ReferenceRotationOffsetSpecified
        {
            get { return ReferenceRotationOffset != null && !double.IsNaN((double)ReferenceRotationOffset); }
        }



        public bool RotationMarkerToReferenceOffsetSpecified
        {
            get { return RotationMarkerToReferenceOffset != null && !double.IsNaN((double)RotationMarkerToReferenceOffset); }
        }



        /// <summary>
        /// Null and Color.Empty both count as no color.
        /// </summary>
        [XmlIgnore]
        public bool ReferenceColorSpecified
        {
            get { return ReferenceColor != null ? !((Color)ReferenceColor).IsEmpty : false; }
        }


        /// <summary>
        /// Mirrors ReferenceColorSpecified so the string element is written exactly when the color
        /// is.
        /// </summary>
        [XmlIgnore]
        public bool ReferenceColorHtmlSpecified
        {
            get { return ReferenceColorSpecified; }
        }
        /// <summary>
        /// Stored in XML under the ReferenceColor element name that the Color field itself is kept
        /// out of.
        /// </summary>
        [XmlElement("ReferenceColor")]
        public string ReferenceColorHtml
        {
            // Example: a color built from red 255, green 0, blue 0 becomes "#FF0000"; a null color
            // is converted as Color.Empty, which gives an empty string.
            get { return System.Drawing.ColorTranslator.ToHtml(ReferenceColor.GetValueOrDefault(Color.Empty)); }
            // FromHtml turns an empty string back into Color.Empty, which leaves ReferenceColor
            // non-null but still not specified.
            set { ReferenceColor = System.Drawing.ColorTranslator.FromHtml(value); }
        }



        [XmlIgnore]
        public bool MatrixToSecondaryConnectionSpecified
        {
            get { return MatrixToSecondaryConnection.HasValue; }
        }



        [XmlIgnore]
        public bool RotationLockCountSpecified
        {
            get { return RotationLockCount.HasValue; }
        }



        /// <summary>
        /// File-name flags below treat null, empty and whitespace-only names as absent.
        /// </summary>
        [XmlIgnore]
        public bool ImplantForImplantPlanningFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(ImplantForImplantPlanningFilename); }
        }



        [XmlIgnore]
        public bool ImplantScrewFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(ImplantScrewFilename); }
        }



        [XmlIgnore]
        public bool StockAbutmentFileNameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(StockAbutmentFileName); }
        }



        [XmlIgnore]
        public bool StockAbutmentSupportFileNameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(StockAbutmentSupportFileName); }
        }



        [XmlIgnore]
        public bool StockAbutmentCapFileNameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(StockAbutmentCapFileName); }
        }



        [XmlIgnore]
        public bool ImplantModelAnalogFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(ImplantModelAnalogFilename); }
        }



        [XmlIgnore]
        public bool ImplantModelAnalogRetentionFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(ImplantModelAnalogRetentionFilename); }
        }



        [XmlIgnore]
        public bool FixationFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(FixationFilename); }
        }



        [XmlIgnore]
        public bool FixationSupportFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(FixationSupportFilename); }
        }



        [XmlIgnore]
        public bool FixationSleeveFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(FixationSleeveFilename); }
        }



        /// <summary>
        /// Written only when an orientation suggestion is set.
        /// </summary>
        [XmlIgnore]
        public bool OrientationSuggestionSpecified
        {
            get { return OrientationSuggestion != null; }
        }



        [XmlIgnore]
        public bool MarkerCompleteFilenameSpecified
        {
            get { return !String.IsNullOrWhiteSpace(MarkerCompleteFilename); }
        }


        #endregion Wrapper for nullable values (for proper XML serialization)



        /// <summary>
        /// Backing field for Parent; null on a top-level entry.
        /// </summary>
        private IImplantLibraryEntry _parent;



        /// <summary>
        /// Set by UpdateParentStructure on each child; Root and the axis inheritance filter walk
        /// upward through it.
        /// </summary>
        [XmlIgnore]
        public virtual IImplantLibraryEntry Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }



        /// <summary>
        /// Forwards to the static ImplantConfig method with this entry as the starting point.
        /// </summary>
        public bool IsOrContainsEntryWithCondition(Func<ImplantConfig, bool> condition)
        {
            return ImplantConfig.IsOrContainsEntryWithCondition(this, condition);
        }



        /// <summary>
        /// Forwards to the static ImplantConfig method with this entry and the required part types.
        /// </summary>
        public bool IsOrContainsEntryWithRequiredParts(ToothPartTypeCollection requiredParts)
        {
            return ImplantConfig.IsOrContainsEntryWithRequiredParts(this, requiredParts);
        }



        /// <summary>
        /// Walks depth first: each child gets its Parent link to this entry before its own children
        /// are linked, so one call on the top entry links the whole subtree.
        /// </summary>
        protected virtual void UpdateParentStructure()
        {
            if (HasChilds)
            {
                foreach (var entry in Childs)
                {
                    entry.Parent = this;
                    entry.UpdateParentStructure();
                }
            }
        }



        /// <summary>
        /// Picks from Root.PossibleSelections this entry, its direct children whose AxisAsymmetric
        /// is NaN, and its grandchildren whose own axis and whose parent's axis are both NaN. A
        /// child with its own axis excludes itself and its children; deeper levels are not
        /// considered.
        /// </summary>
        public IEnumerable<IImplantLibraryEntry> PossibleSelectionsInheritingThisAxisAsymmetric =>
            Root.PossibleSelections.Where(selection =>
                selection == this ||
                ((selection.Parent == this && selection.AxisAsymmetric.isNaN) ||
                (selection.Parent != null &&
                selection.Parent.Parent == this &&
                selection.AxisAsymmetric.isNaN &&
                selection.Parent.AxisAsymmetric.isNaN)));



        /// <summary>
        /// checks entries that have an inherited value from a parent, if this parent holds any value depending on the respective value of this object
        /// </summary>
        /// <returns></returns>
        public bool HasValuesDependingOnItsAxisAsymmetric(bool ignoreClickPoint = true)
        {
            // One config is reused for all candidates; each candidate is selected into it before
            // the selected values are read.
            ImplantConfig possibleSelectionsConfig = new ImplantConfig();



            foreach (var childProperty in this.PossibleSelectionsInheritingThisAxisAsymmetric)
            {
                possibleSelectionsConfig.SetSelectedRecursive(childProperty);



                // A candidate is skipped only when both rotation offsets are NaN, the matrix is
                // null and the click point is ignored or not finite; the first candidate with any
                // of these set returns true, and an empty candidate list gives false.
                if (double.IsNaN(possibleSelectionsConfig.SelectedReferenceRotationOffset) &&
                    double.IsNaN(possibleSelectionsConfig.SelectedRotationMarkerToReferenceOffset) &&
                    (ignoreClickPoint || possibleSelectionsConfig.SelectedRegistrationClickCenter.isNaN_Or_Infinity) &&
                    possibleSelectionsConfig.SelectedMatrixToSecondaryConnection == null)
                {
                    continue;
                }
                return true;
            }
            return false;
        }



        /// <remarks>
        /// Root will return null when called on instance of ReverseImplantLibraryEntry.
        /// </remarks>
        public ImplantLibraryEntry Root =>
            Parent == null ? this as ImplantLibraryEntry :
            Parent is null ? null : Parent.Parent is null ? Parent as ImplantLibraryEntry : Parent.Parent as ImplantLibraryEntry;



        #region KeywordValidity



        /// <summary>
        /// The blacklist matches any character other than ASCII letters, digits, underscore and
        /// hyphen; the whitelist matches exactly those allowed characters.
        /// </summary>
        private static readonly Regex _keywordBlacklistFilter = new Regex(@"[^A-Za-z0-9_\-]");
        private static readonly Regex _keywordWhitelistFilter = new Regex(@"[A-Za-z0-9_\-]");



        /// <summary>
        /// True when no forbidden character occurs; an empty keyword counts as regular.
        /// </summary>
        public static bool IsRegularKeyword(string keyword)
        {
            return !_keywordBlacklistFilter.IsMatch(keyword);
        }



        /// <summary>
        /// Example: "a$b$c#" loses its allowed letters, leaving "$$#", whose distinct characters
        /// give "$, #" and a false result.
        /// </summary>
        public static bool IsRegularKeyword(string keyword, out string foundForbiddenCharacters)
        {
            var distinctForbiddenCharacters =
                _keywordWhitelistFilter.Replace(keyword, "").ToCharArray().Distinct();

            foundForbiddenCharacters = String.Join(", ", distinctForbiddenCharacters);
            return !distinctForbiddenCharacters.Any();
        }



        /// <summary>
        /// Removes every forbidden character: "my key!" becomes "mykey".
        /// </summary>
        public static string RegularizeKeyword(string keyword)
        {
            return _keywordBlacklistFilter.Replace(keyword, "");
        }



        #endregion KeywordValidity



        #region Folder Name Checks



        /// <summary>
        /// Returns the name of the directory that holds the file: "lib\Impl\config.xml" gives
        /// "Impl".
        /// </summary>
        public static string GetFolderNameFromFullFileName(string fullFileName)
        {
            return new DirectoryInfo(fullFileName).Parent.Name;
        }



        /// <summary>
        /// Folder names also allow whitespace, asterisk and dot besides the keyword characters.
        /// </summary>
        private static readonly Regex _folderNameBlacklistFilter = new Regex(@"[^A-Za-z0-9_\-\s*\.]");
        private static readonly Regex _folderNameWhitelistFilter = new Regex(@"[A-Za-z0-9_\-\s*\.]");



        /// <summary>
        /// The sense is inverted from IsRegularKeyword: true means forbidden characters were found.
        /// Example: "Lib (v2)" leaves "()" and reports "(, )".
        /// </summary>
        public static bool FolderNameContainsForbiddenCharacters(string folderName, out string foundForbiddenCharacters)
        {
            var distinctForbiddenCharacters =
                _folderNameWhitelistFilter.Replace(folderName, "").ToCharArray().Distinct();

            foundForbiddenCharacters = String.Join(", ", distinctForbiddenCharacters);
            return distinctForbiddenCharacters.Any();
        }



        /// <summary>
        /// Strips every character the folder blacklist matches.
        /// </summary>
        public static string RegularizeFolderName(string folderName)
        {
            return _folderNameBlacklistFilter.Replace(folderName, "");
        }



        #endregion Folder Name Checks



        #region CONNECTION ID


        /// <summary>
        /// Exposes the connection ID regex, which matches runs of one or more characters outside
        /// letters, digits, underscore, plus and hyphen.
        /// </summary>
        [XmlIgnore]
        public static Regex ConnectionIDWhitelistFilter => _connectionIDWhitelistFilter;

        [XmlIgnore]
        private static Regex _connectionIDWhitelistFilter =
            new Regex(@"[^0-9a-zA-Z_\+\-]+");



        /// <summary>
        /// Validates this entry's connection IDs and then those of every child, so the first
        /// invalid ID anywhere in the subtree raises a FormatException.
        /// </summary>
        protected void CheckConnectionIDs()
        {

            // Maps each field name to its IDs so the error message can name the field that failed.
            Dictionary<string, List<string>> connectionIdDicts =
                new Dictionary<string, List<string>>();

            connectionIdDicts.Add(nameof(ImplantConnectionIDs), ImplantConnectionIDs);
            connectionIdDicts.Add(nameof(SecondaryConnectionIDs), SecondaryConnectionIDs);
            // Single IDs are wrapped as one-item lists, and only when they are not blank.
            if (!string.IsNullOrWhiteSpace(ImplantID))
                connectionIdDicts.Add(nameof(ImplantID), new List<string> { ImplantID });
            if (!string.IsNullOrWhiteSpace(ImplantCompatibilityID))
                connectionIdDicts.Add(nameof(ImplantCompatibilityID), new List<string> { ImplantCompatibilityID });
            foreach (var connectionIdDict in connectionIdDicts)
            {
                var connectionId = connectionIdDict.Value;
                // Null or empty lists are skipped.
                if (connectionId != null && connectionId.Count > 0)
                {
                    List<string> filteredConnectionId = connectionId;

                    // A positive count from WhitelistFilter means some IDs were rejected;
                    // notFoundIDs maps each rejected ID to a suggestion, which may be blank.
                    if (StringListUtils.WhitelistFilter(
                        ref filteredConnectionId, ConnectionIDWhitelistFilter,
                        out Dictionary<string, string> notFoundIDs) > 0)
                    {
                        // Lists at most three rejected IDs. Example: {"A#": "A", "B$": ""} gives
                        // "- A# (did you mean: A)\n- B$\n".
                        string erroneousIDsText = notFoundIDs.Take(3).Select(s => $"- {s.Key}{(string.IsNullOrWhiteSpace(s.Value) ? "" : $" (did you mean: {s.Value})")}\n").Aggregate((a, b) => a + b);
                        // More than three rejects adds an ellipsis line; otherwise a blank line
                        // ends the text.
                        erroneousIDsText += notFoundIDs.Count() > 3 ? "...\n" : "\n";
                        throw new FormatException(
                            TranslationProvider.StringFormat("CheckConnectionIds.FormatException.Message", new object[] { connectionIdDict.Key, erroneousIDsText }));
                    }
                }
            }

            if (HasChilds)
            {
                foreach (var entry in Childs)
                {
                    entry.CheckConnectionIDs();
                }
            }
        }


        #endregion CONNECTION ID



        /// <summary>
        /// Formatter-based deserialization skips constructors and field initializers, so the NaN
        /// defaults are set again here and the cache, which is NonSerialized, is rebuilt.
        /// </summary>
        [OnDeserializing]
        protected void OnDeserializing(StreamingContext context)
        {
            MinimumThicknessFileConstructionParam = double.NaN;
            // Matches MinSupportRadiusOffsetSpecified: 0 is the unset value for
            // ImplantLibraryEntry and NaN for other entries.
            if (this is ImplantLibraryEntry)
                MinSupportRadiusOffset = 0;
            else
                MinSupportRadiusOffset = double.NaN;

            PremillHeight = double.NaN;
            PremillAxisAsymmetric = Vec3.NaN;
            PremillUsableHeightLimitFromTop = double.NaN;

            if (_LibraryPartInfoCache == null)
                _LibraryPartInfoCache = new Dictionary<string, LibraryPartInfo>();
        }



        #region FullTextSearch



        /// <summary>
        /// Keyed by full part file path; a null value marks a file whose load was attempted and
        /// gave no part info. The dictionary also serves as the lock object for loads.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public Dictionary<string, LibraryPartInfo> _LibraryPartInfoCache = new Dictionary<string, LibraryPartInfo>();



        /// <summary>
        /// Looks up the part info stored beside a part file, caching the result per entry. Blank
        /// names give null, relative names are resolved against the root entry's directory, and all
        /// work runs under a lock on the cache.
        /// </summary>
        protected LibraryPartInfo GetLibraryPartInfoForFileNameInternal(
            string fname, bool fnameIsFullPath,
            ImplantLibraryEntry rootEntry,
            bool checkSignature,
            byte[] preloadedContent = null)
        {
            if (string.IsNullOrWhiteSpace(fname))
                return null;

            if (!fnameIsFullPath)
                fname = Path.Combine(rootEntry.FullDirectoryName, fname);

            lock (_LibraryPartInfoCache)
            {
                // A cached result is reused when no signature check is asked for, or when the
                // cached info was signature-checked on load; a cached null is therefore reused
                // only when checkSignature is false.
                if (_LibraryPartInfoCache.TryGetValue(fname, out var libPartInfo)
                    && (!checkSignature || ((libPartInfo?.SignatureWasCheckedOnLoad ?? false))))
                {
                    return libPartInfo;
                }
                _LibraryPartInfoCache[fname] = null; // ensure repeated calls to the same problematic file do not schedule signature checking & exception logging multiple times

                try
                {
                    // Without preloaded content a missing part file gives null, and the null
                    // placeholder stays in the cache.
                    if (preloadedContent == null && !File.Exists(fname))
                        return null;

                    // The part info file is the part file's full name with
                    // LibraryPartInfo.FileExtension appended.
                    var partInfoPath = fname + LibraryPartInfo.FileExtension;
                    if (preloadedContent != null || File.Exists(partInfoPath))
                    {
                        // The adapter is passed to the loader only when a signature check is asked
                        // for.
                        var infoContainer = new ImplantLibraryIConfigWithPartInfoAdapter(rootEntry, this);

                        libPartInfo = LibraryPartInfo.LoadFromFile(partInfoPath, checkSignature ? infoContainer : null, false, preloadedContent);
                        // Only a non-null result replaces the null placeholder.
                        if (libPartInfo != null)
                            _LibraryPartInfoCache[fname] = libPartInfo;
                    }
                    return libPartInfo;
                }
                catch (Exception e)
                {
                    // Any load failure is reported through ErrorReporting and turned into a null
                    // result, leaving the placeholder in the cache.
                    ErrorReporting.HandleException(e, true);
                    return null;
                }
            }
        }



        /// <summary>
        /// Presents the root entry to the part info loader as an IConfigWithPartInfo, routing each
        /// signature lookup to InfoSignatureBase with the root entry.
        /// </summary>
        private class ImplantLibraryIConfigWithPartInfoAdapter : IConfigWithPartInfo
        {
            private ImplantLibraryEntry rootEntry;
            private IImplantLibraryEntry entry;



            public ImplantLibraryIConfigWithPartInfoAdapter(
                ImplantLibraryEntry rootEntry,
                IImplantLibraryEntry entry)
            {
                this.rootEntry = rootEntry;
                this.entry = entry;
            }



            IInfoSignature IConfigWithPartInfo.RequiredInfoSignature => InfoSignatureBase.RequiredInfoSignatureVersion(rootEntry);
            /// <summary>
            /// Computed afresh like RequiredInfoSignature; nothing is stored between calls.
            /// </summary>
            IInfoSignature IConfigWithPartInfo.RequiredInfoSignatureCached => InfoSignatureBase.RequiredInfoSignatureVersion(rootEntry);
            IInfoSignature IConfigWithPartInfo.InfoSignatureByVersion(uint version) => InfoSignatureBase.GetSignatureByVersion(version, rootEntry);
            /// <summary>
            /// The signature type must have a constructor that accepts the root entry as its single
            /// argument, or Activator throws.
            /// </summary>
            IInfoSignature IConfigWithPartInfo.InfoSignatureByType(Type genericInfoSignatureType) => (InfoSignatureBase)Activator.CreateInstance(genericInfoSignatureType, new object[] { rootEntry });
            /// <summary>
            /// Builds one signature object per known version, highest version first.
            /// </summary>
            IEnumerable<IInfoSignature> IConfigWithPartInfo.InfoSignatures => InfoSignatureBase.AllSignatureVersionNumbersOrderedDescending.Select(v => InfoSignatureBase.GetSignatureByVersion(v, rootEntry));
            IPartInfoKeyValue IConfigWithPartInfo.SelectedPartInfoPublicKey
            {
                get
                {
                    // Uses the root entry's key, not this entry's, because the key travels with
                    // the library root.
                    var infoProp = rootEntry.PartInfoKeyInfo;
                    if (infoProp == null)
                        return new PartInfoKeyValue(LibraryPartInfo.DefaultPartInfoPublicKey, false);

                    return infoProp;
                }
            }
            /// <summary>
            /// The adapter reports itself as signed and valid in every case.
            /// </summary>
            bool IConfigWithPartInfo.IsSignedConfig => true;
            bool IConfigWithPartInfo.IsSignedConfigWhenIgnoringSoftwareVersionConstraint => true;
            bool IConfigWithPartInfo.IsValid => true;
        }



        /// <summary>
        /// The keyword must already be lowercased by the caller, since only the searched text is
        /// lowered here. Example: "ti" matches a display text of "Titanium base".
        /// </summary>
        protected bool IsMatchByFullTextKeywordInternal(
            string kwLowerInvariant,
            ImplantLibraryEntry rootEntry,
            ImplantLibraryMatchByFullTextKeywordType matchType)
        {
            if (DisplayInformation != null && DisplayInformation.ToLowerInvariant().Contains(kwLowerInvariant))
                return true;

            if (Keyword != null && Keyword.ToLowerInvariant().Contains(kwLowerInvariant))
                return true;

            // Parent entries are matched through their children only; part files are searched just
            // on leaf entries.
            if (HasChilds)
            {
                foreach (var c in Childs)
                    if (c.IsMatchByFullTextKeywordInternal(kwLowerInvariant, rootEntry, matchType))
                        return true;
            }
            else
            {
                List<string> libraryPartFileNamesToCheck = new List<string>();
                // ImplantPlanning adds the implant planning file when its name is not blank.
                if (matchType.HasFlag(ImplantLibraryMatchByFullTextKeywordType.ImplantPlanning))
                {
                    if (ImplantForImplantPlanningFilenameSpecified)
                        libraryPartFileNamesToCheck.Add(ImplantForImplantPlanningFilename);
                }

                // AbutmentMatching adds the stock abutment file when a stock abutment support file
                // is named, and SupportFilename when it is not blank.
                if (matchType.HasFlag(ImplantLibraryMatchByFullTextKeywordType.AbutmentMatching))
                {
                    if (StockAbutmentSupportFileNameSpecified)
                        libraryPartFileNamesToCheck.Add(StockAbutmentFileName);
                    if (!String.IsNullOrWhiteSpace(SupportFilename))
                        libraryPartFileNamesToCheck.Add(SupportFilename);
                }

                foreach (var partFname in libraryPartFileNamesToCheck)
                {
                    // Loads part info without a signature check, resolving the name against the
                    // root entry's directory and reusing the per-entry cache.
                    var libPartInfo = GetLibraryPartInfoForFileNameInternal(partFname, false, rootEntry, false);
                    if (libPartInfo != null && libPartInfo.Parts != null)
                    {
                        // A match in the part name, comment, manufacturer or manufacturer ID of
                        // any part info returns true; null lists and null strings are skipped.
                        foreach (var part in libPartInfo.Parts)
                        {
                            if (part.PartInfos != null)
                            {
                                foreach (var partInfo in part.PartInfos)
                                {
                                    if (partInfo.PartName != null && partInfo.PartName.ToLowerInvariant().Contains(kwLowerInvariant))
                                        return true;

                                    if (partInfo.PartComment != null && partInfo.PartComment.ToLowerInvariant().Contains(kwLowerInvariant))
                                        return true;

                                    if (partInfo.Manufacturer != null && partInfo.Manufacturer.ToLowerInvariant().Contains(kwLowerInvariant))
                                        return true;

                                    if (partInfo.ManufacturerID != null && partInfo.ManufacturerID.ToLowerInvariant().Contains(kwLowerInvariant))
                                        return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        #endregion FullTextSearch
    }
}
