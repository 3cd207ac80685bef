// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.IUIMessagingService.
namespace DentalConfig.Services.UI;

public partial interface IUIMessagingService
{
}
