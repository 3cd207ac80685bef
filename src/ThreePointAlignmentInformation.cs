/*
 * Serializable record of a three-point alignment: marker points picked on a registration object
 * and on the DICOM data, each keyed by int, plus an iso threshold that stays NaN until it is set.
 */
using System;
using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor
{
    [Serializable]
    public class ThreePointAlignmentInformation
    {
        #region public members

        public ThreePointAlignmentInformation()
        {
        }

        private Dictionary<int, Vec3> _pointsOnRegistrationObject; //key int is necessary instead of enum since it needs to be serialized
        public Dictionary<int, Vec3> PointsOnRegistrationObject
        {
            get
            {
                // The dictionary is created on first read, so the getter never returns null, even
                // after the setter was given null.
                if ( _pointsOnRegistrationObject == null )
                {
                    _pointsOnRegistrationObject = new Dictionary<int, Vec3>();
                }
                return _pointsOnRegistrationObject;
            }
            set { _pointsOnRegistrationObject = value; }
        }

        private Dictionary<int, Vec3> _pointsOnDicomObject; //key int is necessary instead of enum since it needs to be serialized
        public Dictionary<int, Vec3> PointsOnDicomObject
        {
            get
            {
                if ( _pointsOnDicomObject == null )
                {
                    _pointsOnDicomObject = new Dictionary<int, Vec3>();
                }
                return _pointsOnDicomObject;
            }
            set { _pointsOnDicomObject = value; }
        }

        /// <summary>
        /// NaN marks a threshold that has not been assigned; test for it with double.IsNaN, because
        /// NaN equals nothing, not even itself.
        /// </summary>
        private double _isoThreshold = double.NaN;
        public double IsoThreshold
        {
            get { return _isoThreshold; }
            set { _isoThreshold = value; }
        }

        #region helper methods

        /// <summary>
        /// The getters never return null, so this comes down to both dictionaries holding exactly
        /// three entries; two or four points on either side give false.
        /// </summary>
        public bool AllMarkersDefined { get { return PointsOnDicomObject != null && PointsOnDicomObject.Count == 3 && PointsOnRegistrationObject != null && PointsOnRegistrationObject.Count == 3; } }

        public void ClearMarkerPoints()
        {
            // Clearing goes through the fields rather than the properties, so it never allocates a
            // dictionary that did not exist.
            _pointsOnRegistrationObject?.Clear();
            _pointsOnDicomObject?.Clear();
        }

        #endregion helper methods

        #endregion public members
    }
}
