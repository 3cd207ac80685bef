/*
 * Inconsistency carrying each chronology place from 1 up to the highest used place that no step
 * occupies.
 */
using System.Collections.Generic;

using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasHolesInChronology : ProtocolStepsInconsistencyBase<uint>
    {
        public HasHolesInChronology(List<uint> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
