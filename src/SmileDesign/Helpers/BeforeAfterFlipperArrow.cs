/*
 * Draws the splitter's flipper arrow as an image marker, sized and turned toward the camera by
 * BeforeAfterSplitter.GetMarkerTransformation with size 2.
 */
using DentalBaseDotNet;
using System.Drawing;

namespace EvreNor.SmileDesign.Helpers
{
    public class BeforeAfterFlipperArrow : ImageMarker
    {
        /// <summary>
        /// Multiplier on world units per screen pixel; at DPI factor 1 it gives 2 × 0.96 pixel
        /// units.
        /// </summary>
        private double _size = 2;

        public BeforeAfterFlipperArrow(Viewer viewer, Vec3 location, Color color, MarkerMoved onMarkerMoved)
            : base(viewer, location, "\\controls\\beforeAfterSplitterFlipperArrow.png", color, onMarkerMoved)
        {
        }

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        public void Update()
        {
            base.Update();
        }
    }
}
