using System;

namespace EvreNor
{
    

    /// <summary>
    /// Exception to throw when a valid prosthetic tooth set is missing for a given tooth.
    /// </summary>
    /// <remarks>
    /// Symptoms may be logged simply as:
    /// ProstheticToothSetMissing(ToothNumber=1, UniqueIdentifier=3234)
    /// -----
    /// Other version-mismatch styled exceptions may be thrown and might inherit from this base type.
    /// </remarks>
    public class ProstheticToothSetMissingException : Exception
    {
        


        /// <summary>
        /// .ctor()
        /// </summary>
        public ProstheticToothSetMissingException(Tooth tooth, string uniqueIdentifier)
            : this(tooth, uniqueIdentifier, customMessageOrNull: null)
        { }


        /// <summary>
        /// .ctor()
        /// </summary>
        /// <remarks>
        /// Designed to be a base class for other exceptions specifically around a prosthetic tooth [UniqueIdentifier] not matching the configured [ExpectedTag].
        /// </remarks>
        public ProstheticToothSetMissingException(Tooth tooth, string uniqueIdentifier, string customMessageOrNull)
            : base(String.IsNullOrWhiteSpace(customMessageOrNull) ? ("ProstheticToothSetMissing(ToothNumber=" + tooth.ToothNumber + ", UniqueIdentifier=" + uniqueIdentifier + ")") : customMessageOrNull)
        {
            // Tooth is dereferenced in the base-constructor message before this body runs, so a
            // null tooth throws NullReferenceException instead of building this exception. A blank
            // or whitespace custom message falls back to the default text, e.g.
            // ProstheticToothSetMissing(ToothNumber=1, UniqueIdentifier=3234); a null identifier
            // just leaves that slot empty in the text.
            Tooth = tooth;
            // The number is copied once here, so it keeps the value from construction even if the
            // Tooth object changes afterwards.
            ToothNumber = tooth.ToothNumber;
            UniqueIdentifier = uniqueIdentifier;
        }



        /// <summary>
        /// Tooth with the missing/mismatched prosthetic data.
        /// </summary>
        public Tooth Tooth { get; private set; }


        /// <summary>
        /// Tooth number (convenience shortcut to <see cref="Tooth"/>.ToothNumber).
        /// </summary>
        public int ToothNumber { get; private set; }


        /// <summary>
        /// Prosthetic identifier that was seen on the <see cref="Tooth"/> (or null if missing).
        /// </summary>
        public string UniqueIdentifier { get; private set; }


    }
}
