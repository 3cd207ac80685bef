/*
 * Holds the settings for a three-point alignment between a registration object and DICOM volume
 * data: two lists of corresponding points and an iso threshold, all marked serializable.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;

namespace EvreNor
{
    [Serializable]
    public class ThreePointAlignmentRegistration
    {
        private List<Vec3> _pointsOnRegistrationObject;
        private List<Vec3> _pointsOnDicomObject;
        private double _isoThreshold;

        public ThreePointAlignmentRegistration()
        {
        }

        public List<Vec3> PointsOnRegistrationObject
        {
            get
            {
                // Never returns null: a missing list, including one cleared by assigning null, is
                // replaced with a new empty list that is stored and then returned.
                if (_pointsOnRegistrationObject == null)
                {
                    return _pointsOnRegistrationObject = new List<Vec3>();
                }
                return _pointsOnRegistrationObject;
            }
            set { _pointsOnRegistrationObject = value; }
        }

        /// <summary>
        /// the three points on the DICOM volume data, for correspondance on the RegistrationObject.
        /// Patient coordinates in terms of mm.
        /// </summary>
        public List<Vec3> PointsOnDicomObject
        {
            get
            {
                // Same lazy creation as the other list; nothing in this class limits either list
                // to three points or keeps the two counts equal.
                if (_pointsOnDicomObject == null)
                {
                    return _pointsOnDicomObject = new List<Vec3>();
                }
                return _pointsOnDicomObject;
            }
            set { _pointsOnDicomObject = value; }
        }

        public double IsoThreshold
        {
            // No range check is made, and an unset threshold reads as 0.
            get { return _isoThreshold; }
            set { _isoThreshold = value; }
        }
    }
}
