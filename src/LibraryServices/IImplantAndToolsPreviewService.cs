using DentalBaseDotNet;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    /// <summary>
    /// All members are write-only setters. Set them before GeneratePreview, inherited from
    /// ILibraryPreviewService, because it builds the preview from them.
    /// </summary>
    public interface IImplantAndToolsPreviewService : ILibraryPreviewService
    {
        SurgicalGuideConfiguration GuideComponents { set; }
        ImplantConfig Implant { set; }
        /// <summary>default false</summary>
        bool ShowImplant { set; }

        /// <summary>Default false. Set to true before GeneratePreview!</summary>
        bool DefaultToFirstDrillIfUniversalSleeve { set; }

        /// <summary>Default false. Set to true before GeneratePreview!</summary>
        bool CopyImplantInsteadOfReloading { set; }

        /// <summary> If set, the resulting handle will be transformed so that its axis is aligned with that vector. However, in order to avoid collisions with other parts of the preview, the drill will not be transformed then.<br/>
        /// Has to be given in "Local coordinates", in other words, without Implant.TransformationApplied</summary>
        Vec3? TargetAxisForHandle { set; }
    }
}
