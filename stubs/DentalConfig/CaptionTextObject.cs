// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CaptionTextObject: a text label captioning another viewer
// object (nothing is drawn).
using DentalBaseDotNet;

namespace DentalConfig;

public partial class CaptionTextObject : TextObject
{
    public CaptionTextObject(Viewer viewer, ViewerObject captionObject, string text, double fontSize) : base(viewer, text, fontSize)
    {
        CaptionObject = captionObject;
    }

    // The object this text captions.
    private ViewerObject CaptionObject { get; }
}
