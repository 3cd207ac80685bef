namespace EvreNor.Libraries;

public static partial class Library
{
    /// <summary>
    /// Named groups of implant types.
    /// </summary>
    public partial class ImplantTypeCollection : List<ImplantType>
    {
        public ImplantTypeCollection(params ImplantType[] types) : base(types ?? Array.Empty<ImplantType>()) { }

        /// <summary>
        /// Implants whose abutment is not a stock part: designed (custom) abutments or none at all.
        /// </summary>
        public static ImplantTypeCollection ImplantWithoutAbutments => new ImplantTypeCollection(
            ImplantType.WithoutAbutment, ImplantType.WithoutAbutmentWithImport, ImplantType.WithoutAbutmentManual,
            ImplantType.CustomAbutment, ImplantType.CustomAbutmentWithImport, ImplantType.CustomAbutmentManual);
    }
}
