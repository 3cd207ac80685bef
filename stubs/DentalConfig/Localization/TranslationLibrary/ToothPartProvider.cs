// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Localization.TranslationLibrary.ToothPartProvider.
namespace DentalConfig.Localization.TranslationLibrary;

public partial class ToothPartProvider
{
}
