/*
 * Colouring rule for colliding tooth parts of any kind, giving them the
 * "ImplantPlanningCollidingToothPartsColor" colour at High priority; both administrators list it.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Drawing;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class CollisionColoringRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // Parts flagged KeepsOriginalColorEvenOnCollision are skipped even while colliding, so
            // another rule or the fallback colours them.
            bool retVal = ipt.IsColliding && !ipt.KeepsOriginalColorEvenOnCollision;

            return retVal;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            var retVal = new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("ImplantPlanningCollidingToothPartsColor"), ImplantPlanningConstants.Priorities.High);
            return retVal;
        }
    }
}
