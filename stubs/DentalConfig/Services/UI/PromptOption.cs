// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.PromptOption: the buttons a message box offers.
namespace DentalConfig.Services.UI;

public enum PromptOption
{
    Ok,
    OkCancel,
    YesNo,
    YesNoCancel,
}
