/*
 * Geometry helpers for library tooth parts: tracking the transformation applied since a part was
 * loaded, closing an open connection-neck mesh, moving parts that must follow their abutment
 * support, and checking that a part's mesh file matches the implant library. The transformation
 * matrix is stored as mesh data on the part under TransformationSincePartLoadedMeshDataKey, so the
 * init and get methods work as a pair. Alignment compares parts through their ImplantMatrixLibrary
 * mesh data, and the closing method runs its private guards before it touches any mesh.
 */
using DentalBaseDotNet;
using DentalConfig.Services.FileSystem;
using EnumerableExtensions;
using System;
using System.Linq;
using System.Collections.Generic;

namespace EvreNor.LibraryServices;

/// <inheritdoc cref="ILibraryMeshService" />
public class LibraryMeshService : ILibraryMeshService
{
	private IFileSystemService _fileSystemService;
	private IVec3ValidationService _vec3ValidationService;

	/// <summary>
	/// Mesh-data key shared by the init and get methods; if it changes, matrices stored under the
	/// old key are no longer found.
	/// </summary>
	internal string TransformationSincePartLoadedMeshDataKey;

	/// <summary>
	/// Extrusion settings for closing the connection neck: a length of 1 in mesh units, split into
	/// 2 slices.
	/// </summary>
	private const float MinimalExtrusionLength = 1f;
	private const int MinimalSliceNumber = 2;

	/// <summary/>
	public LibraryMeshService(IFileSystemService FileSystemService, IVec3ValidationService Vec3ValidationService)
	{
		_fileSystemService = FileSystemService;
		_vec3ValidationService = Vec3ValidationService;
		TransformationSincePartLoadedMeshDataKey = "ImplantMatrixOnFileLoad";
	}

	/// <inheritdoc />
	public void InitOrResetTransformationAppliedToLibraryPartSinceLoaded(ViewerObject libraryPart)
	{
		ArgumentNullException.ThrowIfNull(libraryPart, nameof(libraryPart));

		// Resetting to identity marks the part as not transformed since it was loaded.
		libraryPart.SetMeshData_Matrix4(TransformationSincePartLoadedMeshDataKey, Matrix4.Identity);
	}

	/// <inheritdoc />
	public Matrix4? GetTransformationAppliedToLibraryPartSinceLoaded(ViewerObject libraryPart)
	{
		ArgumentNullException.ThrowIfNull(libraryPart, nameof(libraryPart));

		return libraryPart.GetMeshData_Matrix4(TransformationSincePartLoadedMeshDataKey);
	}

	/// <summary>
	/// Creates a closed connection neck geometry out of a not closed one using the occlusal axis
	/// of the connection neck.
	/// </summary>
	/// <param name="connectionGeometryWithoutScrewChannelHole">The connection neck geometry which is not closed
	/// but should be closed.</param>
	/// <returns>A closed connection neck geometry.</returns>
	/// <exception cref="ArgumentException">Thrown if the passed geometry is missing, empty, of the wrong type,
	/// has an invalid occlusal axis or does not have exactly one boundary.</exception>
	public ViewerObject CloseConnectionGeometryWithoutScrewChannelHole(ToothPart connectionGeometryWithoutScrewChannelHole)
	{
		ThrowIfNullOrEmpty(connectionGeometryWithoutScrewChannelHole);
		ThrowIfNotAbutmentSupportWithoutScrewChannel(connectionGeometryWithoutScrewChannelHole);
		ThrowIfInvalidOcclusalAxis(connectionGeometryWithoutScrewChannelHole);

		// Works on a copy so the passed part's mesh stays unchanged.
		var copy = new ViewerObject(connectionGeometryWithoutScrewChannelHole.Viewer);
		copy.CopyMeshFrom(connectionGeometryWithoutScrewChannelHole);

		var meshWays = new List<MeshWay>();
		MeshFactoryDotNet.find_all_boundaries(copy, meshWays);

		// Exactly one open boundary is required; a closed mesh with zero boundaries, or one with
		// several holes, throws.
		ThrowIfNotExactlyOne(meshWays.Count);

		// Extrudes the single boundary against the occlusal axis, then fills the remaining opening
		// with fans so the returned mesh is closed.
		MeshFactoryDotNet.extrudeBoundary(copy, meshWays[0], -connectionGeometryWithoutScrewChannelHole.AxisOcclusal, MinimalExtrusionLength, MinimalSliceNumber, false);
		MeshFactoryDotNet.closeHolesByFans(copy);

		return copy;
	}

