// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBoxOptionsSettings`1: the options a MultiMessageBoxWithOptions lists.
using System.Windows;

namespace DentalConfig;

public partial class MultiMessageBoxOptionsSettings<T>
{
    public MultiMessageBoxOptionsSettings(string title, DataTemplate itemTemplate, List<T> options, List<int> selectedIndices, T defaultOption)
    {
        Title = title;
        ItemTemplate = itemTemplate;
        Options = options ?? new List<T>();
        SelectedIndices = selectedIndices ?? new List<int>();
        DefaultOption = defaultOption;
    }

    public string Title { get; }
    private DataTemplate ItemTemplate { get; }
    public List<T> Options { get; }
    public List<int> SelectedIndices { get; }
    private T DefaultOption { get; }
    public bool PresentationOnly { get; set; }
    public Style ItemContainerStyle { get; set; }
}
