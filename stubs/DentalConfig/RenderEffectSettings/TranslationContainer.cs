// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RenderEffectSettings.TranslationContainer.
namespace DentalConfig.RenderEffectSettings;

public partial class TranslationContainer
{
}
