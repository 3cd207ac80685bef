/*
 * Colouring rule for anchor pins that allow freeforming, giving them the "ImplantFocusedColor"
 * colour at Medium priority.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Drawing;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class AnchorPinMoveableRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // The type test comes first and && short-circuits, so FreeformingAllowed is read only
            // for pins and a null part gives false.
            bool retVal = ipt is AnchorPin && ipt.FreeformingAllowed;

            return retVal;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            var retVal = new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("ImplantFocusedColor"), ImplantPlanningConstants.Priorities.Medium);
            return retVal;
        }
    }
}
