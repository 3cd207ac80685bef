using DentalBaseDotNet;

namespace EvreNor;

public partial class ToothPart : ViewerObject
{
}
