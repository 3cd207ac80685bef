using DentalBaseDotNet;
using System;
using System.Drawing;

namespace EvreNor.ImplantPlanning.PropertyRules
{
    /// <summary>
    /// Rule that selects the color for an object colliding.
    /// </summary>
    public class CollidingPropertyRule : IPropertyRule
    {
        /// <summary>
        /// Returns true if colliding.
        /// </summary>
        /// <param name="ipt"></param>
        /// <returns></returns>
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // A colliding implant is also matched by the implant default rule; the High priority
            // here outranks that rule's Default.
            return ipt.IsColliding;
        }

        /// <summary>
        /// Returns the color and priority of the collision color rule.
        /// </summary>
        /// <returns></returns>
        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            // The colour is read from the configuration on every call under this key, so a changed
            // colour setting shows on the next evaluation.
            return new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("ImplantPositioninProcessorCollidingToothPartsColor"), ImplantPlanningConstants.Priorities.High);
        }
    }
    /// <summary>
    /// Rule that selects the color for an implant moveable and colliding.
    /// </summary>
    public class ImplantMoveableAndCollidingRule : IPropertyRule
    {
        /// <summary>
        /// Returns true if both moveable and colliding.
        /// </summary>
        /// <param name="ipt"></param>
        /// <returns></returns>
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // Both flags must be set; a colliding part that is not moveable falls to the colliding
            // rule with High priority instead.
            return ipt.IsMoveable && ipt.IsColliding;
        }
        /// <summary>
        /// Returns the color and priority of the implant moveable and colliding rule.
        /// </summary>
        /// <returns></returns>
        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            //Very high priority! This rule can only be applied to one toothpart, the one that is
            //currently beeing positioned and collides.
            return new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("ImplantCollidingAndFocusedColor"), ImplantPlanningConstants.Priorities.VeryHigh);
        }
    }

    /// <summary>
    /// Rule that selects the default color for an implant.
    /// </summary>
    public class ImplantDefaultRule : IPropertyRule
    {
        /// <summary>
        /// Returns true when the object is an implant.
        /// </summary>
        /// <param name="ipt"></param>
        /// <returns></returns>
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // Matches on type only, whatever the collision or moveable state; its Default priority
            // lets any applicable collision rule win over it.
            return ipt is PlanningImplant;
        }
        /// <summary>
        /// Returns the color and priority of the implant default rule.
        /// </summary>
        /// <returns></returns>
        public Tuple<Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            // The key is "Implant", so implants without a collision show the configured implant
            // colour.
            return new Tuple<Color, ImplantPlanningConstants.Priorities>(Config.ColorParams.GetColor("Implant"), ImplantPlanningConstants.Priorities.Default);
        }
    }
}
