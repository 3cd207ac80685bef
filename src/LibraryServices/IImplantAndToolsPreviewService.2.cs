/*
 * Extends the library preview with write-only inputs: the guide components, the implant, whether
 * to show it, and an optional target axis for the handle.
 */
using DentalBaseDotNet;
using EvreNor.ImplantLibraryUtility;
using EvreNor.SurgicalGuide;
using welnodor;

namespace EvreNor.LibraryServices
{
	/// <summary>
	/// <see cref="InstallerForExternalComponentServices{T}"/>
	/// </summary>
	public interface IImplantAndToolsPreviewService : ILibraryPreviewService
	{
		SurgicalGuideConfiguration GuideComponents { set; }
		ImplantConfig Implant { set; }
		bool ShowImplant { set; }
		bool DefaultToFirstDrillIfUniversalSleeve { set; }
		bool CopyImplantInsteadOfReloading { set; }
		Vec3? TargetAxisForHandle { set; }
	}
}
