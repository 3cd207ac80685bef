/*
 * Draws the draggable splitter handle as an image marker at size 3; its moved callback makes the
 * splitter reproject the handle onto the tooth part.
 */
using DentalBaseDotNet;
using System.Drawing;

namespace EvreNor.SmileDesign.Helpers
{
    public class BeforeAfterSlider : ImageMarker
    {
        private double _size = 3;

        public BeforeAfterSlider(Viewer viewer, Vec3 location, Color color, MarkerMoved onMarkerMoved)
            : base(viewer, location, "\\controls\\beforeAfterSplitterHandle.png", color, onMarkerMoved)
        {
        }

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        public void Update()
        {
            // BeforeAfterSplitter.Update calls this after it has placed and clamped the slider.
            base.Update();

        }
    }
}
