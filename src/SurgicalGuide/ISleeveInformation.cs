namespace EvreNor.SurgicalGuide;

public interface ISleeveInformation
{
    /// <summary>
    /// FDI number as an int: the first digit is the quadrant and the second the tooth, so 36 is
    /// quadrant 3, tooth 6.
    /// </summary>
    int ToothNumberFDI { get; }
    string ToothNumberForDisplay { get; }
    string ToothNumberAlongJaw { get; }
    string ModelForDisplay { get; }
    string SelectedTypeDisplayInformation { get; }
    string SelectedSubtypeDisplayInformation { get; }
    /// <summary>
    /// ForDisplay members are preformatted strings for display, not values to calculate with.
    /// </summary>
    string OfficialHeightForDisplay { get; }
    string OfficialInnerDiameterForDisplay { get; }
    string OffsetSleeveReferenceToImplantBoneLevelForDisplay { get; }

    /// <summary>
    /// This value is declared in this class (ISleeveInformation) using the generic name of SurgicalGuideConfiguration, but it might be a <see cref="EvreNor.SurgicalGuide.SurgicalGuideConfiguration"/>-inheriting instance.
    /// <br/><br/>
    /// In due time, the welnodor SurgicalGuide plugin might be improved to support more surgeries, properly separating different types of surgeries in a hierarchy of types. Currently a <see cref="SurgicalGuideConfiguration{TData}"/> instance is used in both cases, but it might need to be separated in the future, forcing one or the other to inherit from SurgicalGuideConfiguration{TData}.
    /// </summary>
    SurgicalGuideConfiguration SurgicalGuideConfigurationForThisPart { get; }
}
