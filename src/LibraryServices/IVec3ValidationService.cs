using DentalBaseDotNet;
using System;

namespace EvreNor.LibraryServices;

public interface IVec3ValidationService
{
    /// <summary>
    /// Validates a Vec3 as a direction and returns the corresponding result. Throws a NotImplementedException when applied to invalid type
    /// </summary>
    /// <exception cref="NotImplementedException"></exception>
    Vec3ValidationResult ValidateAsDirection(Vec3 vec3);

    /// <summary>
    /// Validates a Vec3 as a point and returns the corresponding result. Throws a NotImplementedException when applied to invalid type
    /// </summary>
    /// <exception cref="NotImplementedException"></exception>
    Vec3ValidationResult ValidateAsPoint(Vec3 vec3);

    /// <summary>
    /// Validates a Vec3 using the appropriate validation method according to operation type defined in the <paramref name="libraryData"/>'s <paramref name="propertyName"/>'s EntryDataValidationAttribute. Throws a NotImplementedException when applied to invalid type or when operation type is invalid
    /// </summary>
    /// <exception cref="NotImplementedException"></exception>
    Vec3ValidationResult ValidateVec3(object libraryData, string propertyName);
}

/// <summary>
/// ValidVec3 has value zero, so a default-initialized result reads as valid.
/// </summary>
public enum Vec3ValidationResult
{
    ValidVec3,
    NotApplicable,
    /// <summary>
    /// Point and direction checks report NaN or infinity through separate members, so callers can
    /// tell which check failed.
    /// </summary>
    NanOrInfinityPoint,
    NanOrInfinityDirection,
    /// <summary>
    /// Direction failures are split between a near-zero length and a nonzero length other than one.
    /// </summary>
    AlmostZeroDirection,
    NonUnitaryDirection,
    Valid = ValidVec3
}
