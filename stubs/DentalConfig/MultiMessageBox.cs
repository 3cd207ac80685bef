// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBox: a WinForms dialog with one button per choice, returning the chosen index (-1 when closed);
// a caller or test sets AutomaticAnswer when no one is there to answer. Keys are translated through I18nProvider.Current.
using System.Windows.Forms;
using DentalConfig.Services.UI;

namespace DentalConfig;

public partial class MultiMessageBox
{
    public static int? AutomaticAnswer { get; set; }

    public static int Show(string questionKey, params string[] optionKeys) => Show(questionKey, (IEnumerable<string>)optionKeys);

    public static int Show(string questionKey, IEnumerable<string> optionKeys)
    {
        var t = I18nProvider.Current;
        return ShowChoices(string.Empty, t[questionKey], (optionKeys ?? Enumerable.Empty<string>()).Select(k => (t[k], (string)null, true)).ToList());
    }

    public static int Show(string title, string message, PromptImage? image, string[] buttonKeys)
    {
        var t = I18nProvider.Current;
        return ShowChoices(title, message, (buttonKeys ?? new string[0]).Select(k => (t[k], (string)null, true)).ToList());
    }

    public static int Show(string title, string message, PromptImage? image, IList<MultiMessageBoxItemData> items)
        => ShowChoices(title, message, (items ?? new List<MultiMessageBoxItemData>()).Select(i => (i.Title, i.Description, !i.IsDisabled)).ToList());

    // Works on plain strings, so hosts without WPF (e.g. Mono) can use the string overloads.
    private static int ShowChoices(string title, string message, IList<(string Title, string Description, bool Enabled)> choices)
    {
        System.Diagnostics.Trace.WriteLine((title ?? "") + ": " + message + " [" + string.Join(" | ", choices.Select(i => i.Title)) + "]", "MultiMessageBox");
        if (AutomaticAnswer.HasValue)
            return AutomaticAnswer.Value;
        return ShowChoiceForm(title, message, choices, null);
    }

    // Builds and shows the dialog: message on top, an optional read-only list, one button per choice.
    internal static int ShowChoiceForm(string title, string message, IList<(string Title, string Description, bool Enabled)> choices, IEnumerable<object> listItems)
    {
        int chosen = -1;
        using var form = new Form
        {
            Text = title ?? string.Empty,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterScreen,
            MinimizeBox = false,
            MaximizeBox = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
        };
        var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12), WrapContents = false };
        panel.Controls.Add(new Label { Text = message ?? string.Empty, AutoSize = true, MaximumSize = new System.Drawing.Size(600, 0) });
        if (listItems != null)
        {
            var list = new ListBox { Width = 560, Height = 160, SelectionMode = SelectionMode.None };
            foreach (var item in listItems)
                list.Items.Add(item?.ToString() ?? string.Empty);
            panel.Controls.Add(list);
        }
        for (int i = 0; i < choices.Count; i++)
        {
            int index = i;
            var text = choices[i].Title + (string.IsNullOrEmpty(choices[i].Description) ? "" : Environment.NewLine + choices[i].Description);
            var button = new Button { Text = text, AutoSize = true, MinimumSize = new System.Drawing.Size(300, 0), Enabled = choices[i].Enabled, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            button.Click += (_, _) => { chosen = index; form.Close(); };
            panel.Controls.Add(button);
        }
        form.Controls.Add(panel);
        form.ShowDialog();
        return chosen;
    }
}
