/*
 * Reads a library entry's property by reflection. When the property carries a
 * CollectionMinCountAttribute, it counts the items in it and returns a result holding one
 * mandatory error issue if there are fewer than the attribute's minimum.
 */
using System.Collections;
using System.Reflection;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.GenericLibrary.Validation;

namespace EvreNor.ImplantProperties;

/// <summary>
/// Checks a library entry property marked [CollectionMinCount(n)] holds at least n items.
/// </summary>
public static partial class CollectionMinCountValidationService
{
    public static ValidateResult Validate(PropertyInfo propertyInfo, object libraryEntry)
    {
        var result = new ValidateResult();
        // A null property, a null entry or a property without the attribute yields a result with
        // no issues.
        if (propertyInfo == null || libraryEntry == null)
            return result;
        var attribute = propertyInfo.GetCustomAttribute<CollectionMinCountAttribute>(true);
        if (attribute == null)
            return result;

        // A missing collection counts as empty.
        int count = 0;
        if (propertyInfo.GetValue(libraryEntry) is IEnumerable items)
        {
            // An ICollection reports its count directly; any other sequence is enumerated once to
            // count it.
            if (items is ICollection collection)
                count = collection.Count;
            else
                foreach (var _ in items)
                    count++;
        }

        // Example: with MinCount 2 and a list of one item, 1 < 2, so one issue is added whose
        // message gets the translated property name, "2" and "1".
        if (count < attribute.MinCount)
        {
            var translation = ConfigBase.Translation;
            result.Issues.Add(new ValidateResult.Issue
            {
                Entry = libraryEntry,
                Message = translation.StringFormat("ValidateResult.CollectionMinCount.TooFewItems", translation[propertyInfo.Name], attribute.MinCount.ToString(), count.ToString()),
                Severity = ValidateResult.Severity.Error,
                Verbosity = ValidateResult.VerbosityLevel.Mandatory
            });
        }
        return result;
    }
}
