namespace EvreNor
{
    /// <summary>
    /// Why do we need a mode for the CopyInWizard?
    /// It's better to show the wizard once in the <b>[Copy in Project explorer]</b> command. This is because you might want to copy
    /// model 1 from project 1 to project 2 and then model 2 from project 1 to project 2, so from the same
    /// source to the same target: you don't want the wizard. We had this feature ower version 1 of the dental software.
    /// This is valid if you deal with the merging of scans together. You can use the copy in project file command like
    /// cut and paste, making it possible to create new projects from old. For each copy you need a new wizard.
    /// </summary>
    public enum CopyInWizardMode
    {
        /// <summary>
        /// Explicit values are set, so Disabled (-1) and Skipped (5) keep their meaning when the
        /// number is stored; renumbering changes how stored values are read back.
        /// </summary>
        Disabled = -1,
        Default = 0,
        CopyAsPreop = 1,
        /// <summary>
        /// The scans from one project are transformed to a new Position. The direct match option in the wizard can be used 
        /// as well as pre-op data or a Face Scan
        /// </summary>
        CopyAsDirectCopy = 2,
        /// <summary>
        /// The gap from 2 to 5 leaves 3 and 4 unused; a new member placed there would take over
        /// values that may already be stored.
        /// </summary>
        Skipped = 5,
    }
}
