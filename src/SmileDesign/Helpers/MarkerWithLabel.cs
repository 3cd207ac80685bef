/*
 * Pairs a draggable marker with a text label that sits at a fixed offset from the marker and
 * follows it. Both the marker's moved callback and the Location setter reposition the label. The
 * caller's moved and deleted actions receive this wrapper rather than the inner marker.
 */
using DentalBaseDotNet;
using System;
using System.Drawing;
using EvreNor.SmileDesign;
using DentalConfig;

namespace EvreNor.SmileDesign.Helpers
{
    /// <summary>
    /// Class for a marker which can show some label text.
    /// </summary>
    public class MarkerWithLabel : IDisposable
    {
        /// <summary>
        /// marker
        /// </summary>
        Marker _marker;

        /// <summary>
        /// label
        /// </summary>
        TextObject _label;

        /// <summary>
        /// current position
        /// </summary>
        public Vec3 Location
        {
            set
            {
                // Setting the marker location in code does not raise the freeform-movement event,
                // so the label has to be moved here explicitly.
                _marker.Location = value;
                UpdateLabelPosition();
            }
            get
            {
                return _marker.Location;
            }
        }

        public MarkerWithLabel(Scene scene, Vec3 location, Color color, String text, Action<MarkerWithLabel> moved = null, Action<MarkerWithLabel> deleted = null)
        {
            // When this check succeeds, construction stops with neither marker nor label created,
            // and the null-conditional calls in Dispose cope with that.
            if (location.isNaN_Or_Infinity && location.isZeroVector)
                //Screw it!
                return;

            //Init Marker object
            _marker = new SphereMarker(scene, location, color,
                ((m, movement) => 
                {
                    // The base Marker calls this only when its own object was freeformed. The
                    // label is repositioned before the caller's moved action runs.
                    UpdateLabelPosition();
                    if (moved != null)
                        moved(this);
                }),
                ((m) =>
                {
                    if (deleted != null)
                        deleted(this);
                })
            );

            _marker.MarkerObject.IsMouseCollider = MouseColliderState.Mesh;
            _marker.MarkerObject.MouseColliderDepthOffset = double.MaxValue; //push the click region to infinity during ObjectUnderCursor determination -> translucent line objects will eat up mouse events otherwise

            //Init LabelOject
            _label = new TextObject(scene, text, 1);
            _label.ColorDiffuse = ConfigBase.ColorParams.GetColorDefinition("SmileDesign.Measurement.Label").TypeColor;
            _label.ColorSpecular = ConfigBase.ColorParams.GetColorDefinition("SmileDesign.Measurement.Label").TypeColor;
            _label.IsAddedToViewer = true;
            _label.SerializationDisabled = true;
            _label.CastShadow = true;
            _label.Visible = true;
            _label.DrawInOverlay = true;

            UpdateLabelPosition();
        }

        /// <summary>
        /// updates the label position
        /// </summary>
        void UpdateLabelPosition()
        {
            // The label is scaled by 6.5 and offset by (-1.5, 0, 1) from the marker location,
            // since the two 0.5 Z terms add up to 1.
            _label.MatrixToWorld =
                Matrix4.Scaling(6.5) *
                Matrix4.Translation(Vec3.AxisX * -1.5 +
                Vec3.AxisZ * 0.5 + Vec3.AxisZ * 0.5) * Matrix4.Translation(_marker.Location);
        }

        public void Dispose()
        {
            _marker?.Dispose();
            _marker = null;
            _label?.Dispose();
            _label = null;
        }
    }
}
