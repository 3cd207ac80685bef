/*
 * Colouring rule for any tooth part that both allows freeforming and is currently colliding,
 * giving it the "ImplantCollidingAndFocusedColor" colour at VeryHigh priority.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Drawing;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class AnchorPinMoveableAndCollidingRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // There is no type check, despite the rule's name, so any kind of part with both flags
            // set matches.
            bool retVal = ipt.FreeformingAllowed && ipt.IsColliding;

            return retVal;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            var retVal = new Tuple<Color, ImplantPlanningConstants.Priorities>(DentalConfig.Config.ColorParams.GetColor("ImplantCollidingAndFocusedColor"), ImplantPlanningConstants.Priorities.VeryHigh);
            return retVal;
        }
    }
}
