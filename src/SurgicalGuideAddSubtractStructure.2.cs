/*
 * Builds and maintains a structure object that copies its mesh from an existing viewer object and
 * carries a StructureSettings instance describing it. The constructor sets a default frame
 * (occlusal along Z, mesial along X), writes that frame and an identity matrix into the mesh data,
 * and chooses a settings subclass that matches the object type. The occlusal and mesial axes drive
 * the other methods: DirectionalScalingByFactor scales in that frame and then calls
 * UpdateMovingPoints, which moves the two handle points by casting rays along the occlusal axis.
 * UpdateAxes reloads the axes from the stored mesh data after the transformation changes.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor
{
    /// <summary>
    /// Structures are parametric objects which are used for creating cutout windows in the surgical guide.
    /// </summary>
    [Serializable]
    public class SurgicalGuideAddSubtractStructure : ToothPart
    {
        #region Constructor
        /// <summary>
        /// Structures are parametric objects which are used for creating cutout windows in the surgical guide.
        /// </summary>
        public SurgicalGuideAddSubtractStructure( ViewerObject viewerObjectToCopyInformationFrom, ToothPartType tpt, Scene scene, StructureSettings.ObjectType objectType, StructureSettings.CompoundType compoundType )
            : base( tpt, scene )
        {
            // Default local frame; the SetMeshData_Direction calls below store these same axes so
            // UpdateAxes can read them back later.
            AxisOcclusal = Vec3.AxisZ;
            AxisMesial = Vec3.AxisX;

            SetMeshFrom( viewerObjectToCopyInformationFrom, true, true );
            Visible = false;
            IsAddedToViewer = true;
            IsMouseCollider = MouseColliderState.FollowParentState;

            SetMeshData_Matrix4( MeshDataAccumulatedTransformationMatrix, Matrix4.Identity );
            SetMeshData_Direction( MeshDataOcclusalDirection, AxisOcclusal, true, true );
            SetMeshData_Direction( MeshDataMesialDirection, AxisMesial, true, true );

            // Only Text and MountConnector get subclassed settings here; any other type leaves
            // _settings null, so the Settings getter creates a plain StructureSettings on the next
            // line.
            switch ( objectType )
            {
                case StructureSettings.ObjectType.Text:
                    Settings = new TextStructureSettings();
                    break;
                case StructureSettings.ObjectType.MountConnector:
                    Settings = new MountConnectorStructureSettings();
                    break;
            }

            // Links the settings to this object's viewer ID, replacing the -1 default.
            Settings.StructureID = ViewerObjectID;
            Settings.StructureObjectType = objectType;
            Settings.StructureCompoundType = compoundType;
            Settings.ErrorState = StructureSettings.ErrorStates.None;
        }

        #endregion Constructor

        #region Dynamic Age Mesh Data Keys
        public static string MeshDataAccumulatedTransformationMatrix                    = "AccumulatedTransformationMatrix";

        public static string MeshDataMesialDirection                = "MesialDirection";
        public static string MeshDataOcclusalDirection              = "OcclualDirection";
        public static string MeshDataIsAddedToSurgicalGuide         = "IsAddedToSurgicalGuide";
        public static string MeshDataIsAddedToFixationGuide         = "IsAddedToFixationGuide";
        

        #endregion

        #region Settings

        private StructureSettings _settings;
        public StructureSettings Settings
        {
            get
            {
                // Creates the settings on first read, so callers never get null from this
                // property.
                if ( _settings == null )
                {
                    _settings = new StructureSettings();
                }

                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        private bool _isEnabledToPlaceByHandles;
        public bool IsEnabledToPlaceByHandles
        {
            get 
            {
                // Text labels and connectors report false whatever the stored flag says.
                return _isEnabledToPlaceByHandles && !Settings.IsTextLabel && !Settings.IsConnector;
            }
            set
            {
                _isEnabledToPlaceByHandles = value;
            }
        }

        /// <summary>
        /// Preview lasts while at most one handle click has been counted, e.g. 0 or 1 clicks give
        /// true and 2 clicks give false.
        /// </summary>
        public bool IsPlacedByHandlesPreview { get { return _numHandleClicks <= 1; } }

        private int _numHandleClicks;
        public int NumHandleClicks
        {
            get { return _numHandleClicks; }
            set { _numHandleClicks = value; }
        }

        /// <summary>
        /// Prüft ob Messung sauber eingegrenzt ist
        /// </summary>
        public bool HasValidHandlePositions
        {
            get
            {
                // Only the moving points are checked; the static points play no part here.
                return !Settings.MovingPoint01.isNaN_Or_Infinity && !Settings.MovingPoint02.isNaN_Or_Infinity;
            }
        }

        /// <summary>
        /// Structure is only used surgical guide. (no fixation guide)
        /// </summary>
        public bool IsOnlyUsedForSurgicalGuide
        {
            get { return Settings.IsOnlyUsedForSurgicalGuide; }
        }

        public bool IsOnlyUsedForFixationGuide
        {
            get { return Settings.IsOnlyUsedForFixationGuide; }
        }

        #endregion Settings

        #region
        public enum ScaleDirection
        {
            Longitudinal,
            Transversal
        }

        public void DirectionalScalingByFactor( double factor, ScaleDirection direction )
        {
            Vec3 scaleVec;

            // Longitudinal stretches along the occlusal axis only, e.g. factor 2 gives scale (1,
            // 1, 2) in the local frame; Transversal scales the two perpendicular axes instead,
            // e.g. (2, 2, 1).
            switch ( direction )
            {
                case ScaleDirection.Longitudinal:
                    scaleVec = new Vec3( 1.0, 1.0, factor );
                    break;
                default:
                    scaleVec = new Vec3( factor, factor, 1.0 );
                    break;
            }

            Vec3 Z = AxisOcclusal;
            Vec3 X = AxisMesial;
            // The cross product supplies a third axis perpendicular to occlusal and mesial,
            // completing the local frame.
            Vec3 Y = Z.Cross( X ).GetNormalized();

            Matrix4 baseToNewBase = Matrix4.TransformationToCoordinateSystem( X, Y, Z, GetCenter() );

            // Placing the scaling between the frame change and its inverse applies it along the
            // structure's own axes around its center, not around the world origin and axes.
            Matrix4 scaleMatrix = baseToNewBase.Inverse() * Matrix4.Scaling( scaleVec ) * baseToNewBase;

            MatrixToWorld = MatrixToWorld * scaleMatrix;

            // Scaling may change the mesh extent along the occlusal axis, so the handle points are
            // placed again.
            UpdateMovingPoints();
        }

        /// <summary>
        /// update moving points according to current transformation matrix
        /// </summary>
        public void UpdateMovingPoints()
        {
            // Handles that were never placed (NaN) stay unset; this method only moves handles that
            // already exist.
            if ( Settings == null || Settings.MovingPoint01.isNaN_Or_Infinity || Settings.MovingPoint02.isNaN_Or_Infinity )
            {
                return;
            }

            Vec3 dirUnit = AxisOcclusal.GetNormalized();
            Vec3 offset = dirUnit * StructureSettings.HandleOffsetFromStructureSides;

            var r1 = new Ray( GetCenter(), dirUnit );
            var r2 = new Ray( GetCenter(), -dirUnit );

            // If the ray misses the mesh in either direction, both points keep their old values
            // rather than only one being updated.
            if ( findRayIntersection( r1 ) == null || findRayIntersection( r2 ) == null )
            {
                return;
            }

            // Each hit is pulled back toward the center by the offset, e.g. with hits 10 units
            // above and below the center the points land at +7.5 and -7.5 along the axis.
            Settings.MovingPoint01 = findRayIntersection( r1 ).LocationGlobal - offset;
            Settings.MovingPoint02 = findRayIntersection( r2 ).LocationGlobal + offset;
        }

        /// <summary>
        /// Update AxisOcclusal and AxisMesial after changes to transformation matrix,
        /// during callback to 'OnTransformationChanged' e.g if used the gizmo to move the structure.
        /// </summary>
        public void UpdateAxes()
        {
            Vec3 N = GetMeshData_Direction( MeshDataOcclusalDirection, true ) ?? Vec3.NaN;
            Vec3 C = GetMeshData_Direction( MeshDataMesialDirection, true ) ?? Vec3.NaN;

            // Zero or non-finite stored directions are rejected; with a debugger attached this
            // throws, otherwise the current axes are kept as they are.
            if ( N.isNaN_Or_Infinity || N.isZeroVector || C.isNaN_Or_Infinity || C.isZeroVector )
            {
                if ( System.Diagnostics.Debugger.IsAttached )
                {
                    throw new Exception( "Why are no valid tooth axes defined at this point?" );
                }

                N = AxisOcclusal;
                C = AxisMesial;
            }

            AxisOcclusal = N;
            AxisMesial = C;
        }

        #endregion
    }

   



}
