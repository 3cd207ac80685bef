/*
 * Colouring rule that matches every ImplantPlanningCollisionObject and gives it the
 * "GenericCollisionObject" colour at Default priority.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Drawing;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class CollisionObjectDefaultRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // In the collision-object administrator the first applicable rule is accepted at any
            // priority, so this Default-priority colour can win there.
            bool retVal = ipt is ImplantPlanningCollisionObject;

            return retVal;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            var retVal = new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("GenericCollisionObject"), ImplantPlanningConstants.Priorities.Default);

            return retVal;
        }
    }
}
