namespace EvreNor
{
    public enum EmergenceProfileMinThicknessMode
    {
        /// used by ArticulatorToothAdditionalData.HasDefaultValueForEmergenceProfileMinThicknessMode()
        /// hence it also indicates in-crown-gen value is used.
        Default = 0,
        /// <summary>
        /// Normal is 1, so it is not treated as the default even where it behaves like one.
        /// </summary>
        Normal = 1,
        /// strong is set into the template tooth in-crown-gen.
        Strong = 2, 
    }
}
