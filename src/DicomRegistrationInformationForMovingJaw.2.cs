using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EvreNor
{
    /// <summary>
    /// Dicom registration class for the bottom jaw in case of movable planning mode.
    /// </summary>
    [Serializable]
    public class DicomRegistrationInformationForMovingJaw : DicomRegistrationInformation
    {
        /// <summary>
        /// Accumulated subsequent patient Dicom scan transformations.
        /// </summary>
        private Matrix4 _accumulatedSubsequentPatientDicomScanTransformationsMatrix = Matrix4.Identity;

        public DicomRegistrationInformationForMovingJaw(DicomScan dicomScan)
            : base(dicomScan)
        {
        }

        /// <summary>
        /// Moving alignment object for bottom jaw in case of edentulous cases contains the lower implant-prosthesis device or appliance.
        /// </summary>
        public override ViewerObject MovingAlignmentObject
        {
            get
            {
                // Null is expected when nothing is selected. The debugger exception flags it only
                // when the jaw has prosthesis DICOM info for the moving jaw, because then an
                // object should exist.
                if (this.SelectedRegistrationObject == null || this.SelectedRegistrationObject.RegistrationObjectInPrimaryView == null)
                {
                    if (Debugger.IsAttached && DicomScan != null && DicomScan.Jaw != null && DicomScan.Jaw.ImplantPlanningData != null
                        && DicomScan.Jaw.ImplantPlanningData.HasProsthesisDICOMInfoForMovingJaw)
                    {
                        throw new Exception("Dear developer: Why is the moving alignment object null here?");
                    }

                    return null;
                }

                // In case of planning with a real Dicom-Prosthesis owned by Implant-Prosthesis-Device
                // the RegistrationObjectInPrimaryView returns this prosthesis (like for the upper Jaw the CT volume). 
                // So, if not null, the prothesis is moved in the planning view when we perform
                // Dicom-to-Dicome registrations. 
                return this.SelectedRegistrationObject.RegistrationObjectInPrimaryView;
            }
        }

        /// <summary>
        /// Collect all Matrices that update the patient's Dicom scan according to the chronological order of performed dicom-to-dicom registrations
        /// we perform after the inital dicom-to-mesh registration was performed.
        /// </summary>
        public Matrix4 AccumulatedSubsequentPatientDicomScanTransformationsMatrix
        {
            get
            {
                // A NaN, infinite or all-zero matrix is replaced by the identity on read. An
                // all-zero matrix has no inverse, and the consistency check and composed matrix
                // would fail or spread the bad value.
                if (_accumulatedSubsequentPatientDicomScanTransformationsMatrix.isNaN_Or_Infinity
                    || _accumulatedSubsequentPatientDicomScanTransformationsMatrix.isZero)
                {
                    _accumulatedSubsequentPatientDicomScanTransformationsMatrix = Matrix4.Identity;
                }

                return _accumulatedSubsequentPatientDicomScanTransformationsMatrix;
            }

            set
            {
                _accumulatedSubsequentPatientDicomScanTransformationsMatrix = value;
            }
        }

        private bool HasNoSubsequentPatientDicomScanTransformationMatrix
        {
            get
            {
                // Reads through the property, so an invalid stored matrix is first reset to the
                // identity and then counts as having no transformation.
                return this.AccumulatedSubsequentPatientDicomScanTransformationsMatrix.isIdentity;
            }
        }

        /// <summary>
        /// Registration Target: Edentulous Implant Planning with Dicom-Prosthesis owned by Implant-Prosthesis-Device:
        /// 
        /// In general in Edentulous Implant Planning, on the lower jaw, the underlying patient Dicom scan and the patient's lower jaw
        /// mesh is registered to the external loaded prosthesis mesh. This can be perfomed via BFR ot 3PR by the
        /// CTBFRController/CT3PRController. 
        /// 
        /// But in the case the lower prothesis is a dicom object Implant-Prosthesis-Device we assume 
        /// that the corresponnding dicom info in ImplantData.SelectedLowerJawImplantDesignInformation.ImplantPrositensisDICOMInfo for the moving jaw was
        /// already registered with the external prosthesis mesh. To cover this case we consider the matrix of
        /// ImplantData.SelectedLowerJawImplantDesignInformation.ImplantPrositensisDICOMInfo.CompleteMatrixFromMeshGroupToWorld061 as prosthesis to Dicom mesh
        /// matrix in the main registration chain.
        /// Since Dicom-to-Dicom registrations will be allowed for the the combination of registered dicom patient scan
        /// and its dicom-prosthesis object the 'RegistrationObjectInPrimaryView will be the image scan or the
        /// Implant-Prosthesis-Device. In MovingAlignmentObject we account this and return 'RegistrationObjectInPrimaryView
        /// if this is not null.
        /// </summary>
        public override bool DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase
        {
            get
            {
                // There is no prothesis Dicom file incorporating a image and a lower prosthesis; in other
                // words there is no know registration matrix that register the lower prosthesis mesh,
                // loaded from an external source, to a Dicom lower jaw mesh, where the lower jaw mesh is 
                // cut out from the underlying Dicom scan.
                bool doCome = DicomScan != null && DicomScan.Jaw != null
                    && DicomScan.Jaw.AllPartsOfType(ToothPartType.DualScanExtractedProsthesisMesh).Count > 0
                    && DicomScan.Jaw.ImplantPlanningData != null && DicomScan.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw == null;

                // For dual jaw planning, we have also to make sure that the DualScanExtractedProsthesis mesh belongs
                // to the lower jaw. This can be done by check if all meshes in the moving jaw are IsLower.
                if (doCome && DicomScan.Jaw.ImplantPlanningData.IsDualJawPlanning)
                {
                    // In dual jaw planning the result is true only if all extracted
                    // prosthesis meshes are marked as lower. A null IsLower counts as not lower.
                    doCome = DicomScan.Jaw.AllPartsOfType(ToothPartType.DualScanExtractedProsthesisMesh).All(tp => tp.IsLower.GetValueOrDefault());
                }

                return doCome;
            }
        }

        /// <summary>
        /// Update the corresponding alignment object by updateWithThisMatrix. Note, the updateWithThisMatrix will be updated
        /// by a Dicom to CAD registration transformation. Only selected bottom jaw parts update their meshes and axes to global space!
        /// </summary>
        /// <param name="updateWithThisMatrix"></param>
        protected override void UpdateMovingAlignmentObject(Matrix4 updateWithThisMatrix)
        {
            // Only a ToothPart can apply the transformation to its mesh and axes, so any other
            // object type is ignored.
            if (MovingAlignmentObject == null || !(MovingAlignmentObject is ToothPart))
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the moving alignment object null here?");
                }

                return;
            }

            // Only selected jaw parts update their meshes and axes to global space
            MovingAlignmentObject.MatrixToWorld *= updateWithThisMatrix;
            (MovingAlignmentObject as ToothPart).ApplyTransformationToMeshAndToothPartAxes();
        }

        /// <summary>
        /// Update manual registration matrix by manualMatrix.
        /// If exists, only moving alignment object will be affected by BFR or 3PR or manual registration object.
        /// Only selected jaw parts update their meshes and axes to global space.
        /// </summary>
        /// <param name="manualMatrix"></param>
        protected override void UpdateManualRegistration(Matrix4 manualMatrix)
        {
            if (MovingAlignmentObject == null || !(MovingAlignmentObject is ToothPart))
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the moving alignment object null here?");
                }

                return;
            }

            // The manual matrix is multiplied into both the manual registration and the
            // accumulated matrix, so the concatenation check keeps matching. Unlike
            // UpdateMovingAlignmentObject, this does not change MatrixToWorld before the mesh
            // update.
            ManualRegistrationMatrix *= manualMatrix;
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= manualMatrix;

            // Only selected jaw parts update their meshes and axes to global space
            (MovingAlignmentObject as ToothPart).ApplyTransformationToMeshAndToothPartAxes();
        }

        /// <summary>
        /// Reset to non alignment refere to the overriden description.
        /// </summary>
        protected override void UpdateToNonAlignment()
        {
            base.UpdateToNonAlignment();

            // The subsequent scan accumulator is reset after the base reset, so that a non-aligned
            // state has no leftover transformations. Otherwise the identity shortcut in the
            // consistency check could never be reached.
            this.AccumulatedSubsequentPatientDicomScanTransformationsMatrix = Matrix4.Identity;
        }

        /// <summary>
        /// In the CT scene the subsequent dicom-scan transformations need to update the moving alignment object
        /// (bottom imported prothesis mesh). In addition to other settings here we need to add this matrix to the
        /// accumulated subsequent dicom scan transformations and to the accumulated registration matrix of the moving alignment object.
        /// All other alignment types are handled by the base class.
        /// </summary>
        /// <param name="alignmentType"></param>
        /// <param name="transformation"></param>
        /// <param name="keepBFRMatrixForRestoreTo3PR"></param>
        public override void UpdateAlignmentByType(DicomRegistrationInformation.AlignmentType alignmentType, Matrix4 transformation, bool keepBFRMatrixForRestoreTo3PR)
        {
            // Invalid matrices are rejected before they are dispatched. An invalid matrix
            // therefore never reaches the accumulators or the base class.
            if (transformation.isNaN_Or_Infinity || transformation.isZero)
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Transformation matrix is not valid.");
                }

                return;
            }

            // Subsequent scan transformations are handled here and never reach the base class,
            // which would otherwise record them as a registration step.
            if (alignmentType == AlignmentType.SubsequentDicomScanTransformation)
            {
                UpdateMovingAlignmentObjectWithSubsequentDicomScanTransformation(transformation);

                return;
            }

            base.UpdateAlignmentByType(alignmentType, transformation, keepBFRMatrixForRestoreTo3PR);
        }

        private void UpdateMovingAlignmentObjectWithSubsequentDicomScanTransformation(Matrix4 updatedTransformation)
        {
            // The same transformation goes into three places: the subsequent-scan accumulator, the
            // object's world matrix and the accumulated registration matrix. The consistency check
            // relies on the registration and subsequent parts staying in step, so all three must
            // be updated together.
            AccumulatedSubsequentPatientDicomScanTransformationsMatrix *= updatedTransformation;

            // Runs after the accumulator is updated. If UpdateMovingAlignmentObject returns early
            // because the object is missing, both accumulators have still changed.
            UpdateMovingAlignmentObject(updatedTransformation);
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= updatedTransformation;
        }
        
        /// <summary>
        /// Restores the position of the moving alignment object (bottom implant prosthesis) by the base class and
        /// then updates its meshes and axes to global space. Nothing is restored if the transformation is not valid,
        /// the moving alignment object is not a tooth part or the accumulated registration matrix is not the identity.
        /// </summary>
        /// <param name="transformation"></param>
        protected override void RestorePositionOfMovingAlignmentObject(Matrix4 transformation)
        {
            // Restoring is allowed only from the identity, that is after all registrations were
            // undone. Applying it on top of an accumulated matrix would place the object twice.
            if (transformation.isNaN_Or_Infinity
                || transformation.isZero
                || MovingAlignmentObject == null || !(MovingAlignmentObject is ToothPart)
                || !AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the transformation matrix to restore not valid or the accumulated registration matrix is not the identity here?");
                }

                return;
            }

            // The base class sets the object's matrix first. Meshes and axes are moved to global
            // space only after that, so they pick up the restored position.
            base.RestorePositionOfMovingAlignmentObject(transformation);

            // Only selected jaw parts update their meshes and axes to global space
            (MovingAlignmentObject as ToothPart).ApplyTransformationToMeshAndToothPartAxes();
        }
        
        /// <summary>
        /// The registration matrix always has to couple/multiply with the last entered data in
        /// AccumulatedRegistrationMatrixForMovingAlignmentObject:
        /// 
        /// 1. Without any registration the AccumulatedRegistrationMatrixForMovingAlignmentObject has to be the identity.
        /// 
        /// 2. Otherwise the AccumulatedRegistrationMatrixForMovingAlignmentObject, without the accumulated subsequent patient
        /// Dicom scan transformations, has to be equal to the concatenation of all CT-to-Mesh alignment matrices.
        /// </summary>
        /// <returns></returns>
        protected override bool AreDicomToMeshRegistrationMatricesConsistent()
        {
            // This shortcut is taken only when no registration of any kind is stored and the
            // accumulated matrix is the identity. Otherwise the code falls through to the full
            // concatenation check, which also covers a non-identity matrix with no stored steps.
            if (HasNoThreePointRegistration && HasNoBestFitRegistration && HasNoManualRegistration
                && HasNoSubsequentPatientDicomScanTransformationMatrix)
            {
                if (this.AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
                {
                    return true;
                }
            }

            // Removes the subsequent scan transformations from the accumulated matrix, so that
            // only the CT-to-mesh part is compared. The order matters: the accumulated matrix is
            // built as registrations followed by subsequent transformations, so the inverse is
            // multiplied on the right.
            Matrix4 firstStepCouple = AccumulatedRegistrationMatrixForMovingAlignmentObject * AccumulatedSubsequentPatientDicomScanTransformationsMatrix.Inverse();

            if (IsConcatenationEqual(GetAllTransformationMatricesForCTtoMeshAlignment(), firstStepCouple))
            {
                return true;
            }

            // The check throws only under a debugger or in unit test mode. In normal runs it
            // returns false and leaves the caller to handle the mismatch.
            if (Debugger.IsAttached || Config.ApplicationSettings.UnitTestMode)
            {
                throw new Exception("Concatenation of stored registration matrices is not equal to accumulated registration matrix for CT-to-Mesh registration.");
            }

            return false;
        }

        /// <summary>
        /// Look at AreDicomToMeshRegistrationMatricesConsistent() description.
        /// </summary>
        /// <returns></returns>
        protected override bool AreDicomToDicomRegistrationMatricesConsistent()
        {
            return base.AreDicomToDicomRegistrationMatricesConsistent();
        }
        
        /// <summary>
        /// Look at AreDicomToMeshRegistrationMatricesConsistent() description.
        /// </summary>
        protected override Matrix4 GetComposedRegistrationMatrix()
        {
            // The subsequent scan transformations are applied after the base registration chain.
            // This matches how they are stripped off again in
            // AreDicomToMeshRegistrationMatricesConsistent.
            return base.GetComposedRegistrationMatrix() * AccumulatedSubsequentPatientDicomScanTransformationsMatrix;
        }
    }
}
