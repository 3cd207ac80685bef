/*
 * Declares validation of an ImplantConfig alone, returning a ValidateResult.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices.Validation;

public interface IZygomaticImplantValidationService
{
    ValidateResult Validate(ImplantConfig implantConfig);
}
