// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.FreeformDirectionType: how a freeform move may be directed.
namespace ModelAttachmentsDotNet;

public enum FreeformDirectionType
{
    Free,
    Global,
    Perpendicular,
}
