namespace EvreNor.ImplantPlanning.PropertyRules
{
    using System;

    /// <summary>
    /// Enumerates properties that affect how something is visualized. Used for events indicating that such a property has changed.
    /// </summary>
    public class ImplantPlanningPropertyEventArgs : EventArgs
    {
        /// <summary>
        /// Properties that affect how e.g. an <see cref="ImplantPlanningToothPart"/> is visualized.
        /// </summary>
        public DependentProperty Property { get; set; }

        /// <summary>
        /// Names which visual property changed, so that handlers update only that aspect.
        /// </summary>
        public enum DependentProperty
        {
            Color,
            VisualizationMode,
        }
    }
}
