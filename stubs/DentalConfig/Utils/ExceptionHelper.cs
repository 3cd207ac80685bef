// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ExceptionHelper.
namespace DentalConfig.Utils;

public static partial class ExceptionHelper
{
    // "Outer message -> inner message -> ...", aggregate exceptions with all their inner exceptions.
    public static string GetExceptionMessageIncludingInnerExceptions(Exception exception)
    {
        if (exception == null)
            return "";
        var messages = new List<string>();
        Collect(exception, messages, 0);
        return string.Join(" -> ", messages);
    }

    private static void Collect(Exception exception, List<string> messages, int depth)
    {
        if (exception == null || depth > 20)
            return;
        messages.Add(exception.GetType().Name + ": " + exception.Message);
        if (exception is AggregateException aggregate)
        {
            foreach (var inner in aggregate.InnerExceptions)
                Collect(inner, messages, depth + 1);
        }
        else
        {
            Collect(exception.InnerException, messages, depth + 1);
        }
    }
}
