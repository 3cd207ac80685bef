// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ExceptionHelper+IPartInfoService.
namespace DentalConfig.Utils;

public partial class ExceptionHelper
{
    public partial interface IPartInfoService
    {
    }
}
