/*
 * Checks that a property marked with PointCollectionAttribute holds only valid points. Validate
 * reads the property by reflection and returns an empty result for unmarked or null properties.
 * Otherwise it asks the Vec3 validation service about each point, and a failure adds a single
 * verbose error issue whose message comes from the translation provider.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvreNor.LibraryServices.Validation
{
	public class PointCollectionValidationService : IPointCollectionValidationService
	{
		internal ITranslationProvider TranslationService { get; }
		internal IVec3ValidationService Vec3ValidationService { get; }

		public PointCollectionValidationService(
			ITranslationProvider translationService,
			IVec3ValidationService vec3ValidationService)
		{
			TranslationService = translationService;
			Vec3ValidationService = vec3ValidationService;
		}

		public ValidateResult Validate(
			PropertyInfo propertyInfo,
			object libraryEntry)
		{
			ArgumentNullException.ThrowIfNull(propertyInfo, nameof(propertyInfo));
			ArgumentNullException.ThrowIfNull(libraryEntry, nameof(libraryEntry));

			ValidateResult result = new ValidateResult();

			if (propertyInfo.GetCustomAttribute<PointCollectionAttribute>() == null)
			{
				return result;
			}

			object propertyValue = propertyInfo.GetValue(libraryEntry);
			if (propertyValue == null)
			{
				return result;
			}

			// A value that is not a sequence of Vec3 means the attribute is on the wrong property,
			// so it throws instead of reporting an issue.
			if (propertyValue is not IEnumerable<Vec3> value)
			{
				throw new InvalidOperationException(
					$"{propertyInfo.Name} cannot be annotated with {nameof(PointCollectionAttribute)}, " +
					$"because it is not an {nameof(IEnumerable)}");
			}

			// Any stops at the first bad point, so one issue covers every failure, and an empty
			// collection passes.
			if (value.Any(PointIsNotValid))
			{
				// The property name is translated too and fills the format slot of the translated
				// message.
				string message = TranslationService.StringFormat(
					"ValidateResult.PointCollection.SomeInvalidPoints",
					TranslationService[propertyInfo.Name]);

				ValidateResult.Issue issue = new ValidateResult.Issue
				{
					Entry = libraryEntry,
					Message = message,
					Severity = ValidateResult.Severity.Error,
					Verbosity = ValidateResult.VerbosityLevel.Verbose
				};

				result.Issues.Add(issue);
			}

			return result;
		}

		private bool PointIsNotValid(Vec3 point)
		{
			// Every result other than ValidVec3 counts as invalid.
			return !(Vec3ValidationService.ValidateAsPoint(point) == Vec3ValidationResult.ValidVec3);
		}
	}
}
