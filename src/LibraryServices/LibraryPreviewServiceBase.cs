/*
 * Base for preview services, giving subclasses an argument check to run first and a helper that
 * resets a tooth before a preview is loaded.
 */
using DentalConfig;
using System.Collections.Generic;

namespace EvreNor.LibraryServices;

/// <inheritdoc />
public abstract class LibraryPreviewServiceBase : ILibraryPreviewService
{
	/// <inheritdoc />
	public abstract OpResult GeneratePreview(Scene scene, Tooth tooth, bool clearTooth);

	/// <summary/>
	protected OpResult CheckGeneratePreviewArguments(Scene scene, Tooth tooth)
	{
		// Both null arguments are reported in one result rather than stopping at the first.
		var errors = new List<System.Exception>();

		if (scene == null)
		{
			errors.Add(new System.ArgumentNullException(nameof(scene), "GeneratePreview was called with scene null"));
		}

		if (tooth == null)
		{
			errors.Add(new System.ArgumentNullException(nameof(tooth), "GeneratePreview was called with tooth null"));
		}

		if (errors.Count > 0)
		{
			return OpResult.FromError(errors);
		}

		return OpResult.FromSuccess();
	}

	/// <summary/>
	protected void ClearTooth(Tooth tooth)
	{
		// Besides removing parts, the guide and implant setup are replaced with new default
		// objects, so no earlier settings carry into the preview.
		tooth.RemoveAllParts();
		tooth.SurgicalGuideConfiguration = new();
		tooth.ImplantConfigSetup = new();
	}
}
