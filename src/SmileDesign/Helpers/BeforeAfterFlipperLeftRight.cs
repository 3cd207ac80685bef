/*
 * Defines the two flipper labels that sit on either side of the splitter's arrow. They are image
 * markers scaled by BeforeAfterSplitter.GetMarkerTransformation at size 0.61, and they pass
 * mouse-up and hover callbacks to the base. The splitter uses the mouse-up to swap sides and the
 * hover to change opacity.
 */
using DentalBaseDotNet;
using System.Drawing;

namespace EvreNor.SmileDesign.Helpers
{
    public class BeforeAfterFlipperBefore : ImageMarker
    {
        /// <summary>
        /// Smaller than the arrow (2) and the slider (3), so the labels fit beside the arrow.
        /// </summary>
        private double _size = 0.61;

        // The image name is a guess after the splitter's other images; the tree does not name it.
        public BeforeAfterFlipperBefore(Viewer viewer, Vec3 location, Color color, MarkerMoved onMarkerMoved, MarkerMouseUp onMouseUp, MarkerHover onMarkerHover)
            : base(viewer, location, "\\controls\\beforeAfterSplitterFlipperBefore.png", color, onMarkerMoved, null, onMarkerHover, onMouseUp)
        {
        }

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        /// <summary>
        /// Forwards to the base ImageMarker update with no extra work.
        /// </summary>
        public void Update()
        {
            base.Update();
        }
    }

    /// <summary>
    /// Mirror of the before flipper with its own image; the splitter puts it on the side opposite
    /// the before flipper.
    /// </summary>
    public class BeforeAfterFlipperAfter : ImageMarker
    {
        private double _size = 0.61;

        // The image name is a guess, as for the before flipper.
        public BeforeAfterFlipperAfter(Viewer viewer, Vec3 location, Color color, MarkerMoved onMarkerMoved, MarkerMouseUp onMouseUp, MarkerHover onMarkerHover)
            : base(viewer, location, "\\controls\\beforeAfterSplitterFlipperAfter.png", color, onMarkerMoved, null, onMarkerHover, onMouseUp)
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
