// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.IParameterProvider: what an attachment's transforms and meshes read (parameters, control points, placement).
using DentalBaseDotNet;

namespace ModelAttachmentsDotNet;

public partial interface IParameterProvider
{
    bool InitiallyOnUpperJaw { get; }
    double GetParameter(string name);
    IControlPoint GetControlPoint(string name);
    Matrix4 GetPlacementMatrix();
    CPlane GetBottomPlane(bool upperJaw);
}
