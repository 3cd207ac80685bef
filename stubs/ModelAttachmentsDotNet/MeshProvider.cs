// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshProvider: describes one mesh of an attachment for the native mesh builder (a stand-in; the meshes are not built here):
// the parameters it reads and the transforms applied to it, in order.
namespace ModelAttachmentsDotNet;

public abstract partial class MeshProvider
{
    protected MeshProvider(IParameterProvider parameters, IEnumerable<IAffineTransform> transforms)
    {
        Parameters = parameters;
        Transforms = transforms?.Where(t => t != null).ToList() ?? new List<IAffineTransform>();
    }

    private IParameterProvider Parameters { get; }
    public List<IAffineTransform> Transforms { get; }
}
