using DentalConfig;

namespace EvreNor.LibraryServices;

/// <inheritdoc />
public abstract class SingleLibraryPreviewServiceBase<T> : LibraryPreviewServiceBase where T : class
{
	/// <summary/>
	protected readonly T _libraryEntry;

	/// <summary>
	/// If set, the opacity of a tooth part of this type will be increased after the preview is generated.
	/// </summary>
	protected abstract ToothPartType? PreviewToothPartType { get; }

	/// <summary/>
	protected SingleLibraryPreviewServiceBase(T libraryEntry)
	{
		_libraryEntry = libraryEntry;
	}

	/// <inheritdoc />
	public override OpResult GeneratePreview(Scene scene, Tooth tooth, bool clearTooth)
	{
		// Validation comes before ClearTooth, which would fail on a null tooth.
		var opResult = CheckGeneratePreviewArguments(scene, tooth);
		if (!opResult.Success)
		{
			return opResult;
		}

		if (clearTooth)
		{
			ClearTooth(tooth);
		}

		// Preview part opacity is still raised when loading fails, and the load result is returned
		// unchanged.
		opResult = LoadToToothAndReturnOpResult(tooth, scene);

		// Null means no part type is highlighted, as for kits.
		if (PreviewToothPartType == null)
		{
			return opResult;
		}

		var toothPart = tooth[PreviewToothPartType.Value];
		if (toothPart == null)
		{
			return opResult;
		}
		
		toothPart.Opacity = 1;

		return opResult;
	}

	/// <summary>
	/// Loads the library entry to the tooth.
	/// </summary>
	/// <param name="tooth">The tooth the library entry should be loaded to.</param>
	/// <param name="scene">The scene which contains the tooth.</param>
	/// <returns>The result of this operation.</returns>
	protected abstract OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene);
}
