/*
 * Colouring rule that matches any AnchorPin and supplies the configured
 * "ImplantForImplantPlanning" colour at Default priority.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Drawing;

    using DentalBaseDotNet;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class AnchorPinDefaultRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // A plain type test: a null part gives false, and subclasses of AnchorPin match too.
            bool retVal = ipt is AnchorPin;

            return retVal;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            // Builds a new tuple from configuration on each call; nothing is cached.
            var retVal = new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("ImplantForImplantPlanning"), ImplantPlanningConstants.Priorities.Default);

            return retVal;
        }
    }
}
