/*
 * Read-only display data for one surgical guide sleeve: the FDI tooth number and its display
 * forms, the model and type, the dimension and offset strings, and its guide configuration.
 */
namespace EvreNor.SurgicalGuide
{
	public interface ISleeveInformation
	{
		int ToothNumberFDI { get; }
		string ToothNumberForDisplay { get; }
		string ToothNumberAlongJaw { get; }
		string ModelForDisplay { get; }
		string SelectedTypeDisplayInformation { get; }
		string SelectedSubtypeDisplayInformation { get; }
		string OfficialHeightForDisplay { get; }
		string OfficialInnerDiameterForDisplay { get; }
		string OffsetSleeveReferenceToImplantBoneLevelForDisplay { get; }
		SurgicalGuideConfiguration SurgicalGuideConfigurationForThisPart { get; }
	}
}
