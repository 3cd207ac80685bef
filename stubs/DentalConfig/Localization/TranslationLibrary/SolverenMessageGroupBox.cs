// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Localization.TranslationLibrary.SolverenMessageGroupBox: a message with a group heading,
// shown through SolverenMessageBox (and its preset answer when no one is there).
using System.Windows;
using DentalConfig.Services.UI;

namespace DentalConfig.Localization.TranslationLibrary;

public partial class SolverenMessageGroupBox
{
    public static MessageBoxResult Show(string title, string groupHeader, PromptImage? image, string message)
    {
        var text = string.IsNullOrEmpty(groupHeader) ? message : groupHeader + Environment.NewLine + Environment.NewLine + message;
        return SolverenMessageBox.Show(text, title, MessageBoxButton.OK, UIWindowsMessagingService.ToMessageBoxImage(image ?? PromptImage.None));
    }
}
