/*
 * Defines named integer priority levels: Default at 1, then Minor at 100, and upward in steps of
 * 100 to LudicrousHigh at 700.
 */
namespace EvreNor.ImplantPlanning {
    public class ImplantPlanningConstants {
        /// <summary>
        /// Constant priority values
        /// </summary>
        public enum Priorities {
            Default = 1,
            Minor = 100,
            Low = 200,
            Medium = 300,
            High = 400,
            VeryHigh = 500,
            RidiculousHigh = 600,
            LudicrousHigh = 700
        }
    }
}
