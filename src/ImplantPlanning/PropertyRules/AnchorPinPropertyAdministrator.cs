/*
 * Colours anchor pins by choosing, from a fixed list of priority-ranked rules, the applicable one
 * with the highest priority. One lazily created instance fills the rule list and reads a default
 * material colour from the "Fixation.renderEffect" settings in its constructor. ApplyRules then
 * writes diffuse, dull and shiny colours onto a single pin.
 */
namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using DentalConfig;

    using Config = DentalConfig.Config;
    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    public class AnchorPinPropertyAdministrator : PropertyAdministratorBase
    {
        private static volatile AnchorPinPropertyAdministrator _instance;

        private Color _mattMaterialDefaultColor;

        private Color _shinyMaterialDefaultColor;

        public static IPropertyAdministrator Instance
        {
            // On a static accessor, Synchronized locks on the type, so concurrent first calls
            // create only one instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (_instance == null)
                {
                    _instance = new AnchorPinPropertyAdministrator();
                }

                return _instance;
            }
        }

        private AnchorPinPropertyAdministrator()
        {
            GetAnchorPinDefaultRuleSet().ForEach(rule => _defaultRules.Add(rule));

            if (Debugger.IsAttached)
            {
                // Counts the distinct priorities: four rules at High, VeryHigh, Medium and Low
                // form four groups and pass. Any shared priority gives fewer groups and throws,
                // but only when a debugger is attached.
                int count = _defaultRules.GroupBy(elem => elem.GetColor().Item2).Count();

                if (count != _defaultRules.Count)
                {
                    throw new Exception("The rule list must not have rules with equal priority");
                }
            }

            // The path is built by plain concatenation, so RenderEffectsDir has to end with its
            // own separator.
            _renderEffectSettings = global::DentalConfig.RenderEffectSettings.RenderEffectSettings.Load(Config.ApplicationSettings.RenderEffectsDir + "Fixation.renderEffect");
            // If loading yields null or no colour parameters, both default colours stay
            // Color.Empty.
            if (_renderEffectSettings != null && _renderEffectSettings.ColorParameters != null)
            {
                _mattMaterialDefaultColor = _renderEffectSettings.ColorParameters.FirstOrDefault(x => x.ShortName == "material_color").TypedValue;
                _shinyMaterialDefaultColor = _renderEffectSettings.ColorParameters.FirstOrDefault(x => x.ShortName == "material_color").TypedValue;
            }
        }

        public override void ApplyRules(ImplantPlanningToothPart administrationItem)
        {
            var implant = administrationItem as AnchorPin;
            if (implant == null && Debugger.IsAttached)
            {
                // debugger added as I am unable to reproduce the conditions in which this function is called with a non anchorpin object
                Debugger.Break();
            }

            if (implant == null)
            {
                return;
            }

            Color manufacturerColor = implant.ManufacturerColor;
            // An empty manufacturer colour falls back to the default read from the render effect.
            Color shiny = manufacturerColor.IsEmpty ? _shinyMaterialDefaultColor : manufacturerColor;

            // The winner starts as the ambient colour at Default priority. Only rules with a
            // strictly higher priority replace it, so a rule at Default priority can never win
            // here.
            var priorityDependantColor = new Tuple<Color, ImplantPlanningConstants.Priorities>(administrationItem.ColorAmbient, ImplantPlanningConstants.Priorities.Default);
            var colorToSet = new Tuple<Color, ImplantPlanningConstants.Priorities>(shiny, ImplantPlanningConstants.Priorities.Default);

            var rules = GetRulesToApply(implant);
            foreach (IPropertyRule item in rules)
            {
                if (item.IsApplicable(implant))
                {
                    // A later applicable rule replaces the winner only when its priority is
                    // strictly higher. A tie throws under a debugger and otherwise keeps the
                    // earlier rule, so list order decides ties.
                    if (item.GetColor().Item2 > priorityDependantColor.Item2)
                    {
                        priorityDependantColor = item.GetColor();
                        colorToSet = item.GetColor();
                    }
                    else
                    {
                        if (item.GetColor().Item2 == priorityDependantColor.Item2 && Debugger.IsAttached)
                        {
                            throw new Exception("Please make sure you don't have equal priorities for the same property!");
                        }
                    }
                }
            }

            // With no winning rule, diffuse gets the shiny colour and dull gets the ambient
            // colour; otherwise both get the winning rule's colour.
            implant.diffuseColor = colorToSet.Item1;
            implant.dullMaterialColor = priorityDependantColor.Item1;
            implant.shinyMaterialColor = shiny;
        }

        public static List<IPropertyRule> GetAnchorPinDefaultRuleSet()
        {
            return new List<IPropertyRule>()
            {
                // Priorities.High
                new CollisionColoringRule(),

                // Priorities.VeryHigh
                new AnchorPinMoveableAndCollidingRule(),

                // Priorities.Medium
                new AnchorPinMoveableRule(),

                // Priorities.Low
                new AnchorPinSelectedRule()
            };
        }
    }
}
