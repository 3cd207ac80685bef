/*
 * An image marker placed beside the splitter's flippers, whose picture reflects a three-state
 * toggle. null shows the plain AI image, false the toggle-to-AI image and true the toggle-from-AI
 * image. It is scaled and turned toward the camera like the other splitter markers, and it passes
 * mouse-up and hover callbacks to the base.
 */
using DentalBaseDotNet;
using System.Drawing;

namespace EvreNor.SmileDesign.Helpers {
    public class SmileDesignAIMarker : ImageMarker {

        // Not in the tree: guessed as the size of the flipper labels the splitter places beside this marker.
        private const double DefaultMarkerSize = 0.61;
        private double _size = DefaultMarkerSize;

        /// <summary>
        /// Starts with the plain AI image, which matches the initial null toggle state.
        /// </summary>
        public SmileDesignAIMarker(Viewer viewer, Vec3 location, Color color, MarkerMoved onMarkerMoved, MarkerMouseUp onMouseUp, MarkerHover onMarkerHover)
            : base(viewer, location, ImageFileNameAI, color, onMarkerMoved, null, onMarkerHover, onMouseUp)
        {
        }

        private bool? _ToggleToAIState;
        public bool? ToggleToAIState {
            get {
                return _ToggleToAIState;
            }
            set {
                // The image changes only when the value differs, so setting the same state again
                // does nothing.
                if (_ToggleToAIState != value) {
                    _ToggleToAIState = value;
                    UpdateImageBasedOnToggleToAIState();
                }
            }
        }

        public static string ImageFileNameAI => @"\controls\SmileDesignAIWhite.png";
        public static string ImageFileNameToggleToAI => @"\controls\SmileDesignToggleToAI.png";
        public static string ImageFileNameToggleFromAI => @"\controls\SmileDesignToggleFromAI.png";
        
        /// <summary>
        /// Public, so callers can reapply the image for the current state without changing it.
        /// </summary>
        public void UpdateImageBasedOnToggleToAIState() {
            string imageFileName = null;
            if (!_ToggleToAIState.HasValue) {
                imageFileName = ImageFileNameAI;
            }
            else if (!_ToggleToAIState.Value) {
                imageFileName = ImageFileNameToggleToAI;
            }
            else {
                imageFileName = ImageFileNameToggleFromAI;
            }

            // The base marker's ChangeImageFileName swaps the displayed file.
            ChangeImageFileName(imageFileName);
        }

        protected override Matrix4 MarkerTransformation() {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        public void Update() {
            base.Update();
        }

    }
}
