/*
 * Classifies a valid implant configuration by prosthetic component type, angulation, connection
 * geometry and screw-channel angulation. It reads the configuration's library type, interface
 * flag, root keyword, secondary connection matrix, axes and the tooth part meshes it names. Each
 * public method returns null for a null or invalid configuration, and some also for configurations
 * outside their scope. Every check is a static helper reading only the configuration, so the class
 * holds no state and DefaultInstance can be reused.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using EvreNor.LibraryServices;

namespace EvreNor;

public partial class ProstheticComponentTypeService : IProstheticComponentTypeService
{
    public static IProstheticComponentTypeService DefaultInstance { get; } = new ProstheticComponentTypeService();

    /// <summary>
    /// The selectors are mutually exclusive: each pairs a library type with conditions the others
    /// rule out. At most one matches, so enumeration order does not change what Categorize returns.
    /// </summary>
    private static readonly Dictionary<ProstheticComponentType, Func<ImplantConfig, bool>> _selectors = new()
    {
        { ProstheticComponentType.Implant, IsImplant },
        { ProstheticComponentType.TiBase, IsTiBase },
        { ProstheticComponentType.DirectToImplant, IsDirectToImplant },
        { ProstheticComponentType.StockAbutment, IsStockAbutment},
        { ProstheticComponentType.MultiUnit, IsMultiUnit },
        { ProstheticComponentType.PostAndCore, IsPostAndCore },
    };

    /// <summary>
    /// A CADProsthetic configuration without interface whose keyword ends this way matches no
    /// selector, so Categorize returns Undefined.
    /// </summary>
    internal const string DirectToMultiUnitKeywordEnding = "_multiunit_support";

    public ProstheticComponentType? Categorize(ImplantConfig? implantConfig)
    {
        if (IsImplantConfigNullOrInvalid(implantConfig))
        {
            return null;
        }

        foreach (var (prostheticComponentType, selector) in _selectors)
        {
            if (selector(implantConfig))
            {
                return prostheticComponentType;
            }
        }

        return ProstheticComponentType.Undefined;
    }

    public bool? IsAngledProstheticComponent(ImplantConfig? implantConfig)
    {
        if (IsImplantConfigNullOrInvalid(implantConfig))
        {
            return null;
        }

        return IsAngled(implantConfig);
    }

    public ConnectionGeometryType? GetConnectionGeometryType(ImplantConfig? implantConfig)
    {
        if (IsImplantConfigNullOrInvalid(implantConfig))
        {
            return null;
        }

        // The arms are checked top to bottom: 0 gives NonEngaging, null or 1 gives NonRotating, -1
        // gives null, and 6 gives Engaging.
        return implantConfig.SelectedRotationLockCount switch
        {
            null => ConnectionGeometryType.NonRotating,
            0 => ConnectionGeometryType.NonEngaging,
            1 => ConnectionGeometryType.NonRotating,
            < 0 => null,
            _ => ConnectionGeometryType.Engaging,
        };
    }

    public ScrewChannelAngulationType? DetermineScrewChannelAngulationTypeForCADProsthetic(ImplantConfig? implantConfig)
    {
        if (IsImplantConfigNullOrInvalid(implantConfig) || GetLibraryType(implantConfig) != ImplantLibraryType.CADProsthetic)
        {
            return null;
        }

        // NotAngulated when no user angle limit is set and the screw axis is absent or aligned
        // with the occlusal axis; otherwise CustomFixed if a limit is set, else Unknown.
        return IsScrewChannelNotAngulated(implantConfig) ?
            ScrewChannelAngulationType.NotAngulated :
            IsUserDefinedScrewChannelAngleUpperBoundSpecified(implantConfig) ?
                ScrewChannelAngulationType.CustomFixed :
                ScrewChannelAngulationType.Unknown;
    }

    public bool? IsDirectToImplantUsingBlanksWithPremilledConnection(ImplantConfig? implantConfig)
    {
        // Also null for configurations that are not direct-to-implant.
        if (IsImplantConfigNullOrInvalid(implantConfig) || !IsDirectToImplant(implantConfig))
        {
            return null;
        }

        // True when a mesh file is named for either the interface part or the premill collider
        // part.
        return HasOrCanGenerate(implantConfig, ToothPartType.AbutmentInterface) ||
            HasOrCanGenerate(implantConfig, ToothPartType.AbutmentPremillCollider);
    }

    private static bool IsImplantConfigNullOrInvalid(ImplantConfig? implantConfig)
    {
        return implantConfig is null || !implantConfig.IsValid;
    }

    private static ImplantLibraryType GetLibraryType(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedLibraryEntry.LibraryType;
    }

    private static bool IsAngled(ImplantConfig implantConfig)
    {
        // A missing secondary connection matrix counts as identity and therefore not angled; the
        // comparison is in single precision.
        return !(implantConfig.SelectedMatrixToSecondaryConnection ?? Matrix4.Identity).isEqual_SinglePrecision(Matrix4.Identity);
    }

    private static bool IsCADProsthetic(ImplantConfig implantConfig)
    {
        return GetLibraryType(implantConfig) == ImplantLibraryType.CADProsthetic;
    }

    private static bool IsDirectToImplant(ImplantConfig implantConfig)
    {
        return IsCADProsthetic(implantConfig) &&
            !implantConfig.SelectedIsWithInterface &&
            !GetRootKeyword(implantConfig).EndsWith(DirectToMultiUnitKeywordEnding);
    }

    private static bool IsImplant(ImplantConfig implantConfig)
    {
        return GetLibraryType(implantConfig) == ImplantLibraryType.Implant;
    }

    private static bool IsTiBase(ImplantConfig implantConfig)
    {
        return IsCADProsthetic(implantConfig) && implantConfig.SelectedIsWithInterface;
    }

    private static bool IsStockAbutment(ImplantConfig implantConfig)
    {
        // Stock abutment libraries split on whether a support mesh is named: with one they are
        // StockAbutment, without one MultiUnit.
        return GetLibraryType(implantConfig) == ImplantLibraryType.StockAbutment && HasOrCanGenerate(implantConfig, ToothPartType.StockAbutmentSupport);
    }

    private static bool IsMultiUnit(ImplantConfig implantConfig)
    {
        return GetLibraryType(implantConfig) == ImplantLibraryType.StockAbutment && !HasOrCanGenerate(implantConfig, ToothPartType.StockAbutmentSupport);
    }

    private static bool IsPostAndCore(ImplantConfig implantConfig)
    {
        return GetLibraryType(implantConfig) == ImplantLibraryType.PostAndCore;
    }

    private static bool AreScrewChannelAndOcclusalAxesAligned(ImplantConfig implantConfig)
    {
        // The null-forgiving access is reached only after IsScrewChannelAxisSpecified returned
        // true in IsScrewChannelNotAngulated; both axes are normalized, so only direction counts.
        return implantConfig.SelectedAxisScrewChannel!.Value.GetNormalized().isEqual(implantConfig.SelectedAxisOcclusal.GetNormalized());
    }

    private static bool IsUserDefinedScrewChannelAngleUpperBoundSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannelMaxUserAngle != null;
    }

    private static bool IsScrewChannelAxisSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannel != null;
    }

    private static bool IsScrewChannelNotAngulated(ImplantConfig implantConfig)
    {
        return !IsUserDefinedScrewChannelAngleUpperBoundSpecified(implantConfig) &&
            (!IsScrewChannelAxisSpecified(implantConfig) || (
                AreScrewChannelAndOcclusalAxesAligned(implantConfig)
            ));
    }

    private static string GetRootKeyword(ImplantConfig implantConfig)
    {
        // A null keyword becomes empty so that EndsWith can be called on it.
        return implantConfig.SelectedLibraryEntry.Keyword ?? string.Empty;
    }

    private static bool HasOrCanGenerate(ImplantConfig implantConfig, ToothPartType toothPartType)
    {
        // True when the configuration names a non-empty mesh file for the part type.
        return !string.IsNullOrEmpty(implantConfig.GetFilenameOfTheMeshUsedFor(toothPartType));
    }
}
