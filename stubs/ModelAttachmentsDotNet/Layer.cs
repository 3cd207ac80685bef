// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.Layer.
namespace ModelAttachmentsDotNet;

public partial class Layer
{
}
