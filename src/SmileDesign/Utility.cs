/*
 * Gathers small helpers for the smile design view: storing a photo's rotation and flip as a mesh
 * data string, converting between angles and rotate-flip values, building and testing 2D screen
 * boxes for tooth parts, and deciding from per-tooth construction parameters whether
 * smile-design-only mode is requested. Boxes are tuples of a min and a max point, and only x and y
 * are compared.
 */
using System;

namespace EvreNor.SmileDesign
{
    public static class Utility
    {
        const string _rotateFlipTypeKey = "TextureMeshRotateFlipType";

        /// <summary>
        /// Falls back to no rotation and no flip when the key is missing, empty or holds text that
        /// does not parse as a RotateFlipType.
        /// </summary>
        public static System.Drawing.RotateFlipType RotateFlipTypeFromImage(Image2DPart image)
        {
            var typeStr = image.GetMeshData_String(_rotateFlipTypeKey);

            if (!string.IsNullOrEmpty(typeStr))
            {
                if (Enum.TryParse(typeStr, out System.Drawing.RotateFlipType type))
                {
                    return type;
                }
            }
            
            return System.Drawing.RotateFlipType.RotateNoneFlipNone;
        }

        public static void SetRotateFlipTypeOfImage(Image2DPart image, System.Drawing.RotateFlipType type)
        {
            image.SetMeshData_String(_rotateFlipTypeKey, type.ToString());
        }

        /// <summary>
        /// Brings the angle into 0 to 359, then divides by 90, so only the four non-flip values
        /// come out and angles in between round down: 450 gives 90 and Rotate90FlipNone, -90 gives
        /// 270 and Rotate270FlipNone, 100 gives Rotate90FlipNone.
        /// </summary>
        public static System.Drawing.RotateFlipType TypeFromAngle(int angle)
        {
            var angleOffset = (angle / 360);
            angle -= angleOffset * 360;
            if(angle < 0)
                angle += 360;

            return (System.Drawing.RotateFlipType)(angle / 90);
        }

        /// <summary>
        /// Inverse of TypeFromAngle for the four non-flip values, giving 0, 90, 180 or 270.
        /// </summary>
        public static int AngleFromType(System.Drawing.RotateFlipType type)
        {
            return ((int)type) * 90;
        }

        /// <summary>
        /// Transforms every corner of the tooth part's box, oriented to the view axes, by the
        /// screen matrix and keeps the smallest and largest x and y; the box needs at least one
        /// corner.
        /// </summary>
        public static Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> GetScreenBB(Scene scene, ToothPart toothPart)
        {
            // transform obb arcords into screen space
            var M = scene.ScreenMatrix;
            var obb = toothPart.GetBoundingBoxO_XY(scene.ViewAxisZ, scene.ViewAxisRight);
            var BBMin = M* obb.Corners[0];
            var BBMax = BBMin;
            for (var j = 1; j < obb.Corners.Count; j++)
            {
                var P = M* obb.Corners[j];
                BBMin.x = Math.Min(BBMin.x, P.x);
                BBMin.y = Math.Min(BBMin.y, P.y);
                BBMax.x = Math.Max(BBMax.x, P.x);
                BBMax.y = Math.Max(BBMax.y, P.y);
            }

            return Tuple.Create(BBMin, BBMax);
        }

        public static bool BBInBB(Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> box0, Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> box1)
        {
            return box0.Item1.x >= box1.Item1.x && box0.Item1.y >= box1.Item1.y && box0.Item2.x <= box1.Item2.x && box0.Item2.y <= box1.Item2.y;
        }

        public static bool BBintersectsBB(Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> box0, Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> box1)
        {
            // Boxes overlap unless one lies wholly to one side of the other; boxes that only touch
            // at an edge count as overlapping.
            return !(box0.Item1.x > box1.Item2.x || box0.Item1.y > box1.Item2.y || box0.Item2.x < box1.Item1.x || box0.Item2.y < box1.Item1.y);
        }

        public static bool PointInBB(DentalBaseDotNet.Vec3 point, Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> box)
        {
            return point.x >= box.Item1.x && point.y >= box.Item1.y && point.x <= box.Item2.x && point.y <= box.Item2.y;
        }

        /// <summary>
        /// Reorders two opposite corners into min and max and sets z to 0, so (5, 1) and (2, 4)
        /// become (2, 1) and (5, 4).
        /// </summary>
        public static Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> SortBB(Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3> box)
        {
            return new Tuple<DentalBaseDotNet.Vec3, DentalBaseDotNet.Vec3>(
                new DentalBaseDotNet.Vec3(Math.Min(box.Item1.x, box.Item2.x), Math.Min(box.Item1.y, box.Item2.y), 0.0),
                new DentalBaseDotNet.Vec3(Math.Max(box.Item1.x, box.Item2.x), Math.Max(box.Item1.y, box.Item2.y), 0.0));
        }

        /// <summary>
        /// An unset parameter counts as Default. Among reconstructed teeth any request returns
        /// true, in whatever order it appears; only when none of them requests does a
        /// DisableMethod-or-lower setting on one of them end the method with false, skipping the
        /// second loop.
        /// </summary>
        public static bool CalculateSmileDesignOnlyModeRequestedFromTeethConstructionParams(Jaw jaw) {
            bool anyToothSettingPreventsMethod = false;
            foreach (var tooth in jaw.TeethWithReconstructions)
            {
                var mode = (tooth.PeekConstructionParamAsEnumWithoutRecordingAccess<EvreNor.SmileDesignOnlyMode>(EvreNor.ConstructionParam.SmileDesignOnlyMode)) ?? EvreNor.SmileDesignOnlyMode.Default;
                if (mode == SmileDesignOnlyMode.Default && tooth.ReconstructionType == ReconstructionType.SmilePlanningTooth) {
                    return true;
                }

                if ((int)mode >= (int)SmileDesignOnlyMode.Inform) {
                    return true;
                }

                if ((int)(mode) <= (int)(SmileDesignOnlyMode.DisableMethod)) {
                    anyToothSettingPreventsMethod = true;
                } 
            }
            if (anyToothSettingPreventsMethod) {
                return false;
            }

            // In this loop only a mode at or above Inform changes the result; otherwise the method
            // ends with false.
            foreach (var tooth in jaw.TeethMissingOrWithoutReconstruction) {
                var mode = (tooth.PeekConstructionParamAsEnumWithoutRecordingAccess<EvreNor.SmileDesignOnlyMode>(EvreNor.ConstructionParam.SmileDesignOnlyMode)) ?? EvreNor.SmileDesignOnlyMode.Default;
                if ((int)mode >= (int)SmileDesignOnlyMode.Inform) {
                    return true;
                }

                if ((int)(mode) <= (int)(SmileDesignOnlyMode.DisableMethod)) {
                    anyToothSettingPreventsMethod = true;
                } 
            }
            return false;
        }
    }
}
