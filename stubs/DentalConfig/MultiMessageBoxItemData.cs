// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBoxItemData: one choice of a MultiMessageBox.
using System.Windows.Media;

namespace DentalConfig;

public partial class MultiMessageBoxItemData
{
    public MultiMessageBoxItemData(string title, string description, ImageSource icon, bool isDisabled = false)
    {
        Title = title;
        Description = description;
        Icon = icon;
        IsDisabled = isDisabled;
    }

    public string Title { get; }
    public string Description { get; }
    private ImageSource Icon { get; }
    public bool IsDisabled { get; }

    public override string ToString() => Title;
}
