/*
 * Exposes a read-only description of one implant for display and reporting: its tooth position,
 * its dimensions, manufacturer and part data, and its placement in space. Every member is a
 * getter, so a consumer can read the implant through it but cannot change it.
 */
using DentalBaseDotNet;
using DentalConfig.GenericLibrary;
using EvreNor.ImplantLibraryUtility;
using EvreNor.LibraryPartInfoNS;
using EvreNor.SurgicalGuide;
namespace EvreNor.ImplantPlanning
{
    public interface IImplantInformation
    {
        int ToothNumber { get; }
        string ToothNumberForDisplay { get; }
        string ToothNumberAlongJaw { get; }
        /// <summary>
        /// Numeric length used for computation; the formatted catalog value is a separate string,
        /// so the two are kept apart.
        /// </summary>
        double LengthCalculated { get; }
        string LengthOfficialForDisplay { get; }
        string Manufacturer { get; }
        string Model { get; }
        string SelectedTypeDisplayInformation { get; }
        string SelectedSubtypeDisplayInformation { get; }
        double DiameterCalculated { get; }
        string DiameterBodyOfficialForDisplay { get; }
        string DiameterPlatformOfficialForDisplay { get; }
        Vec3 ImplantCenter { get; }
        int QuadrantCoefficient { get; }
        OBox3 ObjectOrientedBoundingBox { get; }
        Vec3 AxisUp { get; }
        bool IsDummySpecifiedInLibrary { get; }
        string URL { get; }
        string PartNumber { get; }
        string PartName { get; }
        string PartComment { get; }
        ImplantConfigSet ImplantConfigSetForThisPart { get; }
    }
}
