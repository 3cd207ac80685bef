// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshFileProvider: a mesh read from a file of the library folder.
using DentalBaseDotNet;

namespace ModelAttachmentsDotNet;

public partial class MeshFileProvider : MeshProvider
{
    public sealed class Selection
    {
        public Selection(IEnumerable<IAffineTransform> transforms, FeatureLabel label, bool invert)
        {
            Transforms = transforms?.ToList() ?? new List<IAffineTransform>();
            Label = label;
            Invert = invert;
        }

        public List<IAffineTransform> Transforms { get; }
        private FeatureLabel Label { get; }
        private bool Invert { get; }
    }

    public MeshFileProvider(IParameterProvider parameters, string directory, string fileName, IEnumerable<IAffineTransform> transforms,
        bool retriangulate, double retriangulateEdgeLength, double retriangulateNormalThreshold, bool retriangulateAssignLabels)
        : base(parameters, transforms)
    {
        Directory = directory;
        FileName = fileName;
        Retriangulate = retriangulate;
        RetriangulateEdgeLength = retriangulateEdgeLength;
        RetriangulateNormalThreshold = retriangulateNormalThreshold;
        RetriangulateAssignLabels = retriangulateAssignLabels;
    }

    private string Directory { get; }
    private string FileName { get; }
    private bool Retriangulate { get; }
    private double RetriangulateEdgeLength { get; }
    private double RetriangulateNormalThreshold { get; }
    private bool RetriangulateAssignLabels { get; }

    public bool ZOriginMaxUpper { get; set; }
    public bool ZOriginCenterUpper { get; set; }
    public bool ZOriginMinUpper { get; set; }
    public bool ZOriginMaxLower { get; set; }
    public bool ZOriginCenterLower { get; set; }
    public bool ZOriginMinLower { get; set; }

    public List<Selection> Selections { get; } = new();

    public void addSelect(IEnumerable<IAffineTransform> transforms, FeatureLabel label, bool invert) => Selections.Add(new Selection(transforms, label, invert));
}
