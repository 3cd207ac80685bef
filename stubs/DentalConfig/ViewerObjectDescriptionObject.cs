// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ViewerObjectDescriptionObject: a text label describing another object, placed at its centre.
using DentalBaseDotNet;

namespace DentalConfig;

[Serializable]
public partial class ViewerObjectDescriptionObject : TextObject
{
    public ViewerObjectDescriptionObject(Viewer viewer, ViewerObject describedObject, string title, string description) : base(viewer, title, 2)
    {
        DescribedObject = describedObject; Title = title; Description = description;
        if (describedObject != null) Location = describedObject.GetCenter();
    }
    private ViewerObject DescribedObject { get; }
    private string Title { get; }
    private string Description { get; }
}
