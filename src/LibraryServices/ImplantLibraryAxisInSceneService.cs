using System.Linq;
using DentalBaseDotNet;
using DentalConfig.Services.UI;

namespace EvreNor.LibraryServices
{
    /// <summary>
    ///     Provides access to axis vectors associated with an implant library entry after transforming them
    ///     into the coordinate system of a specific library part mesh.
    /// </summary>
    public class ImplantLibraryAxisInSceneService : IImplantLibraryAxisInSceneService
    {
        #region Constructors



        /// <param name="libraryMeshService">Service used to query the current transformation of library meshes.</param>
        /// <param name="messagingService">Service used to report unexpected states.</param>
        public ImplantLibraryAxisInSceneService(ILibraryMeshService libraryMeshService, IUIMessagingService messagingService)
        {
            LibraryMeshService = libraryMeshService;
            MessagingService = messagingService;
        }



        #endregion

        #region Properties



        internal ILibraryMeshService LibraryMeshService { get; }



        internal IUIMessagingService MessagingService { get; }



        #endregion

        #region Methods



        /// <inheritdoc />
        public Vec3? GetProstheticAxisForTooth(Tooth tooth)
        {
            // A null tooth yields null rather than an exception, the same as a tooth with no
            // usable configuration or part.
            if (tooth == null)
                return null;

            // A stock abutment configuration wins over an abutment interface configuration, so a
            // tooth carrying both takes its axis from the stock abutment.
            var config = SelectImplantConfigFrom(tooth);
            if (config == null)
                return null;

            // The part may be any of the types in LibraryPartTypesToSearchFor, so the axis can
            // also be mapped through an abutment support part.
            var part = tooth.GetPartByType(LibraryPartTypesToSearchFor);
            if (part == null)
                return null;
            return GetProstheticAxisForLibraryPart(config, part);
        }



        /// <inheritdoc />
        public Vec3? GetProstheticAxisForLibraryPart(ImplantConfig config, ToothPart libraryPart)
        {
            // IsSelectionValid is checked before SelectedLibraryEntry is read. Only abutment
            // interface and stock abutment entries have a prosthetic axis; any other library type
            // returns null.
            if (config == null || config.SelectedAxisOcclusal.isNaN_Or_Infinity || !config.IsSelectionValid()
                || !(config.SelectedLibraryEntry.LibraryType is ImplantLibraryType.AbutmentInterface or ImplantLibraryType.StockAbutment)
                || libraryPart == null)
                return null;

            var axis = config.SelectedAxisOcclusal;
            // MultDirMatrix maps a direction and ignores translation. Normalizing afterwards keeps
            // the axis unit length even if the connection matrix scales.
            if (config.SelectedMatrixToSecondaryConnection != null)
                axis = config.SelectedMatrixToSecondaryConnection.Value.MultDirMatrix(axis);
            axis = axis.GetNormalized();

            return TransformAxisToLibraryPart(axis, libraryPart);
        }



        /// <inheritdoc />
        public Vec3? GetImplantAxisForLibraryPart(ImplantConfig config, ToothPart libraryPart)
        {
            // The implant axis is the raw occlusal axis with no secondary connection rotation;
            // TransformAxisToLibraryPart normalizes it.
            if (config == null || config.SelectedAxisOcclusal.isNaN_Or_Infinity || !config.IsSelectionValid() || libraryPart == null)
                return null;

            return TransformAxisToLibraryPart(config.SelectedAxisOcclusal, libraryPart);
        }



        /// <inheritdoc />
        public Vec3? GetImplantConnectionAxisForLibraryPart(ImplantConfig config, ToothPart libraryPart)
        {
            if (config == null || config.SelectedAxisOcclusal.isNaN_Or_Infinity || !config.IsSelectionValid() || libraryPart == null)
                return null;

            // Same mapping as the prosthetic axis, but without the library type restriction.
            var axis = config.SelectedAxisOcclusal;
            if (config.SelectedMatrixToSecondaryConnection != null)
                axis = config.SelectedMatrixToSecondaryConnection.Value.MultDirMatrix(axis);
            axis = axis.GetNormalized();

            return TransformAxisToLibraryPart(axis, libraryPart);
        }



        /// <summary>
        ///     Transforms an axis from the library part's local coordinate system into the current scene
        ///     coordinate system of the mesh.
        /// </summary>
        /// <param name="axis">Axis vector expressed in the library part's local coordinate system.</param>
        /// <param name="libraryPart">Library part used to determine the transformation and world matrix.</param>
        /// <returns>The transformed and normalized scene axis, or <see langword="null" /> when transformation data is unavailable.</returns>
        private Vec3? TransformAxisToLibraryPart(Vec3 axis, ToothPart libraryPart)
        {
            // A zero, NaN or infinite matrix cannot map a direction. Returning null here keeps a
            // NaN axis from reaching callers.
            var matrix = LibraryMeshService.GetTransformationAppliedToLibraryPartSinceLoaded(libraryPart);
            if (matrix == null || matrix.Value.isZero || matrix.Value.isNaN_Or_Infinity)
            {
                MessagingService.TraceAssert("Why was library part GetTransformationAppliedToLibraryPartSinceLoaded not possible?");
                return null;
            }

            // Order matters: the transform since load acts in the part's local frame and must come
            // before MatrixToWorld. The final normalize keeps the result unit length even when
            // either matrix scales.
            axis = matrix.Value.MultDirMatrix(axis);
            return libraryPart.MatrixToWorld.MultDirMatrix(axis).GetNormalized();
        }



        /// <summary>
        ///     Selects the most appropriate implant configuration stored on a tooth.
        /// </summary>
        /// <param name="tooth">Tooth to inspect.</param>
        /// <returns>A stock abutment configuration when present; otherwise the generic tooth implant configuration.</returns>
        private static ImplantConfig SelectImplantConfigFrom(Tooth tooth)
        {
            ImplantConfig config = null;
            // When ImplantConfigSetup exists, tooth.ImplantConfig is never read. A setup holding
            // neither config therefore yields null.
            if (tooth.ImplantConfigSetup != null)
            {
                config = tooth.ImplantConfigSetup.GetConfig(ToothPartType.StockAbutment);
                if (config == null)
                    config = tooth.ImplantConfigSetup.GetConfig(ToothPartType.AbutmentInterface);
            }
            else
                config = tooth.ImplantConfig;
            return config;
        }



        #endregion

        #region Fields



        /// <summary>
        ///     Contains the tooth part types that can provide a prosthetic axis in the current scene transformation.
        /// </summary>
        private static readonly ToothPartTypeCollection LibraryPartTypesToSearchFor = new ToothPartTypeCollection(ToothPartType.StockAbutment,
            ToothPartType.AbutmentInterface,
            ToothPartType.AbutmentSupport);



        #endregion
    }
}
