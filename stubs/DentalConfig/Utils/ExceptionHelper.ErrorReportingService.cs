// Stand-in for the maker's DentalConfig assembly: the error-reporting service that the host hands in; hands on to ErrorReporting.
namespace DentalConfig.Utils;

public static partial class ExceptionHelper
{
    public class ErrorReportingService : IErrorReportingService
    {
        public void AddSessionEvent(string sessionEvent) => ErrorReporting.AddSessionEvent(sessionEvent);
    }
}
