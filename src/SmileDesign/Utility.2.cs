/*
 * Helpers for the smile-design view: store and convert an image's rotate/flip setting, and build
 * and compare screen-space 2D bounding boxes of teeth.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Windows;

using DentalBaseDotNet;

using EvreNor.Oral;
using EvreNor.FDMToolkit.FDM;
using System.Windows.Forms;
using static EvreNor.SmileDesign.Helpers.BeforeAfterSplitter;
using DentalBaseDotNet.Template;
using System.Runtime.CompilerServices;

using OralObject = EvreNor.Oral.SegmentObject;

namespace EvreNor.SmileDesign
{
    public static class Utility
    {
        private const string _rotateFlipTypeKey = "TextureMeshRotateFlipType";

        /// <summary>
        /// Reads the enum name from the image's mesh data; an empty or unparseable value gives
        /// RotateNoneFlipNone.
        /// </summary>
        public static System.Drawing.RotateFlipType RotateFlipTypeFromImage(Image2DPart image)
        {
            var typStr = image.GetMeshData_String(_rotateFlipTypeKey);
            if (!string.IsNullOrEmpty(typStr) && Enum.TryParse(typStr, out System.Drawing.RotateFlipType type))
                return type;
            else
                return System.Drawing.RotateFlipType.RotateNoneFlipNone;
        }


        public static void SetRotateFlipTypeOfImage (Image2DPart image, System.Drawing.RotateFlipType type)
        {
            // Stores the enum name, the format RotateFlipTypeFromImage parses back.
            image.SetMeshData_String(_rotateFlipTypeKey, type.ToString());

        }

        /// <summary>
        /// Maps an angle to one of the four rotate-only values: e.g. -90 wraps to 270 and gives
        /// Rotate270FlipNone; 135 truncates to Rotate90FlipNone.
        /// </summary>
        public static System.Drawing.RotateFlipType TypeFromAngle(int angle)
        {
            var numRounds = angle/360;
            angle = angle - numRounds*360;
            if (angle < 0)
                angle = angle + 360;
            return (System.Drawing.RotateFlipType)(angle / 90);
        }

        public static int AngleFromType(System.Drawing.RotateFlipType type)
        {
            // Inverse of TypeFromAngle for the rotate-only values 0 to 3; flip values give 360 or
            // more.
            return ((int)type) * 90;
        }

        public static Tuple<Vec3,Vec3> GetScreenBB(Scene scene, ToothPart toothPart)
        {
            // Get axes from viewer
            var screenMatrix = scene.ScreenMatrix;


            // Get the axes of the tooth
            var toothBB = toothPart.GetBoundingBoxO_XY(scene.ViewAxisZ, scene.ViewAxisRight); // Get the 2D BB of the tooth = return type is OBox3
            // Every corner is projected, and the box keeps their minimum and maximum screen x and
            // y; z is that of the first corner.
            var corners = toothBB.Corners;

            // project all 8 corners:
            var bbPt0 = screenMatrix * corners[0];
            var bbPt1 = bbPt0;

            for (int i=1;i<corners.Count;++i)
            {
                Vec3 bbPt = screenMatrix * corners[i];

                bbPt0.x = Math.Min(bbPt0.x, bbPt.x);
                bbPt0.y = Math.Min(bbPt0.y, bbPt.y);

                bbPt1.x = Math.Max(bbPt1.x, bbPt.x);
                bbPt1.y = Math.Max(bbPt1.y, bbPt.y);
            }

            return new Tuple<Vec3, Vec3>(bbPt0, bbPt1);
        }

        public static bool BBInBB(Tuple<Vec3, Vec3> box0, Tuple<Vec3, Vec3> box1)
        {
            // True when box0 lies inside box1, edges included; both boxes must be sorted, as
            // SortBB does.
            return (box0.Item1.x >= box1.Item1.x) &&
                   (box0.Item1.y >= box1.Item1.y) &&
                   (box0.Item2.x <= box1.Item2.x) &&
                   (box0.Item2.y <= box1.Item2.y) ;
        }

        public static bool BBintersectsBB(Tuple<Vec3, Vec3> box0, Tuple<Vec3, Vec3> box1)
        {
            // Boxes that only touch count as intersecting.
            return !((box0.Item1.x > box1.Item2.x) ||
                     (box0.Item1.y > box1.Item2.y) ||
                     (box0.Item2.x < box1.Item1.x) ||
                     (box0.Item2.y < box1.Item1.y) );
        }

        public static bool PointInBB(Vec3 point, Tuple<Vec3,Vec3> box)
        {
            // Points on the edge count as inside.
            return point.x >= box.Item1.x &&
                   point.y >= box.Item1.y &&
                   point.x <= box.Item2.x &&
                   point.y <= box.Item2.y;

        }

        public static Tuple<Vec3,Vec3> SortBB(Tuple<Vec3,Vec3> box)
        {
            // sorts BBs so that .item1 is always less than .item2 in both x and y.
            // We can do this since BBs are usually defined by two (usually) diagonal points.
            // so (.item1.x > .item2.x) && (.item1.y > .item2.y)  is very possible!

            return new Tuple<Vec3, Vec3>(
                new Vec3(Math.Min(box.Item1.x, box.Item2.x), Math.Min(box.Item1.y, box.Item2.y), 0), 
                new Vec3(Math.Max(box.Item1.x, box.Item2.x), Math.Max(box.Item1.y, box.Item2.y), 0)
            );
        }

    }  // class: Utility

}  // namespace: EvreNor.SmileDesign
