/*
 * Implant safety-distance tooth part. It is created with the implant safety-distance part type and
 * shares the safety-distance property administrator with the anchor-pin variant.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor.ImplantPlanning {
    [Serializable]
    public class ImplantPlanningSafetyDistanceObject : ImplantPlanningToothPart {

        public ImplantPlanningSafetyDistanceObject(Scene scene) : base(ToothPartType.ImplantPlanningImplantSafetyDistance, scene) {
        }

        protected override void CreatePropertyAdministratorIfNotYetCreated() {
            _propertyAdmin = PropertyRules.SafetyDistanceObjectPropertyAdministrator.Instance;
        }
    }
}
