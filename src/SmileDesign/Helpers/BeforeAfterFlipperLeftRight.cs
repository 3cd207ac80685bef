using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
    /// <summary>
    /// Both flipper labels use size 0.61; the splitter places this one on the before side.
    /// </summary>
    public class BeforeAfterFlipperBefore : ImageMarker
    {
        private double _size = 0.61;

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        public void Update()
        {
            base.Update();
        }
    }

    /// <summary>
    /// Placed on the side opposite the before flipper.
    /// </summary>
    public class BeforeAfterFlipperAfter : ImageMarker
    {
        private double _size = 0.61;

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
