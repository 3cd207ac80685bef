/*
 * Holds a drilling protocol as an XML-serialized library entry and turns it into a sleeve position
 * for a given kit, implant and sleeve. IsCompatible filters by kit keyword, implant compatibility
 * ID and sleeve descriptor. GetPositionProperty then takes the last step, in chronological order,
 * that names a drill. SleeveOffset is nullable in code but is written through SleeveOffsetXml.
 * Lookups of the kit, the installed copy and reloads go through the shared Config libraries.
 */
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// A drilling protocol (library type DrillProtocol): for one kit, the compatible implants and sleeves, the sleeve offset
/// and the ordered steps with the kit parts used in each.
/// </summary>
[Serializable]
public partial class DrillProtocol : LibraryDataForDentalScene<DrillProtocol>, ICloneableDeep
{
    public DrillProtocol() { }

    public DrillProtocol(LibraryFileLoadedFromDisk source, IConfigWithPartInfo configSourceUsedToGenerateThisInstance)
    {
        LoadedFromFileInfo = source?.CloneDeep() as LibraryFileLoadedFromDisk;
        GenericLibraryEntrySource = configSourceUsedToGenerateThisInstance;
    }

    private string _drillProtocolName;
    private string _drillProtocolKeyword;

    [DisplayInformation(0)]
    [Requirements(MandatoryOnlyIfFileIsSigned = true)]
    [IncludeInGenericSignature]
    public string DrillProtocolName
    {
        get => _drillProtocolName;
        set
        {
            _drillProtocolName = value;
            RaisePropertyChanged();
        }
    }

    [Keyword(0, true)]
    [Requirements(MandatoryOnlyIfFileIsSigned = true)]
    [IncludeInGenericSignature]
    public string DrillProtocolKeyword
    {
        get => _drillProtocolKeyword;
        set
        {
            _drillProtocolKeyword = value;
            RaisePropertyChanged();
        }
    }

    [IncludeInGenericSignature]
    public string KitKeyword { get; set; }

    /// <summary>
    /// XmlSerializer reads a bool member named &lt;member&gt;Specified to decide whether to write
    /// that member, so a blank kit keyword is left out of the file.
    /// </summary>
    [XmlIgnore]
    public bool KitKeywordSpecified => !string.IsNullOrWhiteSpace(KitKeyword);

    /// <summary>
    /// The installed kit the protocol is made for.
    /// </summary>
    [XmlIgnore]
    public Kit Kit => KitKeywordSpecified ? Config.KitLibrary.Entries.FirstOrDefault(k => k != null && k.KitKeyword == KitKeyword) : null;

    /// <summary>
    /// Compatibility IDs (or implant IDs) of the implants the protocol is for.
    /// </summary>
    [XmlArray("CompatibleImplants"), XmlArrayItem("ImplantKeyword")]
    [IncludeInGenericSignature]
    public List<string> CompatibleImplants { get; set; } = new List<string>();

    /// <summary>
    /// CAM descriptors of the sleeves the protocol is for.
    /// </summary>
    [XmlArray("CompatibleSleeves"), XmlArrayItem("SleeveIdentifier")]
    [IncludeInGenericSignature]
    public List<string> CompatibleSleeves { get; set; } = new List<string>();

    /// <summary>
    /// Offset from the sleeve reference to the implant bone level (mm).
    /// </summary>
    [XmlIgnore]
    public float? SleeveOffset { get; set; }

    /// <summary>
    /// The XML form of SleeveOffset. An unset offset reads as 0 here, but SleeveOffsetXmlSpecified
    /// keeps it from being written; reading the element back sets the nullable value.
    /// </summary>
    [XmlElement(nameof(SleeveOffset))]
    [IncludeInGenericSignature]
    public float SleeveOffsetXml
    {
        get => SleeveOffset ?? 0;
        set => SleeveOffset = value;
    }

    [XmlIgnore]
    public bool SleeveOffsetXmlSpecified => SleeveOffset.HasValue;

    [XmlArray("ProtocolSteps"), XmlArrayItem("ProtocolStep")]
    [IncludeInGenericSignature]
    public List<ProtocolStep> ProtocolSteps { get; set; } = new List<ProtocolStep>();

    /// <summary>
    /// Null steps are dropped and the rest are sorted by StepPlaceInChronology. OrderBy is stable,
    /// so steps with the same place keep their list order. A null ProtocolSteps gives an empty
    /// sequence.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<ProtocolStep> StepsInChronologicalOrder => (ProtocolSteps ?? new List<ProtocolStep>()).Where(s => s != null).OrderBy(s => s.StepPlaceInChronology);

    [NonSerialized]
    private ProtocolStep _currentProtocolStep;

