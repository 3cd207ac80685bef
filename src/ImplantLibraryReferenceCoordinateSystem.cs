/*
 * Describes an implant reference frame as an occlusal axis, an implant-orientation axis and a
 * reference point, and builds it from raw vectors, from an ImplantConfig's primary or secondary
 * connection, or from a loaded ToothPart by pushing the config frame through the part's
 * "ImplantMatrixOnFileLoad" mesh data and its MatrixToWorld. Two frames are turned into a matrix
 * that moves geometry from one to the other, and the alignment helper appends that matrix to a
 * part and then refreshes the part's own axes. The remaining statics convert between frame
 * geometry and degree/height offsets, and chain reference and connection matrices to move a mesh
 * between compatible configs.
 */
using System;
using System.Drawing;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
    public class ImplantLibraryReferenceCoordinateSystem
    {
        public Vec3 AxisOcclusal { get; set; }
        public Vec3 AxisImplantOrientation { get; set; }
        public Vec3 ReferencePoint { get; set; }
        public bool IsValid
        {
            get
            {
                // Both axes must be finite and non-zero, the point finite, and the axes
                // perpendicular, tested with an absolute dot-product tolerance rather than an
                // angle. For unit axes (0,0,1) and (0,1,0) the dot is 0 and the frame is valid;
                // tilting the first to (0,0.001,1) gives 0.001 and it fails. Longer axes scale the
                // dot, so non-unit axes have a tighter angular tolerance.
                return AxisOcclusal.isNaN_Or_Infinity == false && AxisOcclusal.isZeroVector == false && AxisImplantOrientation.isNaN_Or_Infinity == false && AxisImplantOrientation.isZeroVector == false
                       && ReferencePoint.isNaN_Or_Infinity == false && Math.Abs(AxisOcclusal.Dot(AxisImplantOrientation)) < 0.0001;
            }
        }
        public ImplantLibraryReferenceCoordinateSystem(Vec3 axisOcclusal, Vec3 axisImplantOrientation, Vec3 referencePoint, bool throwIfInvalid = true)
        {
            AxisOcclusal = axisOcclusal;
            AxisImplantOrientation = axisImplantOrientation;
            ReferencePoint = referencePoint;
            // Passing throwIfInvalid = false keeps a frame that fails IsValid, so callers using it
            // must check IsValid themselves.
            if (throwIfInvalid && !IsValid)
            {
                throw new ArgumentException("Invalid coordinate system");
            }
        }
        /// <summary>
        /// The config stores separate axis and point sets for the primary and the secondary
        /// connection; the flag picks one whole set, so the two sets are never mixed.
        /// </summary>
        public ImplantLibraryReferenceCoordinateSystem(ImplantConfig fromThisConfig, bool useSecondaryConnectionInsteadOfPrimary = false, bool throwIfInvalid = true)
        {
            if (useSecondaryConnectionInsteadOfPrimary)
            {
                AxisOcclusal = fromThisConfig.SelectedSecondaryConnectionAxisOcclusal;
                AxisImplantOrientation = fromThisConfig.SelectedSecondaryConnectionAxisImplantOrientation;
                ReferencePoint = fromThisConfig.SelectedSecondaryConnectionReferencePoint;
            }
            else
            {
                AxisOcclusal = fromThisConfig.SelectedAxisOcclusal;
                AxisImplantOrientation = fromThisConfig.SelectedAxisImplantOrientation;
                ReferencePoint = fromThisConfig.SelectedReferencePoint;
            }
            if (throwIfInvalid && !IsValid)
            {
                throw new ArgumentException("Invalid coordinate system");
            }
        }

        /// <summary>
        /// This constructor has no throwIfInvalid switch: both the config-based frame it builds and
        /// GetTransformed validate with the default, so an invalid config frame or a transform that
        /// breaks perpendicularity throws here.
        /// </summary>
        public ImplantLibraryReferenceCoordinateSystem(ToothPart getRefCoordSysOfThisToothPart, ImplantConfig partLoadedFromThisConfig, bool useSecondaryConnectionInsteadOfPrimary = false)
        {
            // Without stored load-time mesh data the identity is used, so only the part's world
            // matrix moves the config frame.
            var initialAlignmentTransformation = getRefCoordSysOfThisToothPart.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity;
            // The alignment method rebuilds this same load-matrix-times-world product, so both
            // stay consistent only while the multiplication order matches.
            initialAlignmentTransformation *= getRefCoordSysOfThisToothPart.MatrixToWorld;
            var resultCS = new ImplantLibraryReferenceCoordinateSystem(partLoadedFromThisConfig, useSecondaryConnectionInsteadOfPrimary).GetTransformed(initialAlignmentTransformation);

            AxisOcclusal = resultCS.AxisOcclusal;
            AxisImplantOrientation = resultCS.AxisImplantOrientation;
            ReferencePoint = resultCS.ReferencePoint;
        }

        public Matrix4 GetTransformationTo(ImplantLibraryReferenceCoordinateSystem toThisReferenceCoordinateSystem)
        {
            // The implant orientation is passed as the second basis vector and the occlusal axis
            // as the third, matching the Y and Z arrows drawn by the debug visualizer.
            var transformationFromHere = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, AxisImplantOrientation, AxisOcclusal, ReferencePoint);
            var transformationInverseToThere = Matrix4.TransformationToCoordinateSystem(Vec3.Zero, toThisReferenceCoordinateSystem.AxisImplantOrientation, toThisReferenceCoordinateSystem.AxisOcclusal, toThisReferenceCoordinateSystem.ReferencePoint);
            return transformationFromHere * transformationInverseToThere;
        }
        /// <summary>
        /// Mirrors GetTransformationTo with the roles swapped: a.GetTransformationFrom(b) builds
        /// the same product as b.GetTransformationTo(a).
        /// </summary>
        public Matrix4 GetTransformationFrom(ImplantLibraryReferenceCoordinateSystem fromThisReferenceCoordinateSystem)
        {
            var transformationFromThere = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, fromThisReferenceCoordinateSystem.AxisImplantOrientation, fromThisReferenceCoordinateSystem.AxisOcclusal, fromThisReferenceCoordinateSystem.ReferencePoint);
            var transformationFromHere = Matrix4.TransformationToCoordinateSystem(Vec3.Zero, AxisImplantOrientation, AxisOcclusal, ReferencePoint);
            return transformationFromThere * transformationFromHere;
        }
        public ImplantLibraryReferenceCoordinateSystem GetTransformed(Matrix4 transform)
        {
            // Axes go through MultDirMatrix, which leaves out translation, and are renormalized
            // because a scaling transform would change their length; only the point is fully
            // transformed. The new frame is validated, so a shearing transform that breaks
            // perpendicularity throws.
            return new ImplantLibraryReferenceCoordinateSystem(transform.MultDirMatrix(AxisOcclusal).GetNormalized(), transform.MultDirMatrix(AxisImplantOrientation).GetNormalized(), transform.Mult(ReferencePoint));
        }

        public ViewerObject GenerateDebugVisualizer(Viewer viewer, string groupName = @"DebugObjects\RefCoordSys")
        {
            // A null or empty group name creates nothing and returns null.
            if (string.IsNullOrEmpty(groupName))
            {
                return null;
            }

            var coordinateSystemExemplary = new ViewerObject(viewer);
            var zAxisToL = new ArrowObject(viewer, new LineSegment(ReferencePoint, ReferencePoint + AxisOcclusal)) { NameShort = "Z-Axis (AxisOcclusal)", ColorDiffuse = Color.Blue, DrawStyle3D = DrawStyle3D.Wireframe, VisibilityGroupName = groupName, SerializationDisabled = true };
            var yAxisToB = new ArrowObject(viewer, new LineSegment(ReferencePoint, ReferencePoint + AxisImplantOrientation)) { NameShort = "Y-Axis (AxisImplantOrientation)", ColorDiffuse = Color.Green, DrawStyle3D = DrawStyle3D.Wireframe, VisibilityGroupName = groupName, SerializationDisabled = true };
            // The X arrow is the normalized cross product Y × Z; for orthonormal axes this
            // completes a right-handed frame, while the Y and Z arrows keep whatever length the
            // stored axes have.
            var xAxisToM = new ArrowObject(viewer, new LineSegment(ReferencePoint, ReferencePoint + (AxisImplantOrientation.Cross(AxisOcclusal)).GetNormalized())) { NameShort = "X-Axis", ColorDiffuse = Color.Red, DrawStyle3D = DrawStyle3D.Wireframe, VisibilityGroupName = groupName, SerializationDisabled = true };

            coordinateSystemExemplary.ChildObjectAdd(xAxisToM, false);
            coordinateSystemExemplary.ChildObjectAdd(yAxisToB, false);
            coordinateSystemExemplary.ChildObjectAdd(zAxisToL, false);
            coordinateSystemExemplary.IsAddedToViewer = true;
            coordinateSystemExemplary.Visible = true;
            coordinateSystemExemplary.SerializationDisabled = true;

            return coordinateSystemExemplary;
        }

        public static Matrix4 GetMatrixFromImplantConfigAToImplantConfigBViaReferenceCoordinateSystem(ImplantConfig fromThisConfig, Vec3 toThisAxisOcclusal, Vec3 toThisAxisImplantOrientation, Vec3 toThisReferencePoint)
        {
            // Always uses the config's primary connection and throws if either frame is invalid.
            var currentCoordinateSystem = new ImplantLibraryReferenceCoordinateSystem(fromThisConfig);
            var desiredCoordinateSystem = new ImplantLibraryReferenceCoordinateSystem(toThisAxisOcclusal, toThisAxisImplantOrientation, toThisReferencePoint);
            return currentCoordinateSystem.GetTransformationTo(desiredCoordinateSystem);
        }

        public static void AlignAlreadyLoadedImplantLibraryPartToSpecificReferenceCoordinateSystem(ToothPart part, ImplantConfig configThePartWasLoadedFrom, ImplantLibraryReferenceCoordinateSystem toThisRefCoordSys)
        {
            AlignAlreadyLoadedImplantLibraryPartToSpecificReferenceCoordinateSystem(part, configThePartWasLoadedFrom, toThisRefCoordSys.AxisOcclusal, toThisRefCoordSys.AxisImplantOrientation, toThisRefCoordSys.ReferencePoint);
        }
        public static void AlignAlreadyLoadedImplantLibraryPartToSpecificReferenceCoordinateSystem(ToothPart part, ImplantConfig configThePartWasLoadedFrom, Vec3 toThisAxisOcclusal, Vec3 toThisAxisImplantOrientation, Vec3 toThisReferencePoint)
        {
            // The current frame is the config's primary connection expressed in world space
            // through the part's load matrix and current world matrix.
            var currentCoordinateSystem = new ImplantLibraryReferenceCoordinateSystem(part, configThePartWasLoadedFrom);
            var desiredCoordinateSystem = new ImplantLibraryReferenceCoordinateSystem(toThisAxisOcclusal, toThisAxisImplantOrientation, toThisReferencePoint);
            // Appending the frame-to-frame matrix moves the part so that its library reference
            // frame lands on the requested one.
            part.MatrixToWorld *= currentCoordinateSystem.GetTransformationTo(desiredCoordinateSystem);

            var LTf = part.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity;
            LTf *= part.MatrixToWorld; //LoadedTransformationPlusPartMatrix
            // The part's stored axes are recomputed from the config through the updated world
            // matrix so they follow the new pose; the mesial axis is taken from the config's
            // asymmetric axis.
            part.AxisOcclusal = LTf.MultDirMatrix(configThePartWasLoadedFrom.SelectedAxisOcclusal).GetNormalized();
            part.AxisMesial = LTf.MultDirMatrix(configThePartWasLoadedFrom.SelectedAxisAsymmetric).GetNormalized();
        }

        ///Offset to distance from reference origin to CPlane
        public static double CalculateReferenceHeightOffset(Vec3 referencePoint, Vec3 axisOcclusal)
        {
            // Distance of the reference point from the plane through the origin whose normal is
            // the occlusal axis; for point (0,0,3) and axis (0,0,1) it is 3.
            return new CPlane(axisOcclusal, Vec3.Zero).distanceTo(referencePoint);
        }
        public static double CalculateReferenceRotationOffset(Vec3 axisImplantOrientation, Vec3 axisOcclusal, Vec3 axisAsymmetric)
        {
            // Only the implant-orientation axis is checked; NaN marks an unusable offset.
            if(axisImplantOrientation.isNaN_Or_Infinity || axisImplantOrientation.isZeroVector)
            {
                return double.NaN;
            }
            // The signed angle is returned in radians and converted to degrees, so π/2 becomes 90.
            return axisAsymmetric.CalculateInnerAngleRightHandedSigned(axisImplantOrientation, axisOcclusal) * 180 / Math.PI;
        }
        public static double CalculateRotationMarkerToReferenceOffset(Vec3 markerDirection, Vec3 axisOcclusal, Vec3 axisImplantOrientation)
        {
            // Only the marker direction is checked; the result is in degrees like the rotation
            // offset.
            if (markerDirection.isNaN_Or_Infinity || markerDirection.isZeroVector)
            {
                return double.NaN;
            }
            return axisImplantOrientation.CalculateInnerAngleRightHandedSigned(markerDirection, axisOcclusal) * 180 / Math.PI;
        }

        public static Matrix4 GetMeshTransformationMatrixFromAnImplantConfigToACompatibleConfig(ImplantConfig fromThisConfig, ImplantConfig toThisCompatibleConfig)
        {
            // The chain runs A's reference matrix, then A's own frame, then into B's frame, then
            // the inverse of B's reference matrix.
            Matrix4 UnAB_T_unB_RCS = fromThisConfig.SelectedMatrixToReferenceCoordinateSystem;

            var axisO_A = fromThisConfig.SelectedAxisOcclusal;
            var axisA_A = fromThisConfig.SelectedAxisAsymmetric;
            // A missing or degenerate occlusal axis falls back to world Z so a frame can still be
            // built.
            if (axisO_A.isNaN_Or_Infinity || axisO_A.isZeroVector)
            {
                axisO_A = Vec3.AxisZ;
            }

            // Removes the asymmetric axis' component along the occlusal axis. With occlusal
            // (0,0,1), (1,0,1) becomes (1,0,0), while (0,0,2) becomes zero and takes the fallback.
            axisA_A = new CPlane(axisO_A, 0.0).projectVector(axisA_A);
            if (axisA_A.isNaN_Or_Infinity || axisA_A.isZeroVector)
            {
                // A plane basis vector is used so the frame stays perpendicular to the occlusal
                // axis.
                axisA_A = new CPlane(axisO_A, 0.0).BasisVector1;
            }
            else
            {
                axisA_A = new CPlane(axisO_A, 0.0).projectVector(axisA_A).GetNormalized();
            }
            // A uses the from-frame builder and B the to-frame builder, so together they rotate
            // A's asymmetric/occlusal pair onto B's.
            var refCoordSysA = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisA_A, axisO_A);

            var axisO_B = toThisCompatibleConfig.SelectedAxisOcclusal;
            var axisA_B = toThisCompatibleConfig.SelectedAxisAsymmetric;
            if (axisO_B.isNaN_Or_Infinity || axisO_B.isZeroVector)
            {
                axisO_B = Vec3.AxisZ;
            }

            axisA_B = new CPlane(axisO_B, 0.0).projectVector(axisA_B);
            if (axisA_B.isNaN_Or_Infinity || axisA_B.isZeroVector)
            {
                axisA_B = new CPlane(axisO_B, 0.0).BasisVector1;
            }
            else
            {
                axisA_B = new CPlane(axisO_B, 0.0).projectVector(axisA_B).GetNormalized();
            }
            var refCoordSysB = Matrix4.TransformationToCoordinateSystem(Vec3.Zero, axisA_B, axisO_B);

            // Inverted so the chain leaves in B's mesh space instead of B's reference space.
            Matrix4 UnB_T_unA_RCS = toThisCompatibleConfig.SelectedMatrixToReferenceCoordinateSystem.Inverse();

            Matrix4 absoluteTransformationMatrix = UnAB_T_unB_RCS * refCoordSysA * refCoordSysB * UnB_T_unA_RCS;

            // Two implant entries are matched by reference frames alone, with no connection matrix
            // added.
            if (fromThisConfig.SelectedLibraryEntry.LibraryType == ImplantLibraryType.Implant && toThisCompatibleConfig.SelectedLibraryEntry.LibraryType == ImplantLibraryType.Implant)
            {
                return absoluteTransformationMatrix;
            }

            var goingToApplyAboveChangeOfThisConnection = false;
            var needsChangeOfThatConnection = false;

            if (!goingToApplyAboveChangeOfThisConnection)//If the position of the secondary matrix of A equals to the mesh of B
            {
                // A's secondary structure sharing an ID with B's implant connection means A's
                // secondary connection matrix has to be taken back out.
                if (fromThisConfig.SelectedSecondaryStructureIDs.Any(o => toThisCompatibleConfig.SelectedImplantConnectionIDs.Contains(o)))// Change Connection of A! A -> B
                {
                    goingToApplyAboveChangeOfThisConnection = true;// Implant Sync A -> B
                }
            }
            if (!needsChangeOfThatConnection)//If the position of the secondary matrix of B equals to the mesh of A
            {
                // The reverse case, where B's secondary structure fits A's connection, so B's
                // secondary connection matrix is appended.
                if (toThisCompatibleConfig.SelectedSecondaryStructureIDs.Any(o => fromThisConfig.SelectedImplantConnectionIDs.Contains(o)))// Change Connection of B! B -> A
                {
                    needsChangeOfThatConnection = true;// Implant Sync  A <- B
                }
            }

            if (!goingToApplyAboveChangeOfThisConnection)//If the position of the secondary matrix of A equals to the mesh of B
            {
                // The fallback only applies to an implant entry that has a secondary connection
                // matrix, and asks instead whether the two share an implant connection ID.
                if (fromThisConfig.SelectedMatrixToSecondaryConnection != null && fromThisConfig.SelectedLibraryEntry.LibraryType == ImplantLibraryType.Implant) //The IDs didn't match. Maybe the user changed it and forgot to change the id.
                {
                    if (fromThisConfig.SelectedImplantConnectionIDs.Any(o => toThisCompatibleConfig.SelectedImplantConnectionIDs.Contains(o)))// Change Connection of A! A -> B
                    {
                        goingToApplyAboveChangeOfThisConnection = true;// Implant Sync A -> B
                    }
                }
            }
            if (!needsChangeOfThatConnection)//If the position of the secondary matrix of B equals to the mesh of A
            {
                if (toThisCompatibleConfig.SelectedMatrixToSecondaryConnection != null && toThisCompatibleConfig.SelectedLibraryEntry.LibraryType == ImplantLibraryType.Implant) //The IDs didn't match. Maybe the user changed it and forgot to change the id.
                {
                    // The same fallback seen from B's side.
                    if (toThisCompatibleConfig.SelectedImplantConnectionIDs.Any(o => fromThisConfig.SelectedImplantConnectionIDs.Contains(o)))// Change Connection of B! B -> A
                    {
                        needsChangeOfThatConnection = true;// Implant Sync A <- B
                    }
                }
            }



            // When both flags are set, A's adjustment wins and B's is not applied. A null
            // secondary matrix turns into the identity, which leaves the chain unchanged.
            if (goingToApplyAboveChangeOfThisConnection)
            {
                var absoluteTransformationReverseMatrix = fromThisConfig.SelectedMatrixToSecondaryConnection.GetValueOrDefault(Matrix4.Identity).Inverse();
                return absoluteTransformationReverseMatrix * absoluteTransformationMatrix;
            }
            
            if (needsChangeOfThatConnection)
            {
                // Appending B's secondary connection matrix moves the result onto B's secondary
                // connection.
                var rightChange = toThisCompatibleConfig.SelectedMatrixToSecondaryConnection.GetValueOrDefault(Matrix4.Identity);
                return absoluteTransformationMatrix * rightChange;
            }

            return absoluteTransformationMatrix;
        }

        public static Matrix4 GetMatrixToReferenceCoordinateSystem(Vec3 axisOcclusal, double referenceHeightOffset, double referenceRotationOffset)
        {
            // A NaN offset or two zero offsets mean no adjustment is needed, so the identity is
            // returned.
            if (double.IsNaN(referenceHeightOffset) || double.IsNaN(referenceRotationOffset) || (referenceRotationOffset == 0 && referenceHeightOffset == 0))
            {
                return Matrix4.Identity;
            }

            if (referenceRotationOffset == 0)
            {
                // Both offsets are negated to undo a measured offset; a height of 2 along (0,0,1)
                // gives a translation of (0,0,-2).
                return Matrix4.Translation(axisOcclusal * (-referenceHeightOffset));
            }
            else if (referenceHeightOffset == 0)
            {
                return Matrix4.Rotation(axisOcclusal, -(referenceRotationOffset / 180.0 * Math.PI));
            }
            else
            {
                // With height 2 and rotation 90 about Z, the result is a rotation of -π/2 combined
                // with a translation of (0,0,-2).
                return Matrix4.Rotation(axisOcclusal, -(referenceRotationOffset / 180.0 * Math.PI)) * Matrix4.Translation(axisOcclusal * (-referenceHeightOffset));
            }
        }

        public static Matrix4 GetTransformationToReferenceCoordinateSystemAfterImaginaryTransformationForToothPart(ToothPart toothPart, Matrix4 imaginaryTransformation)
        {
            // Matrix4.Zero is the "no result" value returned to callers here, in place of
            // throwing.
            if (toothPart.Tooth == null || imaginaryTransformation.isZero || imaginaryTransformation.isNaN_Or_Infinity)
            {
                return Matrix4.Zero;
            }

            var config = toothPart.Tooth.ImplantConfigSetup.GetConfig(toothPart.PartType);

            if (config == null)
            {
                return Matrix4.Zero;
            }

            Matrix4 imaginaryMatrixToWorld = Matrix4.Zero;
            // A part with a parent takes the parent's world matrix, so its own matrix is not
            // included in that case.
            if (toothPart.ChildObjectParent == null)
            {
                imaginaryMatrixToWorld = toothPart.MatrixToWorld * imaginaryTransformation;
            }
            else
            {
                imaginaryMatrixToWorld = toothPart.ChildObjectParent.MatrixToWorld * imaginaryTransformation;
            }

            // Unlike the other methods, missing load-time data is not replaced by the identity:
            // Zero is used so the check below throws.
            var initialAlignmentTransformationMatrixData = toothPart.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Zero;
            if (initialAlignmentTransformationMatrixData.isZero)
            {
                throw new Exception("Matrix on file load was zero when calculating transformation to reference coordinate system after imaginary transformation.");
            }
            
            // Undoes the imagined world pose and then the load-time alignment before applying the
            // config's reference matrix.
            return imaginaryMatrixToWorld.Inverse() * initialAlignmentTransformationMatrixData.Inverse() * config.SelectedMatrixToReferenceCoordinateSystem;
        }
    }
}
