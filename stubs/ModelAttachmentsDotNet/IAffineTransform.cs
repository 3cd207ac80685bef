// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.IAffineTransform.
using DentalBaseDotNet;

namespace ModelAttachmentsDotNet;

public partial interface IAffineTransform
{
    Matrix4 GetMatrix(IParameterProvider param);
}
