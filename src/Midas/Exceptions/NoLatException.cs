/*
 * Defines two exceptions for a tooth whose line around the tooth is unusable. Both pass through to
 * ToothException and build a default message naming the tooth when no message is given.
 */
namespace EvreNor.Midas.Exceptions
{
    /// <summary>
    /// Is thrown when we can't find the line around tooth for a particular tooth.
    /// </summary>
    public class LatNotAroundToothException : ToothException
    {
        public LatNotAroundToothException(int toothNumber, string message = null)
            : base(toothNumber, message ?? $"LAT of tooth {toothNumber} is not around the tooth")
        { }

        /// <summary>
        /// When the part has no tooth, the default message uses FallbackToothNumber in place of a
        /// tooth number.
        /// </summary>
        public LatNotAroundToothException(ToothPart toothPart, string message = null)
            : base(toothPart, message ?? $"LAT of tooth {toothPart.Tooth?.ToothNumber ?? FallbackToothNumber} is not around the tooth")
        { }
    }

    public class NoLatException : ToothException
    {
        public NoLatException(int toothNumber, string message = null)
            : base(toothNumber, message ?? $"Missing line around tooth {toothNumber}")
        { }
    }
}
