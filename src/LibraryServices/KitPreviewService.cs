using DentalConfig;
using EvreNor.SurgicalGuide;
using System.Linq;

namespace EvreNor.LibraryServices;

/// <summary>
/// Service which can preview a kit in a tooth.
/// </summary>
public class KitPreviewService : SingleLibraryPreviewServiceBase<Kit>
{
	/// <summary>
	/// If set, the first drill of the kit will be previewed if no tooth part of the kit is loaded.
	/// </summary>
	public bool DefaultToFirstDrillIfNoComponentLoaded { private get; set; }

	/// <inheritdoc />
	protected override ToothPartType? PreviewToothPartType => null;

	/// <summary/>
	public KitPreviewService(Kit kitEntry) : base(kitEntry)
	{
	}

	/// <inheritdoc />
	protected override OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene)
	{
		try
		{
			// A null entry loads nothing and still ends in success, because the drill fallback
			// below also requires an entry.
			_libraryEntry?.LoadToTooth(scene, tooth);

			// The fallback only runs when loading the kit put none of its preview part types on
			// the tooth.
			if (_libraryEntry != null && !AnyKitComponentLoaded(tooth) && DefaultToFirstDrillIfNoComponentLoaded)
			{
				Drill firstDrill = _libraryEntry.Drills?.FirstOrDefault();
				// Passes false so the drill preview does not clear the tooth again.
				return new GenericLibraryPreviewService<Drill>(firstDrill)
					   .GeneratePreview(scene, tooth, false);
			}
		}
		catch (System.Exception ex)
		{
			// Any failure while loading becomes an error result and is not thrown to the caller.
			return OpResult.FromError(ex);
		}

		return OpResult.FromSuccess();
	}

	/// <summary>
	/// True as soon as any part type in Kit.SupportedPreviewToothPartTypes is present on the tooth.
	/// </summary>
	private bool AnyKitComponentLoaded(Tooth tooth)
	{
		foreach (ToothPartType toothPartType in Kit.SupportedPreviewToothPartTypes)
		{
			if (tooth[toothPartType] != null)
			{
				return true;
			}
		}

		return false;
	}
}
