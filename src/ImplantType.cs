using System;

namespace EvreNor
{
    /// <summary>
    /// This enum is serializable, so keep existing numbers and give new types fresh ones.
    /// </summary>
    [Serializable]
    public enum ImplantType
    {
        /// <summary>
        /// A negative value keeps a failed parse apart from every real type.
        /// </summary>
        UnknownDueToParseError = -1,
        /// <summary>
        /// Zero is what an uninitialised field or default(ImplantType) holds.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// ImplantMonoBlock, has no Custom Abutment
        /// </summary>
        None = 1,
        /// <summary>
        /// Types 3 to 8 pair CustomAbutment and WithoutAbutment variants as created, imported and
        /// manual; per their docs, only the manual pair saves no crown margin.
        /// </summary>
        StockAbutment = 2,
        /// <summary>
        /// manual implant abutment connector (no screw channel) and manual abutment connector both created from same STL
        /// and save abutment crown margin in implant planning xml
        /// </summary>
        CustomAbutment = 3,
        /// <summary>
        /// with abutment, defined implant base, has offset and screw channel, has no CustomAbutment
        /// save crown margin in implant planning xml
        /// </summary>
        WithoutAbutment = 4,
        /// <summary>
        /// manual implant abutment connector (no screw channel) and manual abutment connector both imported from same STL
        /// and save abutment crown margin in implant planning xml
        /// </summary>
        CustomAbutmentWithImport = 5,
        /// <summary>
        /// manual inline abutment connector with screw channel, defined implant base created from same STL,
        /// has offset and screw channel, has no CustomAbutment
        /// save crown margin in implant planning xml
        /// </summary>
        WithoutAbutmentWithImport = 6,
        /// <summary>
        /// manual implant abutment connector (no screw channel) and manual abutment connector both created by user itself
        /// no crown margin to save in implant planning xml
        /// </summary>
        CustomAbutmentManual = 7,
        /// <summary>
        /// Manual inline abutment connector with screw channel created from same STL, and defined implant base also created by user,
        /// and has offset and screw channel
        /// no crown margin to save in implant planning xml
        /// </summary>
        WithoutAbutmentManual = 8,
        /// <summary>
        /// CADPostAndCore connected to a MonoBlockCore
        /// </summary>
        PostAndCore = 9,
        /// <summary>
        /// Abutment Connector and abutment crown created by substructure scan file
        /// </summary>
        SubstructureScan = 10,
        /// <summary>
        /// Any Implant, currently only used if no specific implant type required
        /// </summary>
        AnyImplant = 11,
        /// <summary>
        /// Any AbutmentStandard
        /// </summary>
        AnyImplantAbutment = 12,
        /// <summary>
        /// Any BallAttachment
        /// </summary>
        BallAttachment = 13,
    }
}
