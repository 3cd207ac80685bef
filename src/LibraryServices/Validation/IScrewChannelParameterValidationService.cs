/*
 * Declares validation of an ImplantConfig that also takes a scene and returns a ValidateResult.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices.Validation;

public interface IScrewChannelParameterValidationService
{
    ValidateResult Validate(ImplantConfig implantConfig, IScene scene);
}
