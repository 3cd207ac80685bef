// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.IAffineTransform.
namespace ModelAttachmentsDotNet;

public partial interface IAffineTransform
{
}
