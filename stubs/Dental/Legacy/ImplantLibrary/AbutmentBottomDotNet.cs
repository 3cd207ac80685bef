// Stand-in for the maker's Dental assembly, type Dental.Legacy.ImplantLibrary.AbutmentBottomDotNet: the screw-channel cut and the minimum-thickness mesh are
// operations of the native geometry kernel, which is not rebuilt. Both report RetVal.NotPerformed (callers turn that into RetValDotNetException) and leave the mesh unchanged.
using DentalBaseDotNet;

namespace Dental.Legacy.ImplantLibrary;

public partial class AbutmentBottomDotNet
{
    public static RetVal CutScrewChannelOutOfTiBaseSupportFlatBoundary(ViewerObject closedSupport, Vec3 screwChannelDirection, Vec3 screwChannelCenter, float radius, int screwChannelBaseTriangleLabel)
    {
        if (closedSupport == null || radius <= 0)
            return RetVal.INVALID_PARAMS;
        DentalConfig.ErrorReporting.AddSessionEvent("AbutmentBottomDotNet.CutScrewChannelOutOfTiBaseSupportFlatBoundary.NotAvailable");
        return RetVal.NotPerformed;
    }

    public static RetVal GenerateMinimumThicknessMeshOnTiBaseSupport(ViewerObject closedSupport, float minimumThickness, Vec3 occlusalAxis, bool normalsPointingInwards)
    {
        if (closedSupport == null || minimumThickness <= 0)
            return RetVal.INVALID_PARAMS;
        DentalConfig.ErrorReporting.AddSessionEvent("AbutmentBottomDotNet.GenerateMinimumThicknessMeshOnTiBaseSupport.NotAvailable");
        return RetVal.NotPerformed;
    }
}
