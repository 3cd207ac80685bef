/*
 * Safety-distance tooth part for fixations. It is created with the fixation safety-distance part
 * type and uses the shared safety-distance property administrator.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor.ImplantPlanning {
    [Serializable]
    public class AnchorPinSafetyDistanceObject : ImplantPlanningToothPart {

        public AnchorPinSafetyDistanceObject(Scene scene) : base(ToothPartType.FixationSafetyDistance, scene) {
        }

        protected override void CreatePropertyAdministratorIfNotYetCreated() {
            _propertyAdmin = PropertyRules.SafetyDistanceObjectPropertyAdministrator.Instance;
        }
    }
}
