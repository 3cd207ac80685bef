/*
 * Presets of mouse-collider states for the DICOM object and the DICOM registration mesh, one per
 * processor. Each static property returns a new instance on every access, so a caller can change
 * its copy without affecting anyone else. A null field means the preset sets no state for that
 * object.
 */
namespace EvreNor.ImplantPlanning
{
    using DentalBaseDotNet;

    public class ViewerObjectMouseColliders
    {
        public MouseColliderState? DicomObjectMouseCollider;

        public MouseColliderState? DicomRegistrationMeshMouseCollider;

        /// <summary>
        /// Leaves both fields null, as the jaw-plane and implant-positioning presets also do.
        /// </summary>
        public static ViewerObjectMouseColliders BoneDensityReferenceDefinitionProcessorMouseColliders
        {
            get
            {
                return new ViewerObjectMouseColliders();
            }
        }

        public static ViewerObjectMouseColliders JawPlaneProcessorMouseColliders
        {
            get
            {
                return new ViewerObjectMouseColliders();
            }
        }

        public static ViewerObjectMouseColliders RegisterDicomProcessorMouseColliders
        {
            get
            {
                // Four presets (register DICOM, DICOM to DICOM, jaw ridge and mandibular canal)
                // set only the DICOM object, to CanMoveRotateAndScale.
                return new ViewerObjectMouseColliders { DicomObjectMouseCollider = MouseColliderState.CanMoveRotateAndScale };
            }
        }

        public static ViewerObjectMouseColliders RegisterDicomToDicomProcessorMouseColliders
        {
            get
            {
                return new ViewerObjectMouseColliders { DicomObjectMouseCollider = MouseColliderState.CanMoveRotateAndScale };
            }
        }

        public static ViewerObjectMouseColliders JawRidgeDefinitionProcessorMouseColliders
        {
            get
            {
                return new ViewerObjectMouseColliders { DicomObjectMouseCollider = MouseColliderState.CanMoveRotateAndScale };
            }
        }

        public static ViewerObjectMouseColliders MandibularCanalDefinitionProcessorMouseColliders => new ViewerObjectMouseColliders { DicomObjectMouseCollider = MouseColliderState.CanMoveRotateAndScale };

        public static ViewerObjectMouseColliders ImplantPositioningProcessorMouseColliders
        {
            get
            {
                return new ViewerObjectMouseColliders();
            }
        }

        /// <summary>
        /// This is the only preset that sets the registration mesh. It uses CanMoveAndRotate,
        /// unlike the DICOM object's CanMoveRotateAndScale.
        /// </summary>
        public static ViewerObjectMouseColliders PlanningFinishedMouseColliders =>
            new ViewerObjectMouseColliders
            {
                DicomObjectMouseCollider = MouseColliderState.CanMoveRotateAndScale,
                DicomRegistrationMeshMouseCollider = MouseColliderState.CanMoveAndRotate,
            };
    }
}
