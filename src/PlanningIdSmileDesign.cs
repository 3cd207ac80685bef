using System;

namespace EvreNor
{
    /// <summary>
    /// A unique identifier for an <see cref="ISmileDesignRegionPart"/>.
    /// </summary>
    /// <param name="Value">The internal identifier of this object.</param>
    [Serializable]
    public record PlanningIdSmileDesign(Int32 Value) : PlanningId(Value)
    {
        /// <inheritdoc/>
        public override string ToString()
        {
            // Same padding with prefix I: 5 gives "I05" and 23 gives "I23". A negative value such
            // as -3 gives "I0-3".
            return Value < 10 ? $"I0{Value}" : $"I{Value}";
        }
    }
}
