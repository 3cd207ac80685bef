// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.SwitchedMeshProvider: picks one of several meshes by comparing a parameter with each case's value.
namespace ModelAttachmentsDotNet;

public partial class SwitchedMeshProvider : MeshProvider
{
    public SwitchedMeshProvider(IParameterProvider parameters, IEnumerable<IAffineTransform> transforms, string parameterName, Case[] cases) : base(parameters, transforms)
    {
        ParameterName = parameterName;
        Cases = cases ?? new Case[0];
    }

    private string ParameterName { get; }
    private Case[] Cases { get; }
}
