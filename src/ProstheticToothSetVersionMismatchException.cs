using System;

namespace EvreNor
{

    /// <summary>
    /// Exception to throw when a valid prosthetic tooth set IS present, but the tag does NOT match the expected tag.
    /// </summary>
    /// <remarks>
    /// Symptoms may be logged simply as:
    /// ProstheticToothSetVersionMismatchException(ToothNumber=1, UniqueIdentifier=3234, ExpectedVersion=5, FoundVersion=3)
    /// </remarks>
    public class ProstheticToothSetVersionMismatchException : ProstheticToothSetMissingException
    {



        /// <summary>
        /// .ctor()
        /// </summary>
        /// <remarks>
        /// Designed to throw when a non-null and non-empty prosthetic uniqueIdentifier doesn't match the expected one.
        /// </remarks>
        public ProstheticToothSetVersionMismatchException(Tooth tooth, string uniqueIdentifier, string expectedVersion, string foundVersion)
            : base(tooth, uniqueIdentifier, "ProstheticToothSetVersionMismatchException(ToothNumber=" + tooth.ToothNumber + ", UniqueIdentifier=" + uniqueIdentifier + ", ExpectedVersion=" + expectedVersion + ", FoundVersion=" + foundVersion + ")")
        {
            // The full message is already built and passed to the base, so it can never be blank
            // and the base's default text is never used. Null versions show as empty slots, e.g.
            // ExpectedVersion=5, FoundVersion=. Catch blocks for the missing type also receive
            // this one.
            ExpectedVersion = expectedVersion;
            FoundVersion = foundVersion;
        }


        /// <summary>
        /// Current expected version by the app.
        /// </summary>
        public string ExpectedVersion { get; private set; }


        /// <summary>
        /// Version found on the prosthetic by the app.
        /// </summary>
        public string FoundVersion { get; private set; }
    }
}
