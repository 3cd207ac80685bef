// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.IUIMessagingService.
namespace DentalConfig.Services.UI;

public partial interface IUIMessagingService
{
    PromptResult ShowMessageBox(string message, string title = null, PromptOption promptOption = PromptOption.Ok, PromptImage promptImage = PromptImage.None);
    int MultiMessageBoxShow(PromptImage promptImage, string title, string message, IList<MultiMessageBoxItemData> items);
    void SolverenNotificationShow(string title, string message, PromptImage promptImage, bool stayOpen = false);
    void TraceAssert(string message);
}
