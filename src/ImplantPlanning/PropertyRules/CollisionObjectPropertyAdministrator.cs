namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Runtime.CompilerServices;

    using ImplantPlanningConstants = EvreNor.ImplantPlanning.ImplantPlanningConstants;

    /// <summary>
    /// Singleton that colours generic collision objects. Only the diffuse colour is set, and the
    /// highest applicable priority wins.
    /// </summary>
    public class CollisionObjectPropertyAdministrator : PropertyAdministratorBase
    {
        private static volatile CollisionObjectPropertyAdministrator _instance;

        public static IPropertyAdministrator Instance
        {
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
            // The Default rule can never exceed this starting Default priority. Under a debugger,
            // an applicable Default rule throws the equal-priority exception.
            Tuple<Color, ImplantPlanningConstants.Priorities> colorToSet = new Tuple<Color, ImplantPlanningConstants.Priorities>(administrationItem.ColorAmbient, ImplantPlanningConstants.Priorities.Default);

            var potentialRules = GetRulesToApply(administrationItem);

            foreach (IPropertyRule item in potentialRules)
            {
                if (item.IsApplicable(administrationItem))
                {
                    // Strictly greater, so among equal priorities the first one applied is kept.
                    if (item.GetColor().Item2 > colorToSet.Item2)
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

            administrationItem.diffuseColor = colorToSet.Item1;
        }
    }
}
