using System.Collections.Generic;

namespace EvreNor.ImplantPlanning.PropertyRules
{
    /// <summary>
    /// Implementation of a PropertyAdministrator.
    /// </summary>
    public abstract class PropertyAdministratorBase : IPropertyAdministrator
    {
        /// <summary>
        /// The default ruleset
        /// </summary>
        public List<IPropertyRule> _defaultRules = new List<IPropertyRule>();

        /// <summary>
        /// RenderEffectSettings depending on the handled object. Must be specified when using these classes.
        /// </summary>
        protected DentalConfig.RenderEffectSettings.RenderEffectSettings _renderEffectSettings = null;

        /// <summary>
        /// Checks the color of a ToothPart and applies the right color
        /// </summary>
        /// <param name="administrationItem">The ToothPart that shall be administrated</param>
        public abstract void ApplyRules(ImplantPlanningToothPart administrationItem);

        /// <summary>
        /// Returns the RenderEffectSettings for the handled object.
        /// </summary>
        public DentalConfig.RenderEffectSettings.RenderEffectSettings RenderEffectSettings
        {
            get
            {
                // Only throws with a debugger attached; otherwise it can return null when no
                // settings were loaded.
                if (_renderEffectSettings == null && System.Diagnostics.Debugger.IsAttached)
                {
                    throw new System.Exception("The RenderEffectsSettings of a PropertyAdministrator was called without a valid object, this should never happen");
                }
                return _renderEffectSettings;
            }
        }

        /// <summary>
        /// Returns a rule-set for a given administrator item
        /// </summary>
        /// <param name="administrationItem">ToothPart that shall be administrated</param>
        /// <returns>Rule-set</returns>
        public List<IPropertyRule> GetRulesToApply(ImplantPlanningToothPart administrationItem)
        {
            // A non-empty individual rule list replaces the default rules completely; an empty or
            // null list falls back to the defaults.
            if (administrationItem.IndividualImplantPlanningToothPartRules != null && administrationItem.IndividualImplantPlanningToothPartRules.Count > 0)
            {
                return administrationItem.IndividualImplantPlanningToothPartRules;
            }
            else
            {
                return this._defaultRules;
            }
        }
    }
}
