// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RenderEffectSettings.ExtensionManager.
namespace DentalConfig.RenderEffectSettings;

public partial class ExtensionManager
{
}
