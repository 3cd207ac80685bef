/*
 * Inconsistency listing steps that have an implant driver identifier specified while their
 * chronology place is below the highest place.
 */
using System.Collections.Generic;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasImplantDriverInAnotherStepThanTheLastOne : ProtocolStepsInconsistencyBase<ProtocolStep>
    {
        public HasImplantDriverInAnotherStepThanTheLastOne(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
