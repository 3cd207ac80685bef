using System;
using System.Drawing;
using DentalConfig;

namespace EvreNor.ImplantPlanning.PropertyRules
{
    #region StandardMode

    /// <summary>
    /// If the object is no AnchorPinSafetyDistanceObject, it is an ImplantPlanningSafetyDistanceObject, since no other type is possible.
    /// </summary>
    public class SafetyDistanceObjectDefaultRule : IPropertyRule
    {
        /// <summary>
        /// Matches both kinds of safety distance objects, whichever of the two it is.
        /// </summary>
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            return ipt is ImplantPlanningSafetyDistanceObject || ipt is AnchorPinSafetyDistanceObject;
        }

        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            return new Tuple<Color, ImplantPlanningConstants.Priorities>(
                Config.ColorParams.GetColor("ImplantPlanningImplantSafetyDistance"), ImplantPlanningConstants.Priorities.Default);
        }
    }
    #endregion
}
