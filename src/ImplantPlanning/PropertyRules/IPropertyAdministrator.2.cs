/*
 * Selects the property rules that apply to a tooth part and applies them to it.
 */
using System.Collections.Generic;
using EvreNor;

namespace EvreNor.ImplantPlanning.PropertyRules
{
    public interface IPropertyAdministrator
    {
        List<IPropertyRule> GetRulesToApply(ImplantPlanningToothPart administrationItem);
        void ApplyRules(ImplantPlanningToothPart administrationItem);
        
    }
}
