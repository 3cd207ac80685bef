using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor.SurgicalGuide;

public interface ISurgicalKitComponent
{
    string KitName { get; }
    string KitKeyword { get; }

    /// <summary>
    /// TagList is an IEnumerable, so callers that need several passes should materialize it first.
    /// </summary>
    IEnumerable<string> TagList { get; }

    /// <summary>
    /// Returns the color associated with the component, can return null if the value is not set.
    /// </summary>
    System.Drawing.Color? ReferenceColor { get; }

    /// <summary>
    /// Returns true if <see cref="ReferenceColor"/> is not null.
    /// </summary>
    bool ReferenceColorSpecified { get; }


    /// <summary>
    /// Returns the second color associated with the component, can return null if the value is not set.
    /// </summary>
    System.Drawing.Color? ReferenceColor2 { get; }

    /// <summary>
    /// Returns true if <see cref="ReferenceColor2"/> is not null.
    /// </summary>
    bool ReferenceColor2Specified { get; }

    void UpdateComponent(ISurgicalKitComponent backingComponent, Tooth backupTooth);
    /// <summary>
    /// Takes no arguments, so placement depends only on the component's current state.
    /// </summary>
    void PositionComponent();
}
