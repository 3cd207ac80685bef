// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.IControlPoint.
using DentalBaseDotNet;

namespace ModelAttachmentsDotNet;

public partial interface IControlPoint
{
    Vec3 Location { get; }
    Vec3 Direction { get; }
}
