/*
 * Classifies Vec3 values in library data objects as valid points, valid directions or not
 * applicable. ValidateVec3 reads the named property by reflection and uses Point or Direction
 * attributes to choose a check. It then passes the value to ValidateAsPoint or
 * ValidateAsDirection, which can also be called directly. For ImplantConfig objects the attributes
 * are read from the corresponding IImplantLibraryEntry field rather than from the property itself.
 */
using System;
using System.Reflection;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using DentalConfig.Services.UI;

namespace EvreNor.LibraryServices
{
    /// <summary>
    /// Validates that <see cref="Vec3"/> in library data behave as expected
    /// </summary>
    public class Vec3ValidationService : IVec3ValidationService
    {
        /// <summary>
        /// Shared by the zero check and the unit-length check in ValidateAsDirection.
        /// </summary>
        const double Tolerance = 0.0001;

        internal IUIMessagingService UIMessagingService { get; }

        /// <summary>
        /// Instantiates a new <see cref="Vec3ValidationService"/>
        /// </summary>
        public Vec3ValidationService(IUIMessagingService uIMessagingService)
        {
            this.UIMessagingService = uIMessagingService;
        }

        #region Interface implementation

        /// <inheritdoc cref="IVec3ValidationService.ValidateVec3"/>
        public Vec3ValidationResult ValidateVec3(object libraryData, string propertyName)
        {
            // Throws for null data, an invalid ImplantConfig, a blank name or a name that is not a
            // property, so info below is never null.
            ThrowExceptionIfArgumentsAreInvalid(libraryData, propertyName);
            PropertyInfo info = libraryData.GetType().GetProperty(propertyName);
            // ImplantConfig properties with no corresponding library-entry field are skipped, so
            // HasImplantConfigAttribute is only asked about names whose corresponding field name
            // is non-null.
            if (libraryData is ImplantConfig && ImplantConfig.GetCorrespondingFieldNameInIImplantLibraryEntry(propertyName) == null)
                return Vec3ValidationResult.NotApplicable;
            // An attribute on a property that is neither Vec3 nor Vec3? is reported through
            // TraceAssert and then ignored.
            if ((HasAttribute<PointAttribute>(libraryData, info) || HasAttribute<DirectionAttribute>(libraryData, info))
                && !IsVec3Property(info))
            {
                UIMessagingService.TraceAssert("type must be Vec3 or Vec3? but is " + info.PropertyType.Name);
                return Vec3ValidationResult.NotApplicable;
            }
            if (!IsVec3Property(info))
                return Vec3ValidationResult.NotApplicable;
            Vec3? nullableVector = GetVec3Value(libraryData, info);
            if (nullableVector == null)
                return Vec3ValidationResult.NotApplicable; // don't return valid as to not call the successful callback
            // Point is tested before Direction, so a property carrying both is validated only as a
            // point.
            if (HasAttribute<PointAttribute>(libraryData, info))
                return ValidateAsPoint((Vec3)nullableVector);
            if (HasAttribute<DirectionAttribute>(libraryData, info))
                return ValidateAsDirection((Vec3)nullableVector);
            return Vec3ValidationResult.NotApplicable;
        }

        /// <inheritdoc cref="IVec3ValidationService.ValidateAsPoint"/>
        public Vec3ValidationResult ValidateAsPoint(Vec3 vec3)
        {
            if (vec3.isNaN_Or_Infinity)
                return Vec3ValidationResult.NanOrInfinityPoint;
            return Vec3ValidationResult.ValidVec3;
        }

        /// <inheritdoc cref="IVec3ValidationService.ValidateAsDirection"/>
        public Vec3ValidationResult ValidateAsDirection(Vec3 vec3)
        {
            // Checks run in the order NaN or infinity, near zero, then length: (0,0,1.00005)
            // passes because its length differs from 1 by 0.00005, while (0,0,1.001) gives
            // NonUnitaryDirection.
            if (vec3.isNaN_Or_Infinity)
                return Vec3ValidationResult.NanOrInfinityDirection;
            if (vec3.isAlmostZero(Tolerance))
                return Vec3ValidationResult.AlmostZeroDirection;
            if (!(vec3.Length - 1).IsAlmostZero(Tolerance))
                return Vec3ValidationResult.NonUnitaryDirection;
            return Vec3ValidationResult.ValidVec3;
        }

        #endregion

        #region Private

        private void ThrowExceptionIfArgumentsAreInvalid(object libraryData, string propertyName)
        {
            if (libraryData == default)
                throw new ArgumentNullException(nameof(libraryData));
            if (libraryData is ImplantConfig implantConfig && !implantConfig.IsValid)
                throw new ArgumentException($"{nameof(libraryData)} is not a valid {nameof(ImplantConfig)}");
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));
            Type dataType = libraryData.GetType();
            if (dataType.GetProperty(propertyName) == null)
                throw new ArgumentException($"{propertyName} is not a property of {dataType.Name}");
        }

        private bool HasAttribute<TAttribute>(object dataClass, PropertyInfo info) where TAttribute : Attribute, IVec3Attribute
        {
            if (dataClass is ImplantConfig)
                return HasImplantConfigAttribute<TAttribute>(info);
            return HasLibraryDataAttribute<TAttribute>(info);
        }

        private bool HasImplantConfigAttribute<TAttribute>(PropertyInfo info) where TAttribute : Attribute, IVec3Attribute
        {
            return ImplantConfig.GetCorrespondingFieldInIImplantLibraryEntry(info.Name).GetCustomAttribute<TAttribute>() != default;
        }

        private static bool HasLibraryDataAttribute<TAttribute>(PropertyInfo propertyInfo) where TAttribute : Attribute, IVec3Attribute
        {
            return propertyInfo.GetCustomAttribute<TAttribute>() != default;
        }

        private static bool IsVec3Property(PropertyInfo info)
        {
            Type propertyType = info.PropertyType;
            return propertyType == typeof(Vec3?) || propertyType == typeof(Vec3);
        }

        /// <summary>
        /// A Vec3 property is unboxed and lifted to Vec3?, so only a Vec3? property can yield null,
        /// which ValidateVec3 treats as NotApplicable.
        /// </summary>
        private static Vec3? GetVec3Value(object dataClass, PropertyInfo info)
        {
            if (info.PropertyType == typeof(Vec3))
                return (Vec3)info.GetValue(dataClass);
            return (Vec3?)info.GetValue(dataClass);
        }

        #endregion
    }
}
