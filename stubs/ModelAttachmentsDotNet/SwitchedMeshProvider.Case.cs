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

        private RelationType Relation { get; }
        private double Value { get; }
        private MeshProvider Mesh { get; }
    }
}
