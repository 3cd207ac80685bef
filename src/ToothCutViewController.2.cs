/*
 * Contract for controlling a tooth cut view. The cut plane can be placed from vectors, from parts
 * or from a picked point, and it can be transformed by a matrix. The contract also fills a
 * rotation context menu for group selection.
 */
using DentalBaseDotNet;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvreNor
{
    public interface ToothCutViewController
    {
        void SetCut(Vec3 center, Vec3 right, Vec3 up);
        void SetCutByParts(List<ToothPart> parts);
        void SetCutByPart(ViewerObject vobj, Vec3 pointInPlane);
        void RequestSetCut(Vec3 position, Vec3 right, Vec3 up);
        void CreateGroupSelectorRotationContextMenu(ToolStripItemCollection toolStripItemCollection, List<ToothPart> parts, List<Tooth> toothRestriction);
        void TransformCut(Matrix4 transform);
    }
}
