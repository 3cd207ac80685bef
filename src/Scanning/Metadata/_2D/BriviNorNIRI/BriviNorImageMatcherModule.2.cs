/*
 * Wraps a single BriviNor2dImageMatcher, built from freshly loaded scan data in the constructor,
 * and exposes that same object through three interfaces. No constant transform is offered, and
 * disposing the module disposes the matcher.
 */
using EvreNor.Scanning.Metadata._2D.Common;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

public class BriviNorImageMatcherModule : IImageMatcherModule
{
    private BriviNor2dImageMatcher _brivinorImageMatcher;

    public ImageMatcher ImageMatcher => _brivinorImageMatcher;
    public IImageJawMatcher ImageJawMatcher => _brivinorImageMatcher;
    public ICanProjectFromPreviewTo3D Projector => _brivinorImageMatcher;
    public IHasConstantTransformFor3DImages ConstantTransform => null;

    public BriviNorImageMatcherModule(IJaw jaw, ScanDataLoader scanDataLoader)
    {
        _brivinorImageMatcher = new BriviNor2dImageMatcher(jaw, scanDataLoader.LoadData());
    }

    public void Dispose()
    {
        _brivinorImageMatcher?.Dispose();
    }
}
