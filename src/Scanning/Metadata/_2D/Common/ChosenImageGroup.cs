// The images chosen together for one spot (e.g. the colour and the near-infrared image of one scanner position).
namespace EvreNor.Scanning.Metadata._2D.Common;

public partial class ChosenImageGroup
{
    public ChosenImageGroup(params ChosenImage[] images)
    {
        Images = images ?? Array.Empty<ChosenImage>();
    }

    public IReadOnlyList<ChosenImage> Images { get; }
}
