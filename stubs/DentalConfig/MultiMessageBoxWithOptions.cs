// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBoxWithOptions: a MultiMessageBox that also lists options;
// the answer is the index of the chosen selection (-1 when closed), or MultiMessageBox.AutomaticAnswer when set.
namespace DentalConfig;

public partial class MultiMessageBoxWithOptions
{
    public static Task<int> Show<T>(string descriptionKey, MultiMessageBoxOptionsSettings<T> settings, List<string> selectionKeys)
    {
        var t = I18nProvider.Current;
        var description = t[descriptionKey];
        var options = settings?.Options ?? new List<T>();
        System.Diagnostics.Trace.WriteLine(description + " [" + string.Join(" | ", options.Select(o => o?.ToString())) + "]", "MultiMessageBoxWithOptions");
        if (MultiMessageBox.AutomaticAnswer.HasValue)
            return Task.FromResult(MultiMessageBox.AutomaticAnswer.Value);
        var choices = (selectionKeys ?? new List<string>()).Select(k => (t[k], (string)null, true)).ToList();
        return Task.FromResult(MultiMessageBox.ShowChoiceForm(settings?.Title, description, choices, options.Cast<object>()));
    }
}
