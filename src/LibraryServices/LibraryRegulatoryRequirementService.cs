/*
 * Finds which markets of an implant config's selected regulatory clearance impose a requirement on
 * one property, using IsRegulatoryRequirement attributes read by reflection from the corresponding
 * library-entry field.
 */
using DentalConfig;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvreNor.LibraryServices;

/// <inheritdoc />
public class LibraryRegulatoryRequirementService : ILibraryRegulatoryRequirementService
{
	/// <inheritdoc />
	public IEnumerable<string> GetRelevantMarkets(ImplantConfig implantConfig, string implantConfigPropertyName)
	{
		if (implantConfig == null || !implantConfig.IsValid)
		{
			return Enumerable.Empty<string>();
		}

		var fieldInfo = ImplantConfig.GetCorrespondingFieldInIImplantLibraryEntry(implantConfigPropertyName);

		if (fieldInfo == null)
		{
			return Enumerable.Empty<string>();
		}

		var regulatoryRequirements = fieldInfo
				.GetCustomAttributes<IsRegulatoryRequirement>()
				.Where(requirement => IsApplicable(requirement, implantConfig))
				.Select(requirement => requirement.Market);

		// Intersect keeps the clearance list's order and spelling, drops duplicates and ignores
		// case: a clearance of EU and US with requirement markets us and CA gives US.
		return ImplantLibraryRegulatoryClearance.ParseRegulatoryMarketList(implantConfig.SelectedRegulatoryClearance)
				.Intersect(regulatoryRequirements, System.StringComparer.InvariantCultureIgnoreCase)
				.ToArray();
	}

	private bool IsApplicable(IsRegulatoryRequirement requirement, ImplantConfig implantConfig)
	{
		return AreLibraryTypesMatching(requirement, implantConfig) && IsConditionMet(requirement, implantConfig);
	}

	private bool AreLibraryTypesMatching(IsRegulatoryRequirement requirement, ImplantConfig implantConfig)
	{
		return requirement.LibraryType == implantConfig.SelectedLibraryEntry.LibraryType;
	}

	private bool IsConditionMet(IsRegulatoryRequirement requirement, ImplantConfig implantConfig)
	{
		var conditionMethodName = requirement.Condition;
		// Condition names a parameterless ImplantConfig method that returns bool and is invoked by
		// reflection; with no condition the requirement always applies.
		return conditionMethodName == null || (bool)typeof(ImplantConfig).GetMethod(conditionMethodName).Invoke(implantConfig, new object[0]);
	}
}
