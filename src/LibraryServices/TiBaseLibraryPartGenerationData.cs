using System.Diagnostics.CodeAnalysis;
using DentalBaseDotNet;

namespace EvreNor.LibraryServices
{
    /// <summary>
    /// Data object representing the data needed to run <see cref="TiBaseLibraryPartGenerationService"/>
    /// </summary>
    public class TiBaseLibraryPartGenerationData
    {
        /// <summary>
        /// Values are stored exactly as given, with no normalization or validation.
        /// ExtractGenerationData passes both axes already normalized, and the generation code
        /// compares them as unit vectors.
        /// </summary>
        public TiBaseLibraryPartGenerationData(
            Vec3 occlusalAxisInLibraryCoordinates,
            Vec3 secondAngulationAxisInLibraryCoordinates,
            double screwChannelDiameter,
            double screwChannelBendPointHeight,
            double? screwChannelBendPointRadialPosition,
            double? minimalScrewChannelAngleInDeg,
            bool areGenerationSourceToothPartNormalsPointingInwards)
        {
            OcclusalAxisInLibraryCoordinates = occlusalAxisInLibraryCoordinates;
            SecondAngulationAxisInLibraryCoordinates = secondAngulationAxisInLibraryCoordinates;
            ScrewChannelDiameter = screwChannelDiameter;
            ScrewChannelBendPointHeight = screwChannelBendPointHeight;
            // When null, the bend point lies on the occlusal axis at the bend height only, and no
            // radial displacement is applied.
            ScrewChannelBendPointRadialPosition = screwChannelBendPointRadialPosition;
            // When null, the default screw channel direction is the occlusal axis itself, with no
            // rotation.
            MinimalScrewChannelAngleInDeg = minimalScrewChannelAngleInDeg;
            // When true, every generated part has its mesh orientation inverted.
            // ExtractGenerationData sets this from a negative support orientation.
            AreGenerationSourceToothPartNormalsPointingInwards = areGenerationSourceToothPartNormalsPointingInwards;
        }

        /// <summary>
        /// OcclusalAxis extracted from the <see cref="ImplantConfig"/>, given in the coordinate system of the library file the
        /// <see cref="ImplantConfig"/> came from.
        /// </summary>
        /// <remarks>
        /// This axis is normalized as there might be minor numerical abberations since it might have
        /// been computed using a SAT <see cref="RenderingFactory.ComputeImplantAxesOfToothScene"/>.
        /// </remarks>
        public Vec3 OcclusalAxisInLibraryCoordinates { get; }

        /// <summary>
        /// SecondAngulationAxis extracted from the <see cref="ImplantConfig"/>, given in the coordinate system of the library file the
        /// <see cref="ImplantConfig"/> came from.
        /// </summary>
        /// <remarks>
        /// This axis is normalized as there might be minor numerical abberations since it might have
        /// been computed using a SAT <see cref="RenderingFactory.ComputeImplantAxesOfToothScene"/>.
        /// </remarks>
        public Vec3 SecondAngulationAxisInLibraryCoordinates { get; }

        /// <inheritdoc cref="ImplantConfig.SelectedAngulatedScrewChannelDiameter">ImplantConfig.SelectedAngulatedScrewChannelDiameter</inheritdoc>
        public double ScrewChannelDiameter { get; }

        /// <inheritdoc cref="ImplantConfig.SelectedAngulatedScrewChannelBendPointHeight">
        /// ImplantConfig.SelectedAngulatedScrewChannelBendPointHeight
        /// </inheritdoc>
        public double ScrewChannelBendPointHeight { get; }

        /// <inheritdoc cref="ImplantConfig.SelectedAngulatedScrewChannelBendPointRadialPosition">
        /// ImplantConfig.SelectedAngulatedScrewChannelBendPointRadialPosition
        /// </inheritdoc>
        /// <remarks>
        /// Null if the angle between <see cref="SecondAngulationAxisInLibraryCoordinates"/> and
        /// <see cref="OcclusalAxisInLibraryCoordinates"/> equals zero
        /// </remarks>
        public double? ScrewChannelBendPointRadialPosition { get; }

        /// <inheritdoc cref="ImplantConfig.SelectedAxisScrewChannelMinUserAngle">ImplantConfig.SelectedAxisScrewChannelMinUserAngle</inheritdoc>
        public double? MinimalScrewChannelAngleInDeg { get; }

        /// <summary>
        /// True iff the <see cref="TiBaseLibraryPartGenerationService.GenerationSourceToothPartType"/> created by the
        /// <see cref="TiBaseLibraryPartGenerationService"/> have
        /// <see cref="ViewerObject.MeshOrientation">normals pointing inwards</see>.
        /// </summary>
        public bool AreGenerationSourceToothPartNormalsPointingInwards { get; }
    }
}
