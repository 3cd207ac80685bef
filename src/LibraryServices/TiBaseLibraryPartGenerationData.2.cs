/*
 * Immutable holder for the inputs used to generate a TiBase library part: two axes in library
 * coordinates, screw channel diameter and bend point height, an optional bend point radial
 * position, an optional minimal channel angle in degrees, and a flag for the direction of the
 * source tooth part normals.
 */
using DentalBaseDotNet;

namespace EvreNor.LibraryServices
{
    public class TiBaseLibraryPartGenerationData
    {
        public Vec3 OcclusalAxisInLibraryCoordinates { get; }
        public Vec3 SecondAngulationAxisInLibraryCoordinates { get; }
        public double ScrewChannelDiameter { get; }
        public double ScrewChannelBendPointHeight { get; }
        /// <summary>
        /// Null means no value was given. This type supplies no default for it or for the minimal
        /// angle.
        /// </summary>
        public double? ScrewChannelBendPointRadialPosition { get; }
        public double? MinimalScrewChannelAngleInDeg { get; }
        public bool AreGenerationSourceToothPartNormalsPointingInwards { get; }
        
        /// <summary>
        /// Stores every argument exactly as given, with no validation or normalization of the axes
        /// or the numbers.
        /// </summary>
        public TiBaseLibraryPartGenerationData(Vec3 occlusalAxisInLibraryCoordinates, Vec3 secondAngulationAxisInLibraryCoordinates, double screwChannelDiameter, double screwChannelBendPointHeight, double? screwChannelBendPointRadialPosition, double? minimalScrewChannelAngleInDeg, bool areGenerationSourceToothPartNormalsPointingInwards)
        {
            OcclusalAxisInLibraryCoordinates = occlusalAxisInLibraryCoordinates;
            SecondAngulationAxisInLibraryCoordinates = secondAngulationAxisInLibraryCoordinates;
            ScrewChannelDiameter = screwChannelDiameter;
            ScrewChannelBendPointHeight = screwChannelBendPointHeight;
            ScrewChannelBendPointRadialPosition = screwChannelBendPointRadialPosition;
            MinimalScrewChannelAngleInDeg = minimalScrewChannelAngleInDeg;
            AreGenerationSourceToothPartNormalsPointingInwards = areGenerationSourceToothPartNormalsPointingInwards;
        }
    }
}
