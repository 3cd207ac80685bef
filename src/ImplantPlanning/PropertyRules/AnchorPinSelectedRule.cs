/*
 * Colouring rule for the currently selected anchor pin, giving it the application's default
 * selection colour at Low priority.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Drawing;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class AnchorPinSelectedRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // A non-pin becomes null here and the property read throws, so callers must pass an
            // AnchorPin.
            bool colList = (ipt as AnchorPin).IsCurrentlySelected;

            return colList;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        { 
            var retVal = new Tuple<Color, ImplantPlanningConstants.Priorities>(ColorTranslator.FromHtml(Config.ApplicationSettings.DefaultSelectedColor), ImplantPlanningConstants.Priorities.Low);
            return retVal;
        }
    }
}
