using System;

namespace EvreNor;

/// <summary>
/// A unique identifier of an <see cref="OrthoRegionPart"/>.
/// </summary>
/// <param name="Value">The raw value of the identifier.</param>
[Serializable]
public record PlanningIdOrtho(Int32 Value) : PlanningId(Value)
{
    /// <inheritdoc/>
    public override string ToString()
    {
        // Single digits are padded: 7 gives "A07" and 12 gives "A12". A negative value such as -3
        // gives "A0-3".
        return Value < 10 ? $"A0{Value}" : $"A{Value}";
    }
}
