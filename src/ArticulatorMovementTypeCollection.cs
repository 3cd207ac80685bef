/*
 * Provides fixed, named groupings of ArticulatorMovementType values as lists, built fresh on every
 * property read so a caller can change its copy without affecting others. AllValid and
 * AllAndInvalid come from the full enum value list and differ only in whether MovementType_Invalid
 * is kept, while the path-data groups list specific members by hand.
 */
using DentalConfig;
using System.Collections.Generic;

namespace EvreNor
{
    public class ArticulatorMovementTypeCollection : List<ArticulatorMovementType>
    {
        public static ArticulatorMovementTypeCollection AllValid
        {
            get
            {
                var all = new ArticulatorMovementTypeCollection();
                var list = ListUtils.GetEnumValues<ArticulatorMovementType>();
                foreach (var ami in list)
                {
                    // Skipping the invalid marker is the only difference from AllAndInvalid. Every
                    // other value is added in the order ListUtils.GetEnumValues returns it.
                    if (ami == ArticulatorMovementType.MovementType_Invalid)
                    {
                        continue;
                    }
                    all.Add(ami);
                }
                return all;
            }
        }

        public static ArticulatorMovementTypeCollection JawMovementPathData
        {
            get
            {
                var c = new ArticulatorMovementTypeCollection();
                c.Add(ArticulatorMovementType.MovementType_NonArticulator);
                c.Add(ArticulatorMovementType.JawMovementPathData_UpperJaw);
                return c;
            }
        }

        public static ArticulatorMovementTypeCollection VirtualArticulatorSeperatedPathData
        {
            get
            {
                var c = new ArticulatorMovementTypeCollection();
                c.Add(ArticulatorMovementType.Protrusion);
                c.Add(ArticulatorMovementType.Laterotrusion_Right);
                c.Add(ArticulatorMovementType.Laterotrusion_Left);
                c.Add(ArticulatorMovementType.Retrusion);
                return c;
            }
        }

        public static ArticulatorMovementTypeCollection VirtualArticulatorCombinedPathData
        {
            get
            {
                var c = new ArticulatorMovementTypeCollection();
                c.Add(ArticulatorMovementType.Articulator_LowerJaw);
                c.Add(ArticulatorMovementType.Articulator_UpperJaw);
                return c;
            }
        }

        public static ArticulatorMovementTypeCollection VirtualArticulatorPathData
        {
            get
            {
                var c = new ArticulatorMovementTypeCollection();
                // Built from the two groups above, this gives six entries: the four separated
                // movements first, then the lower and upper articulator jaws.
                c.AddRange(VirtualArticulatorSeperatedPathData);
                c.AddRange(VirtualArticulatorCombinedPathData);
                return c;
            }
        }

        public static ArticulatorMovementTypeCollection AllAndInvalid
        {
            get
            {
                var all = new ArticulatorMovementTypeCollection();
                var list = ListUtils.GetEnumValues<ArticulatorMovementType>();
                foreach (var ami in list)
                {
                    all.Add(ami);
                }
                return all;
            }
        }
    }
}
