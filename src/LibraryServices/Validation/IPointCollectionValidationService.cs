/*
 * Declares validation of one property, passed by reflection, on a library entry object.
 */
using DentalConfig.GenericLibrary;
using System.Reflection;

namespace EvreNor.LibraryServices.Validation;

public interface IPointCollectionValidationService
{
    public ValidateResult Validate(PropertyInfo propertyInfo, object libraryEntry);
}
