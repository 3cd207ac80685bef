/*
 * Builds exceptions whose message starts with the tooth's display number, then a text that
 * defaults to "Unknown", optionally wrapping an inner exception.
 */
using System;

namespace EvreNor
{
    public class ToothException : Exception
    {
        /// <summary>
        /// Chains to the two-argument constructor, giving a message such as "Error in ToothNo. 12 :
        /// Unknown" for a tooth displayed as 12.
        /// </summary>
        public ToothException(Tooth t) : this(t, "Unknown")
        {
        }

        public ToothException(Tooth t, string msg)
            : base("Error in ToothNo. " + t.ToothNumberForDisplay + " : " + msg)
        {
        }
        public ToothException(Tooth t, string msg, Exception exc)
            : base("Error in ToothNo. " + t.ToothNumberForDisplay + " : " + msg, exc)
        {
        }
    }
}
