/*
 * Inconsistency listing steps whose non-blank identifiers name more than one tool, where drill
 * handles are not counted.
 */
using System.Collections.Generic;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasStepWithTooManyTools : ProtocolStepsInconsistencyBase<ProtocolStep>
    {
        public HasStepWithTooManyTools(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
