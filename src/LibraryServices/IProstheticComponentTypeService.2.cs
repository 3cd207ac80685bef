/*
 * Classifies an implant configuration by its prosthetic component category, whether it is angled,
 * and its connection geometry. Each answer is nullable, so a caller must handle the case where no
 * result comes back.
 */
using DentalBaseDotNet;
using EvreNor.LibraryPartInfoNS;
using EvreNor.SurgicalGuide;
using welnodor;

namespace EvreNor.LibraryServices
{
	/// <summary>
	/// <see cref="InstallerForExternalComponentServices{T}"/>
	/// </summary>
	public interface IProstheticComponentTypeService
	{
		ProstheticComponentType? Categorize(ImplantConfig implantConfig);

		bool? IsAngledProstheticComponent(ImplantConfig implantConfig);

		ConnectionGeometryType? GetConnectionGeometryType(ImplantConfig implantConfig);
	}

	public enum ProstheticComponentType
	{
		/// <summary>
		/// Undefined is a category in its own right and is distinct from a null result from
		/// Categorize.
		/// </summary>
		Undefined,
		Implant,
		AngledImplant,
		CADAbutment,
		BridgeConnection,
		TiBase,
		AngledTiBase,
		MultiUnit,
		AngledMultiUnit,
		StockAbutment,
		AnchorPin,
		PostAndCore
	}

	public enum ConnectionGeometryType
	{
		NonEngaging,
		NonRotating,
		Engaging
	}
}
