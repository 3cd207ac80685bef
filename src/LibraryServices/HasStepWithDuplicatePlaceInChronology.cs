/*
 * Inconsistency listing every step that shares its chronology place with at least one other step,
 * with all steps at that place included.
 */
using System.Collections.Generic;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasStepWithDuplicatePlaceInChronology : ProtocolStepsInconsistencyBase<ProtocolStep>
    {
        public HasStepWithDuplicatePlaceInChronology(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
