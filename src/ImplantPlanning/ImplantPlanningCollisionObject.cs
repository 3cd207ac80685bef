/*
 * Generic collision object for implant planning. It is built with the generic collision part type
 * and assigns the shared collision-object property administrator instance.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor.ImplantPlanning {
    [Serializable]
    public class ImplantPlanningCollisionObject : ImplantPlanningToothPart {

        public ImplantPlanningCollisionObject(Scene scene) : base(ToothPartType.ImplantPlanningGenericCollisionObject, scene) {
        }

        protected override void CreatePropertyAdministratorIfNotYetCreated() {
            _propertyAdmin = PropertyRules.CollisionObjectPropertyAdministrator.Instance;
        }
    }
}
