// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ExceptionHelper.
namespace DentalConfig.Utils;

public partial class ExceptionHelper
{
}
