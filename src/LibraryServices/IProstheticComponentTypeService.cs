/*
 * Declares queries that classify an ImplantConfig by prosthetic component category, connection
 * geometry, screw channel angulation and two yes/no traits, next to the enums used as answers.
 */
namespace EvreNor.LibraryServices;

public interface IProstheticComponentTypeService
{
    /// <summary>
    /// Every query returns a nullable type, so callers must handle null as well as the Undefined or
    /// Unknown members.
    /// </summary>
    ProstheticComponentType? Categorize(ImplantConfig implantConfig);
    bool? IsAngledProstheticComponent(ImplantConfig implantConfig);
    ConnectionGeometryType? GetConnectionGeometryType(ImplantConfig implantConfig);
    ScrewChannelAngulationType? DetermineScrewChannelAngulationTypeForCADProsthetic(ImplantConfig implantConfig);
    bool? IsDirectToImplantUsingBlanksWithPremilledConnection(ImplantConfig implantConfig);
}

public enum ProstheticComponentType
{
    Undefined,
    Implant,
    DirectToImplant,
    TiBase,
    MultiUnit,
    StockAbutment,
    PostAndCore
}

public enum ScrewChannelAngulationType
{
    NotAngulated,
    WithFixedAngulation,
    WithVariableAngulation,
    CustomFixed,
    Unknown
}
