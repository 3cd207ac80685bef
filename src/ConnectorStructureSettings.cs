/*
 * Holds the settings for a connector structure: up to two sleeve-mount tooth parts, their center
 * points, a long-distance flag and an adjustable upper limit for thickness and contact size. Clone
 * copies these together with the inherited structure fields into a new instance. The select and
 * deselect methods set the selection flag on whichever mounts are assigned.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor
{
    [Serializable]
    public class ConnectorStructureSettings : StructureSettings
    {
        #region Public Structs and Enums

        #region Default values

        public const double ConnectorMinimumThicknessDefault = 1.5;
        public const double ConnectorContactSizeDefault = 10.0;
        public const double ConnectorThicknessAndContactSizeMinDefault = 0.5;
        public const double ConnectorThicknessAndContactSizeMaxDefault = 100.0;

        #endregion

        #region Prop values

        /// <summary>
        /// Starts at the 100.0 default, and Clone copies the current value, so a clone keeps any
        /// changed limit.
        /// </summary>
        public double ConnectorThicknessAndContactSizeMax = ConnectorThicknessAndContactSizeMaxDefault;

        #endregion

        #endregion

        #region Fields

        // Connector parameters.
        public bool IsLongDistanceConnector = false; // on/off

        // Sleeve mounts.
        public ToothPart SleeveMount01; // One
        public ToothPart SleeveMount02; // Two

        // Center of corresponding sleeve mount.
        public Vec3 CenterSleeveMount01;
        public Vec3 CenterSleeveMount02;

        #endregion

        #region Public Methods

        /// <summary>
        /// The two ToothPart fields are copied as references, so the clone and the original point
        /// at the same mount objects, and selecting through one changes what the other sees.
        /// </summary>
        public override StructureSettings Clone()
        {
            var clone = new ConnectorStructureSettings
            {
                StructureObjectType = StructureObjectType,
                StructureCompoundType = StructureCompoundType,
                Length = Length,
                Thickness = Thickness,
                StructureID = StructureID,
                ErrorState = ErrorState,
                SleeveMount01 = SleeveMount01,
                SleeveMount02 = SleeveMount02,
                CenterSleeveMount01 = CenterSleeveMount01,
                CenterSleeveMount02 = CenterSleeveMount02,
                IsLongDistanceConnector = IsLongDistanceConnector,
                ConnectorThicknessAndContactSizeMax = ConnectorThicknessAndContactSizeMax
            };

            return clone;
        }

        // Deselect the sleeve mounts.
        public void DeselectConnectedSleeveMounts()
        {
            // Either mount may be unassigned, so each is checked separately and only the assigned
            // mounts are changed.
            if (SleeveMount01 != null)
                SleeveMount01.IsSelected = false;

            if (SleeveMount02 != null)
                SleeveMount02.IsSelected = false;
        }

        // Select the sleeve mounts.
        public void SelectConnectedSleeveMounts()
        {
            if (SleeveMount01 != null)
                SleeveMount01.IsSelected = true;

            if (SleeveMount02 != null)
                SleeveMount02.IsSelected = true;
        }

        #endregion
    }
}
