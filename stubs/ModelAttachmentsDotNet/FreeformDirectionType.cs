// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.FreeformDirectionType.
namespace ModelAttachmentsDotNet;

public enum FreeformDirectionType
{
}
