// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.PromptImage: the image a prompt or notification shows.
namespace DentalConfig.Services.UI;

public enum PromptImage
{
    None,
    InfoIcon,
    Warning,
    WarningIcon,
    Error,
}