	/// <inheritdoc />
	public void EnsurePartsAreAlignedWithSupportWhereNeeded(params ToothPart[] partsToCheck)
	{
		// Null parts map to Undefined instead of throwing; only types in
		// AbutmentPartsThatMoveWithSupport are aligned.
		partsToCheck.Where(tp => ToothPartTypeCollection.AbutmentPartsThatMoveWithSupport.Contains(tp?.PartType ?? ToothPartType.Undefined))
					.ForEach(partToAlign =>
					{
						ToothPart support = partToAlign?.Tooth?.GetPartByType(ToothPartTypeCollection.AbutmentSupports);

						// A part is skipped when it or its tooth's support has no
						// ImplantMatrixLibrary matrix.
						if (support?.GetMeshData_Matrix4("ImplantMatrixLibrary") is not Matrix4 supportLibraryMatrix
												|| partToAlign.GetMeshData_Matrix4("ImplantMatrixLibrary") is not Matrix4 partToAlignLibraryMatrix)
						{
							return;
						}

						var supportCurrentMatrix = supportLibraryMatrix * support.MatrixToWorld;
						var partToAlignCurrentMatrix = partToAlignLibraryMatrix * partToAlign.MatrixToWorld;

						if (supportCurrentMatrix.isAlmostEqual_SinglePrecision(partToAlignCurrentMatrix))
						{
							return;
						}

						// With this world matrix, partToAlignLibraryMatrix * MatrixToWorld equals
						// supportCurrentMatrix, so the part's library frame lands on the
						// support's; ApplyTransformationToMesh then applies it to the mesh.
						partToAlign.MatrixToWorld = partToAlignLibraryMatrix.Inverse() * supportCurrentMatrix;
						partToAlign.ApplyTransformationToMesh();
					});
	}

	/// <inheritdoc />
	public bool? VerifyThatToothPartBelongsToLibrary(ToothPart partToCheck, ImplantConfig implantConfig)
	{
		ArgumentNullException.ThrowIfNull(partToCheck, nameof(partToCheck));
		ArgumentNullException.ThrowIfNull(implantConfig, nameof(implantConfig));

		// Null means undetermined: a part without a file name cannot be compared.
		if (partToCheck.FileName is not string filenameRelativeToLibraryFolderOfPartToCheck)
		{
			return null;
		}

		string filenameRelativeToLibraryFolderUsedInLibrary = implantConfig.GetFilenameOfTheMeshUsedFor(partToCheck.PartType);

		// False when the library has no mesh for this part type; otherwise the file name from the
		// file-system service must match the library's exactly, case included.
		return filenameRelativeToLibraryFolderUsedInLibrary != null
			&& _fileSystemService.ToFile(filenameRelativeToLibraryFolderOfPartToCheck).FileName == filenameRelativeToLibraryFolderUsedInLibrary;
	}

	private static void ThrowIfNullOrEmpty(ToothPart connectionGeometryWithoutScrewChannelHole)
	{
		ArgumentNullException.ThrowIfNull(connectionGeometryWithoutScrewChannelHole, nameof(connectionGeometryWithoutScrewChannelHole));

		if (connectionGeometryWithoutScrewChannelHole.VertexCount == 0)
		{
			// An empty mesh throws ArgumentNullException, which is an ArgumentException as the
			// method's documentation states.
			throw new ArgumentNullException(nameof(connectionGeometryWithoutScrewChannelHole), "The passed mesh does not have any vertices");
		}
	}

	private static void ThrowIfNotAbutmentSupportWithoutScrewChannel(ToothPart connectionGeometryWithoutScrewChannelHole)
	{
		if (connectionGeometryWithoutScrewChannelHole.PartType != ToothPartType.AbutmentSupportWithoutScrewChannelHole)
		{
			throw new ArgumentException("The passed tooth part is not an abutment support without screw channel hole",
										nameof(connectionGeometryWithoutScrewChannelHole));
		}
	}

	private void ThrowIfInvalidOcclusalAxis(ToothPart connectionGeometryWithoutScrewChannelHole)
	{
		Vec3 occlusalAxis = connectionGeometryWithoutScrewChannelHole.AxisOcclusal;
		if (_vec3ValidationService.ValidateAsDirection(occlusalAxis) != Vec3ValidationResult.Valid)
		{
			throw new ArgumentException("The occlusal axis of the passed tooth part is not a valid direction",
										nameof(connectionGeometryWithoutScrewChannelHole));
		}
	}

	private static void ThrowIfNotExactlyOne(int count)
	{
		// Zero boundaries fail this check as well as two or more.
		if (count != 1)
		{
			throw new ArgumentException("The passed tooth part has more than one boundary");
		}
	}
}
