// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.SwitchedMeshProvider+Case+RelationType.
namespace ModelAttachmentsDotNet;

public partial class SwitchedMeshProvider
{
    public partial class Case
    {
        public enum RelationType
        {
            Greater,
            GreaterOrEqual,
            Less,
            LessOrEqual,
            Equal,
        }
    }
}
