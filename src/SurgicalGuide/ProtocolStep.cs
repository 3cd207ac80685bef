using System.Reflection;
using System.Xml.Serialization;
using DentalConfig.GenericLibrary;
using DentalConfig.Ioc;
using EvreNor.LibraryServices;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// One step of a drilling protocol: its place in the sequence and the kit parts (by identifier) used in it.
/// </summary>
[Serializable]
public partial class ProtocolStep
{
    /// <summary>
    /// Place of the step in the protocol, counted from 1.
    /// </summary>
    [XmlIgnore]
    public uint StepPlaceInChronology { get; set; }

    [XmlIgnore]
    public bool StepPlaceInChronologySpecified { get; set; }

    [XmlElement(nameof(StepPlaceInChronology))]
    public uint StepPlaceInChronologyXml
    {
        get => StepPlaceInChronology;
        set
        {
            StepPlaceInChronology = value;
            StepPlaceInChronologySpecified = true;
        }
    }

    [XmlIgnore]
    public bool StepPlaceInChronologyXmlSpecified => StepPlaceInChronologySpecified;

    /// <summary>
    /// Identifiers are the parts' CAM descriptors ("KIT:..."), so the kit keyword is the text before the first ':'.
    /// </summary>
    public string TissuePunchIdentifier { get; set; }

    [XmlIgnore]
    public bool TissuePunchIdentifierSpecified => !string.IsNullOrWhiteSpace(TissuePunchIdentifier);

    public string DrillIdentifier { get; set; }

    [XmlIgnore]
    public bool DrillIdentifierSpecified => !string.IsNullOrWhiteSpace(DrillIdentifier);

    public string DrillHandleIdentifier { get; set; }

    [XmlIgnore]
    public bool DrillHandleIdentifierSpecified => !string.IsNullOrWhiteSpace(DrillHandleIdentifier);

    public string ImplantDriverIdentifier { get; set; }

    [XmlIgnore]
    public bool ImplantDriverIdentifierSpecified => !string.IsNullOrWhiteSpace(ImplantDriverIdentifier);

    private static readonly Dictionary<PropertyInfo, Type> _stepPartTypes = new Dictionary<PropertyInfo, Type>
    {
        { typeof(ProtocolStep).GetProperty(nameof(TissuePunchIdentifier)), typeof(TissuePunch) },
        { typeof(ProtocolStep).GetProperty(nameof(DrillIdentifier)), typeof(Drill) },
        { typeof(ProtocolStep).GetProperty(nameof(DrillHandleIdentifier)), typeof(DrillHandle) },
        { typeof(ProtocolStep).GetProperty(nameof(ImplantDriverIdentifier)), typeof(ImplantDriver) },
    };

    /// <summary>
    /// The identifier properties with the kit part type each names.
    /// </summary>
    public static IReadOnlyDictionary<PropertyInfo, Type> StepPartTypesKeyedToIdentifierProperties => _stepPartTypes;

    public static IEnumerable<PropertyInfo> IdentifierProperties => _stepPartTypes.Keys;

    internal static ILibraryIdentifierService LibraryIdentifierService => DependencyLocator.GetDependency<ILibraryIdentifierService>();

    private T Find<T>(string identifier) where T : class
    {
        if (string.IsNullOrWhiteSpace(identifier))
            return null;
        var found = LibraryIdentifierService?.FindInLibraryFolder<T>(identifier);
        return found != null && found.Success ? found.Result : null;
    }

    [XmlIgnore]
    public TissuePunch TissuePunch => Find<TissuePunch>(TissuePunchIdentifier);

    [XmlIgnore]
    public Drill Drill => Find<Drill>(DrillIdentifier);

    [XmlIgnore]
    public DrillHandle DrillHandle => Find<DrillHandle>(DrillHandleIdentifier);

    [XmlIgnore]
    public ImplantDriver ImplantDriver => Find<ImplantDriver>(ImplantDriverIdentifier);

    /// <summary>
    /// The installed kit parts the step uses.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<ISurgicalKitComponent> Parts =>
        new ISurgicalKitComponent[] { TissuePunch, Drill, DrillHandle, ImplantDriver }.Where(p => p != null).ToList();

    public ProtocolStep Clone() => (ProtocolStep)MemberwiseClone();

    public override string ToString() => StepPlaceInChronology + ": " + string.Join(", ", IdentifierProperties.Select(p => p.GetValue(this) as string).Where(s => !string.IsNullOrWhiteSpace(s)));
}
