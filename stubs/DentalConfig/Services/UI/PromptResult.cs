// Stand-in for the maker's DentalConfig assembly: the answer to a prompt of IUIMessagingService (kept free of WPF types).
namespace DentalConfig.Services.UI;

public enum PromptResult
{
    None,
    Ok,
    Cancel,
    Yes,
    No,
}
