using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using DentalConfig.GenericLibrary;
using EnumerableExtensions;

namespace EvreNor.LibraryServices
{
    /// <summary>
    ///     Determines the compatibility relationship between two implant library configurations.
    /// </summary>
    public class ImplantLibraryCompatibilityService : IImplantLibraryCompatibilityService
    {
        #region Constructors



        /// <param name="translationProvider">Provider used to query translated validation messages.</param>
        public ImplantLibraryCompatibilityService(ITranslationProvider translationProvider)
        {
            TranslationProvider = translationProvider;
        }



        #endregion

        #region Properties



        internal ITranslationProvider TranslationProvider { get; }



        #endregion

        #region Methods



        /// <inheritdoc />
        public IImplantLibraryInterchangeabilityValue<ImplantConfig> AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(
            ImplantConfig left, ImplantConfig right)
        {
            ArgumentNullException.ThrowIfNull(left);
            ArgumentNullException.ThrowIfNull(right);

            var leftConnections = left.SelectedImplantConnectionIDs;
            var rightConnections = right.SelectedImplantConnectionIDs;

            // Checked before the intersection. Otherwise an empty list would give an empty
            // intersection and be reported as a connection incompatibility instead of
            // undetermined.
            if (leftConnections.Count == 0 || rightConnections.Count == 0)
                return new ImplantLibraryUndeterminedConnectionCompatibility<ImplantConfig>(left, right);
            // One shared connection ID is enough to continue.
            if (!leftConnections.Intersect(rightConnections).Any())
                return new ImplantLibraryConnectionIncompatibility<ImplantConfig>(left, right);


            var leftAsymmetricAxis = left.SelectedAxisAsymmetric;
            var rightAsymmetricAxis = right.SelectedAxisAsymmetric;

            var leftRotationOffset = left.SelectedReferenceRotationOffset;
            var rightRotationOffset = right.SelectedReferenceRotationOffset;

            var leftHeightOffset = left.SelectedReferenceHeightOffset;
            var rightHeightOffset = right.SelectedReferenceHeightOffset;


            // Any single difference means the libraries are interchangeable only after a reference
            // coordinate system transformation. The tolerances are exclusive: height offsets 1.00
            // and 1.02 differ by 0.02 > 0.01 and need a transformation; a difference of exactly
            // 0.01 does not.
            if (!leftAsymmetricAxis.isEqual_SinglePrecision(rightAsymmetricAxis)
                || Math.Abs(leftRotationOffset - rightRotationOffset) > AcceptableReferenceRotationOffsetDeviation
                || Math.Abs(leftHeightOffset - rightHeightOffset) > AcceptableReferenceHeightOffsetDeviation)
                return new ImplantLibraryInterchangeabilityWithReferenceCoordinateSystemTransformation<ImplantConfig>(left, right);

            return new ImplantLibraryInterchangeabilityWithoutReferenceCoordinateSystemTransformation<ImplantConfig>(left, right);
        }



        /// <inheritdoc />
        public ImplantConfig FindFirstCompatibleImplant(IGenericLibrary<ImplantConfig> implantLibrary, string compatiblityIDOrImplantID,
            out bool isCompatibilityID)
        {
            ArgumentNullException.ThrowIfNull(implantLibrary);

            // Set before the early return, so a blank ID always leaves the out value false.
            isCompatibilityID = false;
            if (string.IsNullOrWhiteSpace(compatiblityIDOrImplantID))
                return null;

            // The first match in Entries order wins. The comparison is ordinal and case-sensitive
            // against the compatibility ID or implant ID.
            var foundImplantConfig =
                implantLibrary.Entries.FirstOrDefault(implantConfig => string.Equals(compatiblityIDOrImplantID, implantConfig.GetCompatibilityIDOrImplantID()));
            // True only when the matched entry's compatibility ID equals the input. It is false
            // when the match came through the implant ID or nothing matched.
            isCompatibilityID = string.Equals(compatiblityIDOrImplantID, foundImplantConfig?.SelectedImplantCompatibilityID);

            return foundImplantConfig;
        }



        /// <inheritdoc />
        public void LookForCompatibilityInLibraryFolderAndUpdateValidateResult(IGenericLibrary<ImplantConfig> implantLibrary,
            string compatiblityIDOrImplantID, object libraryEntryBeingValidated, ValidateResult validateResult)
        {
            ArgumentNullException.ThrowIfNull(implantLibrary);
            ArgumentNullException.ThrowIfNull(validateResult);

            // A null or blank ID finds nothing, so it is recorded as a not-found error with that
            // ID in the message.
            var implantConfig = FindFirstCompatibleImplant(implantLibrary, compatiblityIDOrImplantID, out _);
            if (implantConfig != null)
                return;

            var message = TranslationProvider.StringFormat("ValidateResult.ImplantConfig.NotFound", compatiblityIDOrImplantID);
            var issue = new ValidateResult.Issue(libraryEntryBeingValidated, message, ValidateResult.Severity.ERROR);

            validateResult.Issues.Add(issue);
        }



