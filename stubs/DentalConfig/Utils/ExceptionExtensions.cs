// Stand-in for the maker's DentalConfig assembly: extension methods of DentalConfig.Utils for exceptions.
namespace DentalConfig.Utils;

public static partial class ExceptionExtensions
{
    public static string GetExceptionMessageIncludingInnerExceptions(this Exception exception) => ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception);
}
