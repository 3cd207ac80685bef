using System.Xml.Serialization;

namespace EvreNor.JawMovementFileFormats;

/// <summary>
/// Library file describing a movement register. src only names the type (the library tester's known XML roots), so its
/// contents are not modelled here.
/// </summary>
[Serializable, XmlRoot]
public partial class MovementRegisterInfo
{
}
