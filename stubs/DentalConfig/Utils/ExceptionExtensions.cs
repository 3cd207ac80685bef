// Stand-in for the maker's DentalConfig assembly: extension methods of DentalConfig.Utils for exceptions.
namespace DentalConfig.Utils;

public static partial class ExceptionExtensions
{
    public static string GetExceptionMessageIncludingInnerExceptions(this Exception exception) => ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception);

    public static string GetExceptionMessageIncludingInnerExceptions(this Exception exception, bool includeStackTrace)
        => includeStackTrace && exception != null
            ? ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception) + Environment.NewLine + exception.StackTrace
            : ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception);
}
