// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.IControlPoint.
namespace ModelAttachmentsDotNet;

public partial interface IControlPoint
{
}
