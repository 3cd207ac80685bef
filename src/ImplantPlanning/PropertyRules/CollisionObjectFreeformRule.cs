/*
 * Colouring rule for collision objects that allow freeforming, giving them the
 * "SinusSegmentationFreeformColor" colour at Medium priority.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Drawing;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class CollisionObjectFreeformRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // Both conditions are required; the type test comes first, so a null part gives false.
            bool retVal = ipt is ImplantPlanningCollisionObject && ipt.FreeformingAllowed;

            return retVal;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            // The colour is read from configuration anew on each call.
            var retVal = new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("SinusSegmentationFreeformColor"), ImplantPlanningConstants.Priorities.Medium);

            return retVal;
        }
    }
}
