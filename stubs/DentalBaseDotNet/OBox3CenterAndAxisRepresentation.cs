// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OBox3CenterAndAxisRepresentation: an OBox3 as plain
// serialisable fields (centre and the three half-axis vectors).
namespace DentalBaseDotNet;

[Serializable]
public partial struct OBox3CenterAndAxisRepresentation
{
    public Vec3 Center;
    public Vec3 Axis0;
    public Vec3 Axis1;
    public Vec3 Axis2;

    public OBox3CenterAndAxisRepresentation(OBox3 box)
    {
        Center = box.IsEmpty ? Vec3.NaN : box.Center; Axis0 = box.Axis0; Axis1 = box.Axis1; Axis2 = box.Axis2;
    }
    private OBox3 ToOBox3() => Center.isNaN_Or_Infinity ? OBox3.EmptyBox : new OBox3(Center, Axis0, Axis1, Axis2);
    public static implicit operator OBox3(OBox3CenterAndAxisRepresentation r) => r.ToOBox3();
}