    /// <summary>
    /// The step being shown; the first step until another is chosen.
    /// </summary>
    [XmlIgnore]
    public ProtocolStep CurrentProtocolStep
    {
        // With no step chosen, the first step is looked up again on every read, so it follows
        // changes to the step list. An empty protocol gives null.
        get => _currentProtocolStep ?? StepsInChronologicalOrder.FirstOrDefault();
        set
        {
            _currentProtocolStep = value;
            RaisePropertyChanged();
        }
    }

    public bool IsCompatible(string kitKeyword, ImplantConfig implantConfig, Sleeve sleeve)
    {
        // Each test rejects only when both the protocol and the caller give a value and the two
        // differ. For example, a protocol with no compatible implants listed accepts any implant,
        // and a null sleeve skips the sleeve test.
        if (KitKeywordSpecified && !string.IsNullOrWhiteSpace(kitKeyword) && kitKeyword != KitKeyword)
            return false;
        // List.Contains compares the strings exactly, so case matters.
        if (implantConfig != null && CompatibleImplants != null && CompatibleImplants.Count > 0 && !CompatibleImplants.Contains(implantConfig.GetCompatibilityIDOrImplantID()))
            return false;
        if (sleeve != null && CompatibleSleeves != null && CompatibleSleeves.Count > 0 && !CompatibleSleeves.Contains(sleeve.CAMDescriptorForSelected))
            return false;
        return true;
    }

    /// <summary>
    /// The sleeve position this protocol gives for the kit, implant and sleeve: the length of its last drill, the handle of that
    /// step and the protocol's sleeve offset; null when the protocol does not apply.
    /// </summary>
    public PositionProperty GetPositionProperty(string kitKeyword, ImplantConfig implantConfig, Sleeve sleeve)
    {
        if (!IsCompatible(kitKeyword, implantConfig, sleeve))
            return null;
        // Steps without a drill identifier are skipped. With step 1 (drill A), step 2 (drill B)
        // and step 3 (no drill), step 2 is used. When no step names a drill, the result still
        // carries the sleeve offset, with null keywords.
        var lastDrillStep = StepsInChronologicalOrder.LastOrDefault(s => s.DrillIdentifierSpecified);
        var drill = lastDrillStep?.Drill;
        var handle = lastDrillStep?.DrillHandle;
        return new PositionProperty
        {
            DrillLengthKeyword = drill?.DrillLengthKeyword,
            DrillHandleKeyword = handle?.DrillHandleKeyword,
            OffsetSleeveReferenceToImplantBoneLevel = SleeveOffset,
        };
    }

    public override string CAMDescriptorForSelected => DrillProtocolKeyword;

    public override object ImplantLibraryType => EvreNor.ImplantLibraryType.DrillProtocol;

    public override string ImplantLibraryTypeString => Enum.GetName(typeof(ImplantLibraryType), EvreNor.ImplantLibraryType.DrillProtocol);

    public override string CacheFilePrefix => "drillProtocolLibraryCache";

    public override List<Type> GenericLibraryEntryTypes => new List<Type> { typeof(DrillProtocol) };

    /// <summary>
    /// The installed copy must have the same keyword and pass ConfigurationEquals; the first such
    /// entry, or null, is passed to FindInstalledFrom.
    /// </summary>
    public override ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities)
        => FindInstalledFrom(Config.ProtocolLibrary.Entries.FirstOrDefault(p => p != null && p.DrillProtocolKeyword == DrillProtocolKeyword && p.ConfigurationEquals(this, checkSignature, true)),
            true, out missingCompatibilities);

    public override LibraryDataForDentalScene<DrillProtocol> ReLoadFromFile() => Config.ProtocolLibrary.ReLoadFromFile(this);

    public override void CheckCachesAndReloadIfNecesarry()
    {
        // Only entries loaded from a file have a folder to check.
        if (LoadedFromFileInfo?.Filename != null)
            Config.ProtocolLibrary.CheckCachesAndReloadIfNecesarry(Path.GetDirectoryName(LoadedFromFileInfo.Filename), true);
    }

    public override void ResetWarnings()
    {
        base.ResetWarnings();
        // Clears the chosen step, so CurrentProtocolStep falls back to the first step.
        _currentProtocolStep = null;
    }

    protected override void CloneDeepMembers(LibraryDataForDentalScene<DrillProtocol> source, ReflectionCache rcache)
    {
        var protocol = (DrillProtocol)source;
        CompatibleImplants = protocol.CompatibleImplants?.ToList();
        CompatibleSleeves = protocol.CompatibleSleeves?.ToList();
        ProtocolSteps = protocol.ProtocolSteps?.Select(s => s?.Clone()).ToList();
        // The chosen step is found again in the cloned list by its place in the chronology, so the
        // clone refers to its own step and not the source's. When no cloned step has that place,
        // the choice becomes null and the first step is shown.
        _currentProtocolStep = protocol._currentProtocolStep == null ? null : ProtocolSteps?.FirstOrDefault(s => s != null && s.StepPlaceInChronology == protocol._currentProtocolStep.StepPlaceInChronology);
    }
}
