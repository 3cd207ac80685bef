/*
 * Inconsistency listing steps placed after chronology place 1 that have a tissue punch identifier
 * specified.
 */
using System.Collections.Generic;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasTissuePunchInAnotherStepThanTheFirstOne : ProtocolStepsInconsistencyBase<ProtocolStep>
    {
        public HasTissuePunchInAnotherStepThanTheFirstOne(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
