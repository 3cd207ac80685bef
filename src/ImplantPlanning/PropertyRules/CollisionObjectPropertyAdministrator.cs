/*
 * Colours collision objects through one lazily created instance that holds three rules. ApplyRules
 * sets only diffuseColor. It uses the colour of the applicable rule with the highest priority, or
 * the part's ambient colour when no rule applies.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Runtime.CompilerServices;

    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class CollisionObjectPropertyAdministrator : PropertyAdministratorBase
    {
        private static volatile CollisionObjectPropertyAdministrator _instance;

        public static IPropertyAdministrator Instance
        {
            // The accessor is static, so Synchronized locks on the type and concurrent first calls
            // build only one instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (_instance == null)
                {
                    _instance = new CollisionObjectPropertyAdministrator();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Registration order matters only for ties: at equal priority the earlier rule keeps the
        /// colour, or the run throws when a debugger is attached.
        /// </summary>
        private CollisionObjectPropertyAdministrator()
        {
            // Priorities.Default
            _defaultRules.Add(new CollisionObjectDefaultRule());

            // any Priority
            // Priorities.High,
            _defaultRules.Add(new CollisionColoringRule());

            // Priorities.Medium
            _defaultRules.Add(new CollisionObjectFreeformRule());
        }

        public override void ApplyRules(ImplantPlanningToothPart administrationItem)
        {
            // No colour is chosen until the first applicable rule supplies one; without any,
            // the ambient colour is used.
            Tuple<Color, ImplantPlanningConstants.Priorities> colorToSet = null;

            var potentialRules = GetRulesToApply(administrationItem);

            foreach (IPropertyRule item in potentialRules)
            {
                if (item.IsApplicable(administrationItem))
                {
                    // Unlike the anchor-pin administrator, this accepts the first applicable rule
                    // whatever its priority, so the Default-priority rule can supply the colour.
                    // Later rules must rank strictly higher to replace it.
                    if (colorToSet == null || item.GetColor().Item2 > colorToSet.Item2)
                    {
                        colorToSet = item.GetColor();
                    }
                    else
                    {
                        if (item.GetColor().Item2 == colorToSet.Item2 && Debugger.IsAttached)
                        {
                            throw new Exception("Please make sure you don't have equal priorities for the same property!");
                        }
                    }
                }
            }

            administrationItem.diffuseColor = colorToSet != null ? colorToSet.Item1 : administrationItem.ColorAmbient;
        }
    }
}
