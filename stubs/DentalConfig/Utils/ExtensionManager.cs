// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ExtensionManager.
namespace DentalConfig.Utils;

public partial class ExtensionManager
{
}
