// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.Layer: the layer an attachment component is forced into (0 = none forced).
namespace ModelAttachmentsDotNet;

public enum Layer
{
    Default = 0,
}
