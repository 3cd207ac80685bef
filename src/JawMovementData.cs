using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using System.Xaml;

namespace EvreNor
{
    [Serializable]
    public class JawMovementStep
    {
        public Matrix4 MatrixUpper = Matrix4.Identity;
        public Matrix4 MatrixLower = Matrix4.Identity;
        /// <summary>
        /// NaN marks a step with no time set. NaN never equals any value, itself included, so test
        /// it with double.IsNaN.
        /// </summary>
        public double time = Double.NaN;
    }


    [Serializable]
    public class JawMovementPathDataSourceConfiguration
    {
    }

    [Serializable]
    public class JawMovementPathDataSource
    {

        public virtual string TranslateTrackPointNameForViewer(string str)
        {
            return str;
        }
    }



    [Serializable]
    public class JawMovementData
    {
        /// <summary>
        /// By default there is no data and CalculatePathes yields nothing; subtypes override these.
        /// </summary>
        public virtual bool HasData { get { return false; } }

        public virtual bool RequiresRegistration { get { return true; } }

        /// <summary>specifies the coordinate system in which the original data has been available. 
        /// <list types="bullet">
        /// <item>file name - means the data samples where given in respect to the registration scan(s)
        /// <item>file name/right - means the data samples where given in respect to the right registration scan
        /// <item>file name/left - means the data samples where given in respect to the left registration scan
        /// <item>file name/ScanDatasetRegistrationMatrix - means the data samples have been give in respect to the "combined" sources registration scan. This is a special case used by kine.
        /// </list>
        /// </summary>
        public virtual string DataCoordinateSystem { get { return null; } }

        /// <summary>
        /// Identity leaves samples in their own coordinates until a registration assigns this.
        /// </summary>
        public Matrix4 RegistrationToScanMatrix = Matrix4.Identity;

        public List<Vec3> PlanePoints = new List<Vec3>();

        public string MovementRegisterLibraryCoordinateSystem = "";

        public virtual List<JawMovementPath> CalculatePathes()
        {
            // Returns a fresh empty list on each call, never null.
            return new List<JawMovementPath>();
        }
    }


    public class JawMovementDataProvider
    {
        public static JawMovementFileFormats.DentalMeasurement.dental_measurement LoadDentalMeasurementFile(string fileName)
        {
            return JawMovementFileFormats.DentalMeasurement.dental_measurementFileParser.CreateDentalMeasurementFile(fileName);
        }


    }

}
