/*
 * Picks the IPropertyRule instances that fit a planning tooth part and applies them to it.
 */
using System.Collections.Generic;

namespace EvreNor.ImplantPlanning.PropertyRules
{
    public interface IPropertyAdministrator
    {
        List<IPropertyRule> GetRulesToApply(ImplantPlanningToothPart administrationItem);
        void ApplyRules(ImplantPlanningToothPart administrationItem);
    }
}
