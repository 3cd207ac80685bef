// Part G. Library file describing a movement register (the device whose coordinate system recorded jaw movements refer to).
using System.Xml.Serialization;
using DentalBaseDotNet;

namespace EvreNor.JawMovementFileFormats;

[Serializable, XmlRoot]
public partial class MovementRegisterInfo
{
    public string Name { get; set; }

    public string CoordinateSystem { get; set; }

    public string MeshFilename { get; set; }

    public Matrix4 RegisterToLibraryMatrix { get; set; } = Matrix4.Identity;

    public List<Vec3> PlanePoints { get; set; } = new List<Vec3>();
}
