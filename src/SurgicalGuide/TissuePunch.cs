/*
 * Tissue punch entry of the kit library: its string properties each pair with a Specified flag
 * that leaves blank values out of the XML, and their attributes feed the signatures, levels and
 * requirement checks. Colours exist twice, as nullable Color for code and as HTML strings for the
 * XML. Lookups, reloads and cache checks go to Config.KitLibrary, and FindInstalled searches only
 * the punches of kits with the same kit keyword. LoadToTooth stores the loaded copy in the tooth's
 * surgical guide configuration and then calls PositionComponent, which moves every punch part into
 * the sleeve's frame through TransformationInSleeve. UpdateComponent either repositions a punch
 * already on a tooth or swaps it in for a backing component.
 */
using System.Drawing;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using EvreNor.LibraryPartInfoNS;
using ConditionFlags = DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags;
using EvaluationMode = DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute.EvaluationMode;
using PartInfoProperty = DentalConfig.MandatoryPartInfoPropertyAttribute.PartInfoProperty;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// Tissue punch of a surgical kit (library entry of kit config files; loaded onto a tooth as SurgicalTissuePunch, placed in the sleeve like the implant driver).
/// Members, XML names and attributes as the kit config files and the generic signatures expect them (the same shape as ImplantDriver).
/// The general data (icons, supplier, legal texts) is kept by the base class; the overrides here only add the level, signature and
/// requirement rules. Whitespace-only text counts as unspecified.
/// </summary>
[Serializable]
[IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
[welnodor.GenerateXmlSerializerInclude]
public partial class TissuePunch : LibraryDataForDentalScene<TissuePunch>, ICloneableDeep, IValidatable, ISurgicalKitComponent
{
    /// <summary>
    /// The mesh filename attribute uses this text to mark placeholder meshes as not encrypted.
    /// </summary>
    public const string TissuePunchMeshFilenamePartToIdentifyDummies = "dummy";

    /// <summary>
    /// The setters store these fields through Set.
    /// </summary>
    private string _kitName, _diameterName, _lengthName, _kitKeyword, _diameterKeyword, _lengthKeyword, _meshFilename, _tags;
    private Color? _referenceColor, _referenceColor2;
    private PartInfoKeyValue _partInfoPublicKey;

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor.
    /// </summary>
    public TissuePunch() { }

    public TissuePunch(LibraryFileLoadedFromDisk source, IConfigWithPartInfo configSourceUsedToGenerateThisInstance)
    {
        // Keeps a deep copy of the file info, so later changes to source do not reach this entry;
        // a null source leaves it null.
        LoadedFromFileInfo = source?.CloneDeep(null) as LibraryFileLoadedFromDisk;
        GenericLibraryEntrySource = configSourceUsedToGenerateThisInstance;
    }

    /// <summary>
    /// Every Specified flag of a string uses this test, so a value of spaces is written out like
    /// null.
    /// </summary>
    private static bool Given(string text) => !string.IsNullOrWhiteSpace(text);

    /// <summary>
    /// DisplayInformation orders the display text as kit, diameter, length (0, 1, 2).
    /// </summary>
    [DisplayInformation(0)]
    [Requirements(true, (string)null, true, false)]
    public string KitName { get => _kitName; set => Set(ref _kitName, value); }

    [XmlIgnore] public bool KitNameSpecified => Given(KitName);

    [DisplayInformation(1)]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public string TissuePunchDiameterName { get => _diameterName; set => Set(ref _diameterName, value); }

    [XmlIgnore] public bool TissuePunchDiameterNameSpecified => Given(TissuePunchDiameterName);

    [DisplayInformation(2)]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public string TissuePunchLengthName { get => _lengthName; set => Set(ref _lengthName, value); }

    [XmlIgnore] public bool TissuePunchLengthNameSpecified => Given(TissuePunchLengthName);

    /// <summary>
    /// Keyword index 0; FindInstalled compares this keyword to pick which kits to search.
    /// </summary>
    [Keyword(0, true)]
    [IncludeInGenericSignature(3u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public string KitKeyword { get => _kitKeyword; set => Set(ref _kitKeyword, value); }

    [XmlIgnore] public bool KitKeywordSpecified => Given(KitKeyword);

    [Keyword(1, true)]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public string TissuePunchDiameterKeyword { get => _diameterKeyword; set => Set(ref _diameterKeyword, value); }

    [XmlIgnore] public bool TissuePunchDiameterKeywordSpecified => Given(TissuePunchDiameterKeyword);

    [Keyword(2, true)]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public string TissuePunchLengthKeyword { get => _lengthKeyword; set => Set(ref _lengthKeyword, value); }

    [XmlIgnore] public bool TissuePunchLengthKeywordSpecified => Given(TissuePunchLengthKeyword);

    /// <summary>
    /// The colours are written as HTML colours (ReferenceColor / ReferenceColor2 elements); a null or empty colour is left out.
    /// </summary>
    [XmlIgnore]
    [IncludeInGenericSignature(3u, ConditionFlags.All, default(EvaluationMode))]
    public Color? ReferenceColor { get => _referenceColor; set => Set(ref _referenceColor, value); }

    /// <summary>
    /// A colour that is set but empty still counts as unspecified.
    /// </summary>
    [XmlIgnore] public bool ReferenceColorSpecified => ReferenceColor.HasValue && !ReferenceColor.Value.IsEmpty;

    [XmlElement("ReferenceColor")]
    [Requirements(false, (string)null, true, false)]
    public string ReferenceColorHtml { get => ColorTranslator.ToHtml(ReferenceColor ?? Color.Empty); set => ReferenceColor = ColorTranslator.FromHtml(value); }

    /// <summary>
    /// Ties the XML element to ReferenceColorSpecified, so a null or empty colour is not written.
    /// </summary>
    [XmlIgnore] public bool ReferenceColorHtmlSpecified => ReferenceColorSpecified;

    [XmlIgnore]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    public Color? ReferenceColor2 { get => _referenceColor2; set => Set(ref _referenceColor2, value); }

    [XmlIgnore] public bool ReferenceColor2Specified => ReferenceColor2.HasValue && !ReferenceColor2.Value.IsEmpty;

    [XmlElement("ReferenceColor2")]
    [Requirements(false, (string)null, true, false)]
    public string ReferenceColor2Html { get => ColorTranslator.ToHtml(ReferenceColor2 ?? Color.Empty); set => ReferenceColor2 = ColorTranslator.FromHtml(value); }

    /// <summary>
    /// Same rule as ReferenceColorHtmlSpecified, for the second colour.
    /// </summary>
    [XmlIgnore] public bool ReferenceColor2HtmlSpecified => ReferenceColor2Specified;

    [OnlyDefineInLevel(new int[] { 0 })]
    [Requirements(false, (string)null, true, false)]
    public override string DRMName { get => base.DRMName; set { base.DRMName = value; RaisePropertyChanged(); } }

    [XmlIgnore] public bool DRMNameSpecified => Given(DRMName);

    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [IncludeInGenericFileSignatures]
    [FileRequirements(true, (string)null, true, "CheckPreviewIcon", true, new object[] { })]
    [NotEncryptedByDefault]
    public override string PreviewIconFilename
    {
        get => base.PreviewIconFilename;
        // Also raises PreviewIconSource, so bindings to the icon refresh when the file name
        // changes.
        set { base.PreviewIconFilename = value; RaisePropertyChanged(nameof(PreviewIconSource)); RaisePropertyChanged(); }
    }

    /// <summary>
    /// The mesh file is defined only at levels 1 and 2 and must come with UDI, reference number and
    /// manufacturer part info.
    /// </summary>
    [ToothPartTypeAttribute(ToothPartType.SurgicalTissuePunch)]
    [OnlyDefineInLevel(new int[] { 1, 2 })]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [IncludeInGenericFileSignatures]
    [ViewerObjectRequirements(true, (string)null, true, (string)null, false, new object[] { })]
    [MandatoryPartInfoProperty(PartInfoProperty.Udi, true, true)]
    [MandatoryPartInfoProperty(PartInfoProperty.ReferenceNumber, true, true)]
    [MandatoryPartInfoProperty(PartInfoProperty.Manufacturer, true, true)]
    [NotEncryptedIfDummy(TissuePunchMeshFilenamePartToIdentifyDummies)]
    [IsPreviewMesh(EvreNor.ImplantLibraryType.SurgicalKit, true)]
    public string TissuePunchMeshFilename { get => _meshFilename; set => Set(ref _meshFilename, value); }

    [XmlIgnore] public bool TissuePunchMeshFilenameSpecified => Given(TissuePunchMeshFilename);

    [OnlyDefineInLevel(new int[] { 0 })]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(false, (string)null, true, true)]
    public string Tags { get => _tags; set => Set(ref _tags, value); }

    [XmlIgnore] public bool TagsSpecified => Given(Tags);

    /// <summary>
    /// Empty when Tags is not set; items are neither trimmed nor dropped when empty.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<string> TagList => Tags?.Split(',', StringSplitOptions.None) ?? Enumerable.Empty<string>();

    [OnlyDefineInLevel(new int[] { 0 })]
    [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public override string Supplier { get => base.Supplier; set { base.Supplier = value; RaisePropertyChanged(); } }

    [XmlIgnore] public bool SupplierSpecified => Given(Supplier);

    [OnlyDefineInLevel(new int[] { 0 })]
    [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public override string SupplierLink { get => base.SupplierLink; set { base.SupplierLink = value; RaisePropertyChanged(); } }

    [XmlIgnore] public bool SupplierLinkSpecified => Given(SupplierLink);

    [OnlyDefineInLevel(new int[] { 0 })]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [IncludeInGenericFileSignatures]
    [FileRequirements(true, (string)null, true, "CheckSupplierIcon", true, new object[] { })]
    [NotEncryptedByDefault]
    public override string SupplierIconFilename
    {
        get => base.SupplierIconFilename;
        // Also raises SupplierIconSource, for the same reason as the preview icon.
        set { base.SupplierIconFilename = value; RaisePropertyChanged(nameof(SupplierIconSource)); RaisePropertyChanged(); }
    }

    [OnlyDefineInLevel(new int[] { 0 })]
    [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(false, (string)null, true, false)]
    public override string LegalInformation { get => base.LegalInformation; set { base.LegalInformation = value; RaisePropertyChanged(); } }

    [XmlIgnore] public bool LegalInformationSpecified => Given(LegalInformation);

    [OnlyDefineInLevel(new int[] { 0 })]
    [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
    [Requirements(true, (string)null, true, false)]
    public override string WarrantyInformation { get => base.WarrantyInformation; set { base.WarrantyInformation = value; RaisePropertyChanged(); } }

    [XmlIgnore] public bool WarrantyInformationSpecified => Given(WarrantyInformation);

    [XmlElement("PartInfoKeyInfo")]
    [IncludeInGenericSignature(3u, ConditionFlags.All, default(EvaluationMode))]
    public PartInfoKeyValue PartInfoPublicKey { get => _partInfoPublicKey; set => Set(ref _partInfoPublicKey, value); }

    [XmlIgnore] public bool PartInfoPublicKeySpecified => PartInfoPublicKey != null;

    /// <summary>
    /// A value that is no PartInfoKeyValue is stored as null.
    /// </summary>
    [XmlIgnore]
    public override IPartInfoKeyValue PartInfoKeyInfo { get => PartInfoPublicKey; set => PartInfoPublicKey = value as PartInfoKeyValue; }

    /// <summary>
    /// The punch's frame is fixed: Z occlusal, Y asymmetric, the origin as reference point, no rotation marker; set values are dropped.
    /// </summary>
    [XmlIgnore] public override Vec3? AxisOcclusal { get => Vec3.AxisZ; set { } }

    [XmlIgnore] public override Vec3? AxisAsymmetric { get => Vec3.AxisY; set { } }

    [XmlIgnore] public override Vec3? ReferencePoint { get => Vec3.Zero; set { } }

    [XmlIgnore] public override Vec3? AxisRotationMarker { get => null; set { } }

    /// <summary>
    /// The punch takes the kit's list of supported generic entry types.
    /// </summary>
    [XmlIgnore] public override List<Type> GenericLibraryEntryTypes => Kit.SupportedGenericLibraryEntryTypes;

    /// <summary>
    /// Punch caches use the kit cache prefix.
    /// </summary>
    [XmlIgnore] public override string CacheFilePrefix => "kitLibraryCache";

    /// <summary>
    /// Only kits with the same kit keyword are searched; when none matches and fast start skips the file scan, the file is read again.
    /// </summary>
    public override ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities)
    {
        // Null kits and null punches are skipped; checkSignature is passed on to the configuration
        // comparison.
        var installed = Config.KitLibrary.Entries
            .Where(k => k != null && k.KitKeyword == KitKeyword)
            .SelectMany(k => k.TissuePunches)
            .FirstOrDefault(d => d != null && d.ConfigurationEquals(this, checkSignature, true));
        var settings = Config.ApplicationSettings;
        // Either fast-start setting makes FindInstalledFrom use the file when no installed punch
        // matches.
        return FindInstalledFrom(installed, settings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles || settings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders, out missingCompatibilities);
    }

    /// <summary>
    /// Null when the kit library returns something that is not a TissuePunch.
    /// </summary>
    public override LibraryDataForDentalScene<TissuePunch> ReLoadFromFile() => Config.KitLibrary.ReLoadFromFile(this) as TissuePunch;

    /// <summary>
    /// Checks the caches of the whole folder of this entry's library file.
    /// </summary>
    public override void CheckCachesAndReloadIfNecesarry() => Config.KitLibrary.CheckCachesAndReloadIfNecesarry(Path.GetDirectoryName(LoadedFromFileInfo.Filename), true);

    /// <summary>
    /// The reflection checks and the regulatory clearance check are added into one result;
    /// LoadedFromFileInfo must be set here as well.
    /// </summary>
    public ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords)
        => ImplantDataQualityAnalysis.ValidateByReflection(this, scene as Viewer, Path.GetDirectoryName(LoadedFromFileInfo.Filename), ref alreadyValidatedFiles, ref alreadyValidatedKeywords)
           + ImplantDataQualityAnalysis.CheckRegulatoryClearance((ILibraryDataForDentalScene)this, true, false);

    /// <summary>
    /// Registers the loaded copy in the tooth's surgical guide configuration and places it in the sleeve.
    /// </summary>
    public override TissuePunch LoadToTooth(Tooth t, ToothPartTypeCollection onlyLoadThese = null, Scene scene = null)
    {
        var loaded = base.LoadToTooth(t, onlyLoadThese, scene);
        t.SurgicalGuideConfiguration.TissuePunch = loaded;
        // The copy must be stored on the tooth first; PositionComponent returns at once when the
        // copy has no Tooth.
        loaded.PositionComponent();
        return loaded;
    }

    public override LibraryDataForDentalScene<TissuePunch> GetAlreadyLoadedConfig(Tooth t) => t.SurgicalGuideConfiguration.TissuePunch;

    public override void RemoveFromTooth()
    {
        // A punch that is not on a tooth has nothing to remove.
        if (Tooth == null)
            return;
        // The configuration slot is cleared before the base removal runs.
        Tooth.SurgicalGuideConfiguration.TissuePunch = null;
        base.RemoveFromTooth();
    }

    /// <summary>
    /// Only the punch part gets a placeholder cylinder.
    /// </summary>
    public override ViewerObject CreateDummyObject(Viewer viewer, ToothPartType tpt)
        => tpt != ToothPartType.SurgicalTissuePunch ? null
            : MeshFactoryDotNet.CreateCylinder(viewer, Vec3.AxisZ * -5d, Vec3.AxisZ, 1f, 1f, 30, 5, 1, default(FeatureLabel), default(FeatureLabel), default(FeatureLabel));

    /// <summary>
    /// A punch on a tooth is only placed again; otherwise a signed (or accepted) punch replaces the backing one on the backup tooth.
    /// </summary>
    public void UpdateComponent(ISurgicalKitComponent backingComponent, Tooth backupTooth)
    {
        // A punch already on a tooth is only repositioned, so a sleeve or handle change moves it
        // without reloading.
        if (Tooth != null)
        {
            PositionComponent();
            return;
        }
        // An unsigned punch that was not accepted leaves the backing component on the backup
        // tooth.
        if (IsSigned || UseAnyWay)
        {
            (backingComponent as TissuePunch)?.RemoveFromTooth();
            LoadToTooth(backupTooth, null, null);
        }
    }

    /// <summary>
    /// Each punch part: undo its library matrix (stored as identity when missing), then the handle's depth offset, the sleeve part's
    /// library matrix and its world matrix, in this order.
    /// </summary>
    public void PositionComponent()
    {
        if (Tooth == null)
            return;
        // Runs over every part type of this punch, skipping any the tooth does not hold.
        foreach (var partType in ToothPartTypes)
        {
            var part = Tooth[partType];
            if (part == null)
                continue;
            // The mesh takes its current transformation before the matrix is reset.
            part.ApplyTransformationToMesh();
            var libraryMatrix = part.GetMeshData_Matrix4("ImplantMatrixLibrary");
            // The world matrix becomes the inverse of the library matrix, which cancels the
            // library placement; when the matrix is missing, identity is stored, so later calls
            // find one.
            if (libraryMatrix.HasValue)
                part.MatrixToWorld = libraryMatrix.Value.Inverse();
            else
                part.SetMeshData_Matrix4("ImplantMatrixLibrary", Matrix4.Identity);
            var configuration = part.Tooth?.SurgicalGuideConfiguration;
            // Without a sleeve the part stays at the inverse library matrix.
            if (configuration?.Sleeve != null)
                part.MatrixToWorld *= TransformationInSleeve(configuration.Sleeve, configuration.DrillHandle);
            // Applied again so the mesh takes the final sleeve transformation.
            part.ApplyTransformationToMesh();
        }
    }

    private static Matrix4 TransformationInSleeve(Sleeve sleeve, DrillHandle usedHandle)
    {
        // Starts from identity, so with neither a handle offset nor a sleeve part the result
        // leaves the part where it is.
        var transformation = Matrix4.Identity;
        // For example a DepthOffset of 2 adds a translation of (0, 0, 2) along the punch axis.
        if (usedHandle != null && usedHandle.DepthOffsetSpecified)
            transformation *= Matrix4.Translation(Vec3.AxisZ * (double)usedHandle.DepthOffset.Value);
        // A sleeve not on a tooth gives no sleeve part, so only the handle offset applies.
        var sleevePart = sleeve.Tooth?[ToothPartType.Sleeve];
        if (sleevePart != null)
        {
            var libraryMatrix = sleevePart.GetMeshData_Matrix4("ImplantMatrixLibrary");
            if (libraryMatrix.HasValue)
                transformation *= libraryMatrix.Value;
            transformation *= sleevePart.MatrixToWorld;
        }
        return transformation;
    }
}
