// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ArrowTextObject: a text label placed at the tip of an arrow
// marker (nothing is drawn).
using DentalBaseDotNet;

namespace DentalConfig;

public partial class ArrowTextObject : TextObject
{
    public ArrowTextObject(Viewer viewer, ArrowObject arrow, string text, double fontSize) : base(viewer, text, fontSize)
    {
        Arrow = arrow;
        if (arrow != null)
            Location = arrow.End;
    }

    private ArrowObject Arrow { get; }
}
