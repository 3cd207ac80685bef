// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ExceptionHelper+IErrorReportingService.
namespace DentalConfig.Utils;

public static partial class ExceptionHelper
{
    // Records events of the session for error reports.
    public partial interface IErrorReportingService
    {
        void AddSessionEvent(string sessionEvent);
    }
}
