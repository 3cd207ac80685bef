/*
 * Contract for a tooth cut view. It sets the cut plane from a center with right and up vectors,
 * from parts, or from a viewer object through a point. It also requests a cut, transforms it by a
 * matrix, and fills a rotation context menu.
 */
using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor
{
    public interface ToothCutViewController
    {
        void SetCut(Vec3 center, Vec3 right, Vec3 up);
        void SetCutByParts(List<ToothPart> parts);
        void SetCutByPart(ViewerObject vobj, Vec3 pointInPlane);
        void RequestSetCut(Vec3 position, Vec3 right, Vec3 up);
        void CreateGroupSelectorRotationContextMenu(System.Windows.Forms.ToolStripItemCollection toolStripItemCollection, List<ToothPart> parts, List<Tooth> toothRestriction);
        void TransformCut(Matrix4 transform);
    }
}
