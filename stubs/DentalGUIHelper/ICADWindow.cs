// Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.ICADWindow: the host's main window, which answers feature checks.
namespace DentalGUIHelper;

public partial interface ICADWindow
{
    bool IsFeatureEnabled(string featureName, out DateTime? expiringDate);
}
