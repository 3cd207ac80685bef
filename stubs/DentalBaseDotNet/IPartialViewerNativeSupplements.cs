// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IPartialViewerNativeSupplements: the viewer's members that take native kernel pointers.
using DentalConfig.Config.Sydavia.XmlSetting;

namespace DentalBaseDotNet;

public unsafe partial interface IPartialViewerNativeSupplements
{
    ViewerObject GetViewerObject(DentalBase.Object3D* pObj);
    ViewerObject GetViewerObject(DentalBase.Object3D* pObj, bool allowViewerObjectByAnyOtherViewer);
    int GetViewerObjectID(DentalBase.Object3D* pObj);
    void setViewerNative(DentalBase.Viewer* pViewer, bool deleteOldViewer);
    void SetObject3DRef(ViewerObject vobj, Object3DRef objRef);
}
