namespace EvreNor
{
    /// <summary>
    /// Configures wether the bridge bottom may be generated or not. 
    /// For Models or MockUp Bridges it is default disabled, because the bottom is often used for model bases.
    /// In all other cases it is either currently enforced or desired as default.
    /// If Possible the user should be able to alter the setting - like for given datasets with full anatomy or costum models.
    /// </summary>
    public enum ProstheticBridgeBottomGeneration
    {
        /// <summary>
        /// The usual ladder runs -2 forbidden, -1 off by default, 0 default, 1 on by default, 2
        /// enforced.
        /// </summary>
        Forbidden = -2,
        DisabledByDefault = -1,
        Default = 0,
        EnabledByDefault = 1,
        /// <summary>
        /// Values 11 and 21 below add tooth-to-tooth connectors to EnabledByDefault and Enforced;
        /// compare whole values, not digits.
        /// </summary>
        Enforced = 2,

        /// <summary>
        /// Default, bottom generation is enabled and in patient CAD the tooth to tooth connectors are created on the bottom (virtual gingiva surface).
        /// Dataset typically reduced anatomy. Applies to e.g. ProstheticBridgeCRWithToothConnectors in CRPatientCAD.
        /// </summary>
        EnabledByDefaultWithToothToToothConnectors = 11,
        /// <summary>
        /// Bottom generation is enforced and in patient CAD the tooth to tooth connectors are created on the bottom (virtual gingiva surface).
        /// Dataset typically reduced anatomy. Applies to e.g. ProstheticBridgeCRWithToothConnectors in CRPatientCAD when adapting a full dataset.
        /// </summary>
        EnforcedWithToothToToothConnectors = 21,
    }
}
