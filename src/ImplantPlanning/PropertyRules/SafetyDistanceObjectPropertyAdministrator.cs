using System;

namespace EvreNor.ImplantPlanning.PropertyRules
{
    /// <summary>
    /// Administrator for SaftyDistanceObjects
    /// </summary>
    public class SafetyDistanceObjectPropertyAdministrator : PropertyAdministratorBase
    {
        private static volatile SafetyDistanceObjectPropertyAdministrator _instance;

        public static IPropertyAdministrator Instance
        {
            // The getter is synchronized, so only one instance is created even when several
            // threads ask for it at once.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                if (_instance == null)
                {
                    _instance = new SafetyDistanceObjectPropertyAdministrator();
                }
                return _instance;
            }
        }

        private SafetyDistanceObjectPropertyAdministrator()
            : base()
        {
            // The default rule has Default priority, so the collision rule (High) beats it.
            this._defaultRules.Add(new SafetyDistanceObjectDefaultRule());
            this._defaultRules.Add(new CollisionColoringRule());
        }

        public override void ApplyRules(ImplantPlanningToothPart administrationItem)
        {
            // The ambient colour is kept until an applicable rule replaces it; among applicable
            // rules the one with the highest priority wins.
            var toApplyBecauseOfRules = new Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(administrationItem.ColorAmbient, ImplantPlanningConstants.Priorities.Default);
            bool ruleApplied = false;
            foreach (IPropertyRule rule in GetRulesToApply(administrationItem))
            {
                //Only apply rule, if it applies, of course
                if (rule.IsApplicable(administrationItem))
                {
                    if (!ruleApplied || rule.GetColor().Item2 > toApplyBecauseOfRules.Item2)
                    {
                        //Only apply new rule, if it has a higher priority then the one already applied.
                        toApplyBecauseOfRules = rule.GetColor();
                        ruleApplied = true;
                    }
                    else if (rule.GetColor().Item2 == toApplyBecauseOfRules.Item2 && System.Diagnostics.Debugger.IsAttached)
                    {
                        //If the priority is the same, there are to rules for different conditions which have the same priority.
                        //This should be avoided, even if the result will be the same later when ToothPart.Color gets applied
                        throw new Exception($"Please make sure you don't have equal priorities for the same property!");
                    }
                }
            }

            administrationItem.diffuseColor = toApplyBecauseOfRules.Item1;
        }
    }
}
