namespace EvreNor.ImplantPlanning.PropertyRules
{
    #region Mandibular Nervs

    /// <summary>
    /// Verifies, that the mandibular nerve is a left one
    /// If the nerve is not the left one, it's the right one.
    /// </summary>
    public class LeftNerveDefaultRule : IPropertyRule
    {
        /// <summary>
        /// Applies only to nerve objects, so any other part is never matched as left or right.
        /// </summary>
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            if (ipt is ImplantPlanningNerveObject &&
                (ipt as ImplantPlanningNerveObject).IsLeftNerve)
            {
                return true;
            }
            return false;
        }

        public System.Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            return new System.Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(
                Config.ColorParams.GetColor("MandibularNerveLeft"), ImplantPlanningConstants.Priorities.Default);
        }
    }

    /// <summary>
    /// Verifies, that the mandibular nerve is in a colliding status.
    /// </summary>
    public class NerveCollidingRule : IPropertyRule
    {
        /// <summary>
        /// Any part that is colliding matches this rule, not only nerves, so it also applies when
        /// used for another kind of part.
        /// </summary>
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            return ipt.IsColliding;
        }

        public System.Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            return new System.Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(
                Config.ColorParams.GetColor("MandibularNerveCollidingColor"), ImplantPlanningConstants.Priorities.High);
        }
    }

    /// <summary>
    /// Verifies, that the mandibular nerve is the right one.
    /// </summary>
    public class RightNerveDefaultRule : IPropertyRule
    {
        /// <summary>
        /// This is the exact complement of the left rule for nerve objects, so every nerve matches
        /// exactly one side rule.
        /// </summary>
        public bool IsApplicable(ImplantPlanningToothPart ipt)
        {
            if (ipt is ImplantPlanningNerveObject &&
                !(ipt as ImplantPlanningNerveObject).IsLeftNerve)
            {
                return true;
            }
            return false;
        }

        public System.Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities> GetColor()
        {
            return new System.Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(
                Config.ColorParams.GetColor("MandibularNerveRight"), ImplantPlanningConstants.Priorities.Default);
        }
    }
    #endregion
}
