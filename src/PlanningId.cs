using System;

namespace EvreNor;

/// <summary>
/// A unique identifier of planning objects.
/// </summary>
[Serializable]
public abstract record PlanningId(Int32 Value)
{
    /// <summary>
    /// The raw ID.
    /// </summary>
    public Int32 Value { get; init; } = Value;
}
