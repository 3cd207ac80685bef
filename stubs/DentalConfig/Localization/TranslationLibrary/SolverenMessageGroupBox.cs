// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Localization.TranslationLibrary.SolverenMessageGroupBox.
namespace DentalConfig.Localization.TranslationLibrary;

public partial class SolverenMessageGroupBox
{
}
