/*
 * Checks that a zygomatic-implant choice on an implant configuration fits the library type and the
 * allowed teeth. Validate throws for a null or invalid configuration and returns an empty result
 * when no zygomatic choice is present. Otherwise it asks the component-type service how to
 * categorize the configuration. Issues carry messages from the translation service, and a result
 * holds at most one issue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices.Validation;

public class ZygomaticImplantValidationService(IProstheticComponentTypeService prostheticComponentTypeService, ITranslationProvider translationService) : IZygomaticImplantValidationService
{
    /// <summary>
    /// Tooth numbers greater than this count as lower-jaw teeth in GetAllowedLowerJawTeeth.
    /// </summary>
    private const int LastUpperJawTooth = 28;

    internal IProstheticComponentTypeService ProstheticComponentTypeService { get; } = prostheticComponentTypeService;

    internal ITranslationProvider TranslationService { get; } = translationService;

    public ValidateResult Validate(ImplantConfig implantConfig)
    {
        ArgumentNullException.ThrowIfNull(implantConfig);

        ThrowIfImplantConfigIsNotValid(implantConfig);

        var result = new ValidateResult();

        var isZygomaticImplant = implantConfig.SelectedIsZygomaticImplant;
        if (!isZygomaticImplant.HasValue)
        {
            // Either not implant or no selection was made yet
            return result;
        }

        // Reached only when a choice exists, true or false. Any category other than Implant gets
        // the issue whatever the choice is.
        var componentType = ProstheticComponentTypeService.Categorize(implantConfig);
        if (componentType != ProstheticComponentType.Implant)
        {
            result.Issues.Add(CreateIsZygomaticImplantSpecifiedIssue(implantConfig));
            return result;
        }

        var restrictedToTeeth = GetAllowedLowerJawTeeth(implantConfig);

        // A choice of false never produces this issue.
        if (isZygomaticImplant.Value && restrictedToTeeth.Count > 0)
        {
            result.Issues.Add(CreateLowerJawTeethAllowedIssue(implantConfig, restrictedToTeeth));
        }

        return result;
    }

    private static void ThrowIfImplantConfigIsNotValid(ImplantConfig implantConfig)
    {
        if (implantConfig.IsValid)
        {
            return;
        }

        throw new ArgumentException("implantConfig is not valid", nameof(implantConfig));
    }

    private ValidateResult.Issue CreateIsZygomaticImplantSpecifiedIssue(ImplantConfig implantConfig)
    {
        return new ValidateResult.Issue(implantConfig, TranslationService["ValidateResult.ZygomaticImplant.SpecifiedForOtherLibraryThanImplant"]);
    }

    private static ICollection<int> GetAllowedLowerJawTeeth(ImplantConfig implantConfig)
    {
        // For zygomatics (which are implants) DentalLibrary relies on passing non-implant teeth to restrictToTeeth
        // the below returns all teeth numbers from the lower jaw that are allowed, either as selected or as all teeth
        var restrictToTeeth = implantConfig.SelectedRestrictToTeethList.ToList();
        // No selection means every tooth is allowed, so the check falls back to the full
        // ToothSorter.AllToothNumbers list.
        if (restrictToTeeth.Count == 0)
        {
            restrictToTeeth = ToothSorter.AllToothNumbers;
        }

        // Example: a selection of 14, 36 and 46 keeps 36 and 46, and the message lists "36, 46".
        return restrictToTeeth.Where(tooth => tooth > LastUpperJawTooth).ToList();
    }

    private ValidateResult.Issue CreateLowerJawTeethAllowedIssue(ImplantConfig implantConfig, IEnumerable<int> allowedLowerJawTeeth)
    {
        return new ValidateResult.Issue(implantConfig, TranslationService.StringFormat("ValidateResult.ZygomaticImplant.LowerJawTeethAllowed", string.Join(", ", allowedLowerJawTeeth)));
    }
}
