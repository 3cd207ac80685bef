// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.UIWindowsMessagingService.
namespace DentalConfig.Services.UI;

public partial class UIWindowsMessagingService
{
}
