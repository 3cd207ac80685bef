// Base of the matchers that find the scanner images belonging to a jaw and to points on it.
using DentalBaseDotNet;

namespace EvreNor.Scanning.Metadata._2D.Common;

public abstract partial class ImageMatcher : IDisposable
{
    public abstract IList<ImageTag> GetAvailableImageTags();

    public abstract IList<ScannerCameraImageType> GetAvailableImageTypes();

    // The best images showing the given point of the jaw, or null.
    public abstract ChosenImageGroup GetBestImage(IScene scene, Vec3 jawIntersectPosition, ViewerObject jawIntersectObject);

    public abstract ChosenImageGroup GetBestImage(IScene scene, Vec3 jawIntersectPosition, ViewerObject jawIntersectObject, IEnumerable<ImageTag> tagsToInclude);

    public abstract IReadOnlySet<ImageInfo> GetImagesForTag(ImageTag tag, ScannerCameraImageType type);

    public abstract IReadOnlySet<ImageInfo> GetImagesAtSamePosition(ImageInfo img);

    public abstract string GetTagDescription();

    public virtual string GetImageFriendlyName(ImageInfo image) => image?.Path;

    public virtual double GetImagePositionWeight(ImageInfo image) => 1.0;

    public virtual void Dispose() { }
}
