using DentalConfig;
using System;

namespace EvreNor
{
    /// <summary>
    /// After Undefined the values are implicit (None = 1, StockAbutment = 2, ...), so new members
    /// must go at the end.
    /// </summary>
    [Serializable]
    public enum ImplantType
    {
        /// <summary>
        /// Only an import that fails to parse gives this value; it is never a valid type.
        /// </summary>
        UnknownDueToParseError = -1,//if import fails!

        Undefined = 0,

        None,
        /// <summary>
        /// Outdated, it is same as CustomAbutmentManual
        /// </summary>
        StockAbutment,
        /// <summary>
        /// Outdated, it is same as CustomAbutmentManual
        /// </summary>
        CustomAbutment,
        /// <summary>
        /// Outdated, it is same as WithoutAbutmentManual
        /// </summary>
        WithoutAbutment,

        /// <summary>
        /// Abutment (should be automatically designed) + Crown ,
        /// Do not use anymore from the year 2014!
        /// Type can be changed in the future!
        /// </summary>
        CustomAbutmentWithImport,
        /// <summary>
        /// Implant only (because abutment is included),
        /// Do not use anymore from the year 2014!
        /// Type can be changed in the future!
        /// </summary>
        WithoutAbutmentWithImport,

        /// <summary>
        /// Abutment designed by user + crown scan,
        /// Type can be changed in the future!
        /// </summary>
        CustomAbutmentManual,
        /// <summary>
        /// Implant only,
        /// Type can be changed in the future!
        /// </summary>
        WithoutAbutmentManual,

        /// <summary>
        /// Outdated, it is same as CustomAbutmentManual
        /// </summary>
        PostAndCore,

        /// <summary>
        /// Outdated, just existing in case, not in use anymore
        /// Abutment together with substructure scan
        /// </summary>
        SubstructureScan,

        /// <summary>
        /// AnyImplant and AnyImplantAbutment come after the concrete types.
        /// </summary>
        AnyImplant,

        AnyImplantAbutment,

        BallAttachment
    }
}
