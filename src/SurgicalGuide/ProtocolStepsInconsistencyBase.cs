/*
 * Generic base for protocol-step inconsistencies that exposes the given items as a read-only view.
 */
using System.Collections.ObjectModel;

namespace EvreNor.SurgicalGuide;

public abstract class ProtocolStepsInconsistencyBase<T> : IProtocolStepsInconsistency
{
    public ReadOnlyCollection<T> ItemsOfInterest
    {
        get;
    }

    protected ProtocolStepsInconsistencyBase(List<T> itemsOfInterest)
    {
        // AsReadOnly wraps the caller's list without copying it, so later changes to that list
        // show through.
        ItemsOfInterest = itemsOfInterest.AsReadOnly();
    }
}
