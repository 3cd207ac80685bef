/*
 * Inconsistency listing steps that name no tool other than a drill handle, so a step with only a
 * handle lands here.
 */
using System.Collections.Generic;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasStepWithoutTools : ProtocolStepsInconsistencyBase<ProtocolStep>
    {
        public HasStepWithoutTools(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
