using System.Collections.Generic;

namespace EvreNor.LibraryServices
{
    /// <inheritdoc />
    public class ImplantLibraryTypeService : IImplantLibraryTypeService
    {
        #region Properties



        /// <inheritdoc />
        public IReadOnlyCollection<ImplantLibraryType> GenericLibraryTypes => GenericLibraryTypesStatic;



        /// <inheritdoc />
        public IReadOnlyCollection<ImplantLibraryType> NonGenericLibraryTypes => NonGenericLibraryTypesStatic;



        #endregion

        #region Methods



        /// <inheritdoc />
        public ImplantLibraryType? GetImplantLibraryTypeFromFile(string fullfilename)
        {
            // The result is not checked against GenericLibraryTypesStatic or
            // NonGenericLibraryTypesStatic. A type listed in neither array is returned unchanged.
            return GenericLibrarySigner.GetImplantLibraryTypeFromFile(fullfilename);
        }

        #endregion

        #region Fields

        /// <summary>
        ///     A static array of all implant library types that are NOT generic (non-generic types).
        /// </summary>
        internal static readonly ImplantLibraryType[] NonGenericLibraryTypesStatic =
        [
            ImplantLibraryType.CADProsthetic, ImplantLibraryType.Fixation, ImplantLibraryType.Implant,
            ImplantLibraryType.ModelAnalogLibrary, ImplantLibraryType.PostAndCore,
            ImplantLibraryType.StockAbutment
        ];

        /// <summary>
        ///     A static array of all implant library types that are generic (generic types).
        /// </summary>
        internal static readonly ImplantLibraryType[] GenericLibraryTypesStatic =
        [
            ImplantLibraryType.DrillProtocol, ImplantLibraryType.Sleeve,
            ImplantLibraryType.SurgicalKit
        ];

        #endregion
    }
}
