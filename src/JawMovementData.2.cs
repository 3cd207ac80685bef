using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalBaseDotNet.IO;
using EvreNor.JawMovementFileFormats.AD;
using EvreNor.JawMovementFileFormats.DentalMeasurement;
using EvreNor.JawMovementFileFormats.Planmeca;
using Newtonsoft.Json;

namespace EvreNor
{
    /// <summary>
    /// We save the matrix upper and matrix lower for each time step here
    /// </summary>
    [Serializable]
    public class JawMovementStep
    {
        /// <summary>
        /// Transform matrix for upper jaw representation (movement sequence)
        /// </summary>
        public Matrix4 MatrixUpper = Matrix4.Identity;

        /// <summary>
        /// Transform matrix for lower jaw representation (movement sequence)
        /// </summary>
        public Matrix4 MatrixLower = Matrix4.Identity;

        /// <summary>
        /// Time for the recorded data set.
        /// </summary>
        public double time = double.NaN;
    }

    /// <summary>
    /// JawMovementPathDataSource configuration. Do not serialize this to Jaw Movement Data, since it only configures the JawMovementPathDataSource
    /// </summary>
    [Serializable]
    public class JawMovementPathDataSourceConfiguration
    {
        
    }

    /// <summary>
    /// Base class for jaw movement data source (e.g ms6xyz and planmeca maf data)
    /// </summary>
    [Serializable]
    public class JawMovementPathDataSource
    {
        /// <summary>
        /// Translates a track point name for display in the viewer (unchanged per default)
        /// </summary>
        public virtual string TranslateTrackPointNameForViewer(string str)
        {
            // Default keeps the name unchanged; derived data sources override this to give a
            // viewer-friendly name.
            return str;
        }
    }

    /// <summary>
    /// Base class for jaw movement data classes
    /// </summary>
    [Serializable]
    public class JawMovementData
    {
        /// <summary>
        /// Matrix for transformation from movement data to camera coordinate system
        /// </summary>
        public Matrix4 RegistrationToScanMatrix = Matrix4.Identity;

        /// <summary>
        /// Registration plane points
        /// </summary>
        public List<Vec3> PlanePoints = new List<Vec3>();

        /// <summary>
        /// true, if movement data contains data
        /// </summary>
        public virtual bool HasData => false;

        /// <summary>
        /// Coordinate system for registration plane (which must be transformed by calculated registration before use)
        /// </summary>
        public string MovementRegisterLibraryCoordinateSystem = "";

        /// <summary>
        /// true, if registration is required (true per default, not used JawMovementData sub classes must overwrite this).
        /// </summary>
        public virtual bool RequiresRegistration => true;

        /// <summary>
        /// Dental coordinate system of movement data (e.g. RHS for MS6 .msXYZ data and LHS for MS5).
        /// </summary>
        public virtual string DataCoordinateSystem => null;

        /// <summary>
        /// Must return all JawMovementPathes of this JawMovementData. This is a task for derived classes.
        /// </summary>
        /// <returns></returns>
        public virtual List<JawMovementPath> CalculatePathes()
        {
            // The base class holds no recorded steps, so it returns an empty list rather than
            // null; callers can iterate without a null check.
            return new List<JawMovementPath>();
        }        
    }

    /// <summary>
    /// Static entry points for reading tracking-device files; each one hands the file name straight
    /// to the matching format parser and returns that parser's model unchanged.
    /// </summary>
    public class JawMovementDataProvider
    {        
        /// <summary>
        /// Returns the AD model as built by ADFileParser; no conversion to JawMovementData happens
        /// here.
        /// </summary>
        public static ADFile LoadADFile(string fileName)
        {
            return ADFileParser.CreateADFile(fileName);
        }

        /// <summary>
        /// Load a "projection.dent" file of a mirrada study.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static dental_measurement LoadDentalMeasurementFile(string fileName)
        { 
            // The result is the raw dental_measurement model, not a JawMovementData; callers must
            // convert it themselves.
            return dental_measurementFileParser.CreateDentalMeasurementFile(fileName);
        }

        /// <summary>
        /// Planmeca recordings are read through the model's own factory rather than through a
        /// separate parser class.
        /// </summary>
        public static PlanmecaJawTrackingModel LoadPlanmecaFile(string fileName)
        {
            return PlanmecaJawTrackingModel.FromFile(fileName);
        }
    }
}
