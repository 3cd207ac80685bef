using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices;

public class ImplantAndToolsPreviewService : LibraryPreviewServiceBase, IImplantAndToolsPreviewService
{
    /// <summary>
    /// Write-only inputs, read when GeneratePreview runs.
    /// </summary>
    public SurgicalGuideConfiguration GuideComponents { private get; set; }
    public ImplantConfig Implant { private get; set; }

    public bool ShowImplant { private get; set; }

    public bool DefaultToFirstDrillIfUniversalSleeve { private get; set; }

    // An optimization to avoid reloading the implant, which can result in a performance penalty
    public bool CopyImplantInsteadOfReloading { private get; set; }

    public Vec3? TargetAxisForHandle { private get; set; }

    public override OpResult GeneratePreview(Scene scene, Tooth tooth, bool clearTooth)
    {
        var result = CheckGeneratePreviewArguments(scene, tooth);
        if (!result.Success) return result;

        // Clearing precedes loading so the previous preview's parts do not remain.
        if (clearTooth) ClearTooth(tooth);

        // Load preview
        var loadResults = LoadComponentsToPreview(scene, tooth);
        // Runs after loading so newly added parts are covered too.
        SetToothPartVisibility(tooth);

        // Generate result
        var errors = CompoundExceptions(loadResults);
        return errors.Count > 0 ? OpResult.FromError(errors) : OpResult.FromSuccess();
    }

    private List<OpResult> LoadComponentsToPreview(Scene scene, Tooth tooth)
    {
        // Copying is used only when the sleeve is attached to a tooth; otherwise Implant is
        // loaded.
        ImplantConfigPreviewService implantService = CopyImplantInsteadOfReloading && GuideComponents?.Sleeve?.Tooth != null ? new UnsafeImplantForImplantPlanningPreviewService(GuideComponents.Sleeve.Tooth) : new ImplantConfigPreviewService(Implant);

        var kit = GuideComponents?.SurgicalKitData;
        var sleeve = GuideComponents?.Sleeve;
        var protocol = GuideComponents?.DrillProtocol;

        var kitService = new KitPreviewService(kit) { DefaultToFirstDrillIfNoComponentLoaded = false };
        var sleeveService = new SleevePreviewService(sleeve);
        var protocolService = new GenericLibraryPreviewService<DrillProtocol>(protocol);

        // Every loader runs even if an earlier one fails; failures are merged in
        // CompoundExceptions.
        var loadResults = new List<OpResult>
        {
            implantService.GeneratePreview(scene, tooth, false),
            kitService.GeneratePreview(scene, tooth, false),
            sleeveService.GeneratePreview(scene, tooth, false),
            protocolService.GeneratePreview(scene, tooth, false)
        };

        // Needs both the sleeve and the handle part, so it runs after all loads.
        RotateHandleToTargetAxisForHandleIfNecessary(tooth);

        if (DefaultToFirstDrillIfUniversalSleeve && protocol == null)
        {
            // since DrillProtocol drills are the only drills which can be assigned Depths, we have to force-adopt to the first drill of the kit if a sleeve is universal
            if (sleeve == null || (sleeve.IsUniversal ?? true))
            {
                // Assumption that the first preview-able drill is the desired one
                var firstDrillPreviewService = new GenericLibraryPreviewService<Drill>(kit?.Drills?[0]);
                loadResults.Add(firstDrillPreviewService.GeneratePreview(scene, tooth, false));
            }
        }

        return loadResults;
    }

    private void SetToothPartVisibility(Tooth tooth)
    {
        // We want everything visible and the tooth to be opaque
        foreach (var toothPart in tooth.Parts)
        {
            toothPart.Opacity = 1;

            // Only the planning implant follows ShowImplant; every other part is always shown.
            if (toothPart == tooth[ToothPartType.ImplantForImplantPlanning])
                toothPart.Visible = ShowImplant;
            else
                toothPart.Visible = true;
        }
    }

    private static List<System.Exception> CompoundExceptions(List<OpResult> loadResults)
    {
        var errors = new List<System.Exception>();
        foreach (var loadResult in loadResults) if (!loadResult.Success) errors.AddRange(loadResult.Errors);
        return errors;
    }

    private void RotateHandleToTargetAxisForHandleIfNecessary(Tooth tooth)
    {
        // Does nothing without a tooth, a target axis, or either part.
        if (tooth == null || TargetAxisForHandle == null) return;
        var sleevePart = tooth[Sleeve.PreviewToothPartType!.Value];
        var handlePart = tooth[DrillHandle.PreviewToothPartType!.Value];
        if (sleevePart == null || handlePart == null) return;

        var sleeveOcclusal = sleevePart.AxisOcclusal;
        // A tooth without a valid number falls back to quadrant 1.
        var standardAxisBuccal = ToothDirHelper.CalculateAxisBuccal(sleevePart.AxisMesial, sleeveOcclusal, tooth.HasValidToothNumber ? tooth.Quadrant : 1, out _);
        // The rotation matrix to apply here makes no use of the tooth's matrix from world, as all the calculations are done in the tooth's axis system
        var rotationMatrix = Matrix4.RotationWithPreferredAxis(standardAxisBuccal, TargetAxisForHandle.Value, sleeveOcclusal);

        // The rotation is composed onto the handle's transform, then baked into its mesh.
        handlePart.MatrixToWorld *= rotationMatrix;
        handlePart.ApplyTransformationToMesh();
    }
}
