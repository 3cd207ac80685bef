/*
 * A rule that tests whether it applies to an implant planning tooth part and supplies a color
 * paired with a priority.
 */
using System;
using System.Drawing;
using EvreNor.ImplantLibraryUtility;
using DentalConfig.GenericLibrary;
using EvreNor.ImplantPlanning;
using EvreNor.SurgicalGuide;
using DentalBaseDotNet;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.ImplantPlanning
{
    public interface IPropertyRule
    {
        bool IsApplicable(ImplantPlanningToothPart ipt);
        Tuple<Color, ImplantPlanningConstants.Priorities> GetColor();
    }
}
