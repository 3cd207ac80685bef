// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RenderEffectSettings.RenderEffectSettings.
namespace DentalConfig.RenderEffectSettings;

public partial class RenderEffectSettings
{
}
