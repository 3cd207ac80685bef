// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.SwitchedMeshProvider+Case.
namespace ModelAttachmentsDotNet;

public partial class SwitchedMeshProvider
{
    public partial class Case
    {
        public Case(RelationType relation, double value, MeshProvider mesh)
        {
            Relation = relation;
            Value = value;
            Mesh = mesh;
        }

        public RelationType Relation { get; }
        public double Value { get; }
        public MeshProvider Mesh { get; }
    }
}
