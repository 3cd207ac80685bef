using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor.ImplantPlanning.PropertyRules
{
    /// <summary>
    /// Administrator for Implants in Upper and Lower
    /// </summary>
    public class ImplantPropertyAdministrator : PropertyAdministratorBase
    {
        private static volatile ImplantPropertyAdministrator _instance;
        private System.Drawing.Color _dullMaterialDefaultColor;
        private System.Drawing.Color _shinyMaterialDefaultColor;



        /// <summary>
        /// Singleton implementation
        /// </summary>
        public static IPropertyAdministrator Instance
        {
            // The getter is synchronized, so only one instance is created even when several
            // threads ask for it at once.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                if (_instance == null)
                {
                    _instance = new ImplantPropertyAdministrator();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Constructor with preset rules
        /// </summary>
        private ImplantPropertyAdministrator()
            : base()
        {
            // With a debugger attached, rules of equal priority make construction throw, because
            // the first of them would always hide the others.
            GetImplantDefaultRuleSet().ForEach(rule => _defaultRules.Add(rule));
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Check if there are two rules with the same priority. Only the first rule with the same priority is used, which can confuse the developer.
                if (_defaultRules.GroupBy(elem => elem.GetColor().Item2).Count() != _defaultRules.Count)
                {
                    throw new Exception($"The rule list must not have rules with equal priority");
                }
            }

            // Init RenderEffect settings
            _renderEffectSettings = DentalConfig.RenderEffectSettings.RenderEffectSettings.Load(Config.ApplicationSettings.RenderEffectsDir + "ImplantForImplantPlanning.renderEffect");
            // FirstOrDefault followed by TypedValue needs the render effect file to contain both
            // colour parameters, or the constructor fails.
            _dullMaterialDefaultColor = _renderEffectSettings.ColorParameters.FirstOrDefault(x => x.ShortName == "dull_material_color").TypedValue;
            _shinyMaterialDefaultColor = _renderEffectSettings.ColorParameters.FirstOrDefault(x => x.ShortName == "material_color").TypedValue;
        }

        /// <summary>
        /// Checks the color of the implant, and applies it, depending on various rules.
        /// </summary>
        /// <param name="administrationItem">The implant, which color has to be checked</param>
        public override void ApplyRules(ImplantPlanningToothPart administrationItem)
        {
            // A part that is not a PlanningImplant ends up null here and is left unchanged; with a
            // debugger attached it breaks first.
            var implant = administrationItem as PlanningImplant;
            if (implant == null && System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }

            if (implant == null)
            {
                return;
            }
            var defaultprio = EvreNor.ImplantPlanning.ImplantPlanningConstants.Priorities.Default;

            // An empty manufacturer colour falls back to the shiny default read from the render
            // effect file.
            var theImplantsManufacturerColor = implant.ManufacturerColor;

            var shinyMaterialColor = theImplantsManufacturerColor.IsEmpty
                ? _shinyMaterialDefaultColor
                : theImplantsManufacturerColor;

            var dullMaterialToApplyBecauseOfRules = new Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(_dullMaterialDefaultColor, defaultprio);
            var shinyMaterialToApplyBecauseOfRules = new Tuple<System.Drawing.Color, ImplantPlanningConstants.Priorities>(shinyMaterialColor, defaultprio);

            // A rule replaces the current colour only with a strictly higher priority, so the
            // order of the list matters only between rules with equal priority, where the first
            // one wins.
            foreach (IPropertyRule rule in GetRulesToApply(implant))
            {
                // Only apply rule, if it applies, of course
                if (rule.IsApplicable(implant))
                {
                    // Both the dull and the shiny colour take the winning rule's colour; with no
                    // applicable rule, the dull material keeps its default and the shiny one keeps
                    // the manufacturer colour.
                    if (rule.GetColor().Item2 > dullMaterialToApplyBecauseOfRules.Item2)
                    {
                        // Only apply new rule, if it has a higher priority then the one already applied.
                        dullMaterialToApplyBecauseOfRules = rule.GetColor();
                        shinyMaterialToApplyBecauseOfRules = rule.GetColor();
                    }
                    else if (rule.GetColor().Item2 == dullMaterialToApplyBecauseOfRules.Item2 && System.Diagnostics.Debugger.IsAttached)
                    {
                        // If the priority is the same, there are to rules for different conditions which have the same priority.
                        // This should be avoided, even if the result will be the same later when ToothPart.Color gets applied
                        throw new Exception($"Please make sure you don't have equal priorities for the same property!");
                    }
                }
            }

            implant.diffuseColor = shinyMaterialToApplyBecauseOfRules.Item1;
            implant.dullMaterialColor = dullMaterialToApplyBecauseOfRules.Item1;
            // The shiny material colour is always the manufacturer or default colour, whatever
            // rule won; only the diffuse colour carries the rule colour.
            implant.shinyMaterialColor = shinyMaterialColor;
        }

        /// <summary>
        /// Creates the default rule set for all Implants
        /// </summary>
        /// <returns>Rule-set</returns>
        public static List<IPropertyRule> GetImplantDefaultRuleSet()
        {
            // Priorities in this set: collision coloring as its rule defines it, moving and
            // colliding VeryHigh, moving Medium, marked for deletion RidiculousHigh, selected Low.
            // An implant marked for deletion therefore shows the deletion colour even while it is
            // selected or moving.
            return new List<IPropertyRule>()
                    {
                        new CollisionColoringRule() as IPropertyRule,
                        new ImplantRules.ImplantMoveableAndCollidingRule(),
                        new ImplantRules.ImplantMoveableRule(),
                        new ImplantRules.ImplantToBeDeletedRule(),
                        new ImplantRules.ImplantSelectedRule(),
                    };
        }
    }
}
