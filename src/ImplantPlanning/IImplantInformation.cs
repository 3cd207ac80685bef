/*
 * Declares a read-only view of one planned implant. It covers tooth numbering, calculated and
 * official length and diameter, manufacturer and model text, centre, bounding box and up axis in
 * space, a library dummy flag, part details and the configuration set for the part. Every member
 * is a getter, so each implementer decides how its values are produced.
 */
using DentalBaseDotNet;
using EvreNor.ImplantLibraryUtility;

namespace EvreNor.ImplantPlanning
{
    public interface IImplantInformation
    {
        int ToothNumber { get; }
        string ToothNumberForDisplay { get; }
        string ToothNumberAlongJaw { get; }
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
        string PartNumber { get;}
        string PartName { get;}
        string PartComment { get;}
        ImplantConfigSet ImplantConfigSetForThisPart { get; }
    }
}
