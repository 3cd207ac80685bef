/*
 * Rules test a planning tooth part and supply a colour with its priority.
 */
using System;
using System.Drawing;

namespace EvreNor.ImplantPlanning
{
    public interface IPropertyRule
    {
        bool IsApplicable(ImplantPlanningToothPart ipt);
        Tuple<Color, ImplantPlanningConstants.Priorities> GetColor();
    }
}
