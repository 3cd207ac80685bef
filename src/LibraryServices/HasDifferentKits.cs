/*
 * Inconsistency carrying the distinct kit keywords found when the steps name more than one kit.
 */
using System.Collections.Generic;

using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasDifferentKits : ProtocolStepsInconsistencyBase<string>
    {
        public HasDifferentKits(List<string> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
