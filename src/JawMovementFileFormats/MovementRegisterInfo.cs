// Part G. Missing class of this assembly.
namespace EvreNor.JawMovementFileFormats;

public partial class MovementRegisterInfo
{
}