        /// <inheritdoc />
        public void LookForCompatibilitiesInLibraryFolderAndUpdateValidateResult(IGenericLibrary<ImplantConfig> implantLibrary,
            IEnumerable<string> compatiblityIDsOrImplantIDs, object libraryEntryBeingValidated, ValidateResult validateResult)
        {
            ArgumentNullException.ThrowIfNull(implantLibrary);
            ArgumentNullException.ThrowIfNull(validateResult);

            // A null or empty list adds no issues, but null arguments are still rejected above.
            // Each missing ID gets its own issue, duplicates included.
            if (compatiblityIDsOrImplantIDs.IsNullOrEmpty())
                return;

            foreach (var compatiblityIDOrImplantID in compatiblityIDsOrImplantIDs)
                LookForCompatibilityInLibraryFolderAndUpdateValidateResult(implantLibrary, compatiblityIDOrImplantID, libraryEntryBeingValidated, validateResult);
        }



        #endregion

        #region Fields



        /// <summary>
        ///     The maximum permitted difference between two reference rotation offsets for two libraries to be considered interchangeable.
        /// </summary>
        internal const double AcceptableReferenceRotationOffsetDeviation = 0.1;

        /// <summary>
        ///     The maximum permitted difference between two reference height offsets for two libraries to be considered interchangeable.
        /// </summary>
        internal const double AcceptableReferenceHeightOffsetDeviation = 0.01;



        #endregion
    }



    /// <summary>
    ///     Indicates that the two libraries do not share any implant connection.
    /// </summary>
    /// <typeparam name="TLibrary">The library entry type being compared.</typeparam>
    /// <param name="Left">The first library being compared.</param>
    /// <param name="Right">The second library being compared.</param>
    public record ImplantLibraryConnectionIncompatibility<TLibrary>(TLibrary Left, TLibrary Right) : ImplantLibraryInterchangeabilityValueBase<TLibrary>(Left, Right)
        where TLibrary : class;



    /// <summary>
    ///     Provides the base type for all library interchangeability comparison results.
    /// </summary>
    /// <typeparam name="TLibrary">The library entry type being compared.</typeparam>
    public abstract record ImplantLibraryInterchangeabilityValueBase<TLibrary> : IImplantLibraryInterchangeabilityValue<TLibrary> where TLibrary : class
    {
        #region Constructors



        /// <param name="left">The first library being compared.</param>
        /// <param name="right">The second library being compared.</param>
        protected ImplantLibraryInterchangeabilityValueBase(TLibrary left, TLibrary right)
        {
            // Both sides are required, so every comparison result carries both configurations.
            ArgumentNullException.ThrowIfNull(left);
            ArgumentNullException.ThrowIfNull(right);

            leftLibrary = left;
            rightLibrary = right;
        }



        #endregion

        #region Properties



        public TLibrary Left => leftLibrary;

        public TLibrary Right => rightLibrary;



        #endregion

        #region Fields



        private readonly TLibrary leftLibrary;

        private readonly TLibrary rightLibrary;



        #endregion
    }



    /// <summary>
    ///     Indicates that two libraries are compatible and share the same reference coordinate system definitions.
    /// </summary>
    /// <typeparam name="TLibrary">The library entry type being compared.</typeparam>
    /// <param name="Left">The first library being compared.</param>
    /// <param name="Right">The second library being compared.</param>
    public record ImplantLibraryInterchangeabilityWithoutReferenceCoordinateSystemTransformation<TLibrary>(TLibrary Left, TLibrary Right) : ImplantLibraryInterchangeabilityValueBase<TLibrary>(
        Left, Right) where TLibrary : class;



    /// <summary>
    ///     Indicates that two libraries are compatible but do not share all reference coordinate system definitions.
    /// </summary>
    /// <typeparam name="TLibrary">The library entry type being compared.</typeparam>
    /// <param name="Left">The first library being compared.</param>
    /// <param name="Right">The second library being compared.</param>
    public record ImplantLibraryInterchangeabilityWithReferenceCoordinateSystemTransformation<TLibrary>(TLibrary Left, TLibrary Right) : ImplantLibraryInterchangeabilityValueBase<TLibrary>(
        Left, Right)
        where TLibrary : class;



    /// <summary>
    ///     Indicates that the compatibility of two libraries could not be determined because one of them has no connections.
    /// </summary>
    /// <typeparam name="TLibrary">The library entry type being compared.</typeparam>
    /// <param name="Left">The first library being compared.</param>
    /// <param name="Right">The second library being compared.</param>
    public record ImplantLibraryUndeterminedConnectionCompatibility<TLibrary>(TLibrary Left, TLibrary Right) : ImplantLibraryInterchangeabilityValueBase<TLibrary>(Left, Right)
        where TLibrary : class;
}
