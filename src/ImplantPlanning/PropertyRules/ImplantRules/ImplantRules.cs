/*
 * Holds four colouring rules for implants. Each rule pairs a test on an ImplantPlanningToothPart
 * with a colour and a priority. ImplantPropertyAdministrator includes them in its default rule
 * set. Among the rules that apply, it keeps the one with the greatest priority, and with a
 * debugger attached it throws if two applicable rules share a priority.
 */
using System;

namespace EvreNor.ImplantPlanning.PropertyRules.ImplantRules
{
    #region implant
    /// <summary>
    /// Structure for the marked to be deleted implant.
    /// </summary>
    public class ImplantToBeDeletedRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // Only PlanningImplant instances qualify, so any other part type marked IsToBeDeleted
            // is not coloured by this rule.
            return ipt is EvreNor.ImplantPlanning.PlanningImplant && ipt.IsToBeDeleted;
        }

        public Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            return new Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(
                Config.ColorParams.GetColor("DeleteImplantProcessorImplantToBeDeletedColor"), ImplantPlanningConstants.Priorities.RidiculousHigh);
        }
    }

    /// <summary>
    /// Structure for the marked as moveable implant.
    /// </summary>
    public class ImplantMoveableRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            // Every moveable part that also collides matches both this rule and
            // ImplantMoveableAndCollidingRule, so their priorities decide which colour is used.
            return ipt.IsMoveable;
        }

        public Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            return new Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(
                Config.ColorParams.GetColor("ImplantFocusedColor"), ImplantPlanningConstants.Priorities.Medium);
        }
    }

    /// <summary>
    /// Structure for the marked as selected implant.
    /// </summary>
    public class ImplantSelectedRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            return ipt.IsSelected;
        }

        public Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            // Unlike the other rules, this colour is parsed from an HTML colour string in the
            // application settings; ColorTranslator.FromHtml throws if that string cannot be
            // parsed.
            return new Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(
                System.Drawing.ColorTranslator.FromHtml(Config.ApplicationSettings.DefaultSelectedColor), ImplantPlanningConstants.Priorities.Low);
        }
    }

    /// <summary>
    /// Structure for the marked as moveable implant.
    /// </summary>
    public class ImplantMoveableAndCollidingRule : IPropertyRule
    {
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            return ipt.IsMoveable && ipt.IsColliding;
        }

        public Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            return new Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(
                Config.ColorParams.GetColor("ImplantCollidingAndFocusedColor"), ImplantPlanningConstants.Priorities.VeryHigh);
        }
    }
    #endregion
}
