/*
 * Registration data for the moving jaw, where the object aligned to the CT scan is the tooth part
 * shown in the primary view. Besides the base registration matrices, it keeps a second accumulated
 * matrix for transformations that come from a subsequent patient DICOM scan. Every change to the
 * tooth part's placement is followed by ApplyTransformationToMeshAndToothPartAxes, so the mesh and
 * axes follow it. The consistency check and the composed registration matrix both take this
 * subsequent-scan matrix into account. UpdateToNonAlignment resets the subsequent-scan matrix
 * together with the base state.
 */
using DentalBaseDotNet;
using System;
using System.Diagnostics;

namespace EvreNor
{
    [Serializable]
    public class DicomRegistrationInformationForMovingJaw : DicomRegistrationInformation
    {
        #region Private properties
        /// <summary>
        /// Starts as identity, so a jaw that has no subsequent scan adds no transformation to the
        /// composed registration matrix.
        /// </summary>
        private Matrix4 _accumulatedSubsequentPatientDicomScanTransformationMatrix = Matrix4.Identity;
        #endregion

        #region Constructor
        public DicomRegistrationInformationForMovingJaw(DicomScan dicomScan) : base(dicomScan)
        {
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The moving alignment object for the moving jaw.
        /// This is the tooth part used for alignment with the Dicom CT scan.
        /// </summary>
        public override ViewerObject MovingAlignmentObject => SelectedRegistrationObject?.RegistrationObjectInPrimaryView;

        /// <summary>
        /// Accumulated transformation matrix between a subsequent dicom scan from the patient and this dicom scan from the patient
        /// </summary>
        public Matrix4 AccumulatedSubsequentPatientDicomScanTransformationMatrix
        {
            get
            {
                // A stored value that is NaN, infinite or all zero is replaced by identity and
                // written back, so every reader gets a usable matrix.
                if (_accumulatedSubsequentPatientDicomScanTransformationMatrix.isNaN_Or_Infinity || _accumulatedSubsequentPatientDicomScanTransformationMatrix.isZero)
                {
                    _accumulatedSubsequentPatientDicomScanTransformationMatrix = Matrix4.Identity;
                }
                return _accumulatedSubsequentPatientDicomScanTransformationMatrix;
            }
            set
            {
                _accumulatedSubsequentPatientDicomScanTransformationMatrix = value;
            }
        }

        /// <summary>
        /// Reads through the normalizing getter and is true only when a finite, non-identity
        /// subsequent-scan transformation has been accumulated.
        /// </summary>
        private bool HasSubsequentPatientDicomScanTransformationMatrix => !AccumulatedSubsequentPatientDicomScanTransformationMatrix.isNaN_Or_Infinity &&
                                                                          !AccumulatedSubsequentPatientDicomScanTransformationMatrix.isIdentity;
        #endregion

        #region FreierEndExtension (DE8-Fix)
        public override bool DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase
        {
            get
            {
                // Without a jaw or planning data this case cannot hold, so the result is false.
                if (this.Jaw == null || this.Jaw.ImplantPlanningData == null)
                {
                    return false;
                }

                // The first test looks for extracted dual-scan prosthesis meshes. The second, run
                // only if the first fails, looks for surgical guide bottom output parts. Both also
                // need ProsthesisDICOMInfoForMovingJaw to be null.
                var condition0 = this.Jaw.AllPartsOfType(ToothPartType.DualScanExtractedProsthesisMesh, true).Count > 0 &&
                                 this.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw == null;

                if (!condition0)
                {
                    condition0 = this.Jaw.AllPartsOfType(ToothPartTypeCollection.ExtractSurgicalGuideBottomOutputTypes, true).Count > 0 &&
                                 this.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw == null;
                }

                return condition0;
            }
        }
        #endregion

        #region Protected methods
        protected override void UpdateMovingAlignmentObject(Matrix4 updateWithThisMatrix)
        {
            // The object must be a ToothPart so its mesh and axes can be updated. Otherwise the
            // call throws only when a debugger is attached and silently does nothing in normal
            // runs.
            if (this.MovingAlignmentObject == null || !(this.MovingAlignmentObject is ToothPart))
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the moving alignment object null here?");
                }
                return;
            }
            // The update is post-multiplied onto the world matrix. The following call then pushes
            // the new placement into the mesh and axes.
            this.MovingAlignmentObject.MatrixToWorld *= updateWithThisMatrix;
            (this.MovingAlignmentObject as ToothPart).ApplyTransformationToMeshAndToothPartAxes();
        }

        protected override void UpdateManualRegistration(Matrix4 manualMatrix)
        {
            if (
                (this.MovingAlignmentObject == null || !(this.MovingAlignmentObject is ToothPart))
            )
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the moving alignment object null here?");
                }
                return;
            }
            // The same manual matrix is multiplied into both the manual and the accumulated
            // matrix, so their concatenation check stays balanced.
            ManualRegistrationMatrix *= manualMatrix;
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= manualMatrix;
            (this.MovingAlignmentObject as ToothPart).ApplyTransformationToMeshAndToothPartAxes();
        }


        protected override void UpdateToNonAlignment()
        {
            base.UpdateToNonAlignment();
            // The base reset does not know about this matrix, so it is cleared here to keep later
            // composed matrices free of stale subsequent-scan transformations.
            AccumulatedSubsequentPatientDicomScanTransformationMatrix = Matrix4.Identity;
        }
        #endregion

        #region Special transformations
        /// <summary>
        /// Updates the moving alignment object (e.g. tooth part) in the scene with a subsequent dicom scan transformation.
        /// </summary>
        /// <param name="updatedTransformation"></param>
        private void UpdateMovingAlignmentObjectWithSubsequentDicomScanTransformation(Matrix4 updatedTransformation)
        {
            // Both accumulated matrices grow by the same factor. For example, with no other
            // alignment both end up as U, and the consistency check computes U * U⁻¹ = identity.
            AccumulatedSubsequentPatientDicomScanTransformationMatrix *= updatedTransformation;
            UpdateMovingAlignmentObject(updatedTransformation);
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= updatedTransformation;
            // The registration mesh and its ROI move only when a mesh exists, which keeps them in
            // the same frame as the moved tooth part.
            if (DicomRegistrationMesh != null)
            {
                DicomRegistrationMesh.MatrixToWorld *= updatedTransformation;
                DicomRegistrationMeshROI = DicomRegistrationMeshROI.GetTransformed(updatedTransformation);
            }
        }

        protected override void RestorePositionOfMovingAlignmentObject(Matrix4 transformation)
        {
            // A restore is accepted only for a finite, non-zero matrix, a ToothPart target and an
            // identity accumulated registration, meaning no registration is currently applied.
            if (transformation.isNaN_Or_Infinity || transformation.isZero ||
                this.MovingAlignmentObject == null || !(this.MovingAlignmentObject is ToothPart) ||
                !AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the transformation matrix to restore not valid or the accumulated registration matrix is not the identity here?");
                }
                return;
            }
            base.RestorePositionOfMovingAlignmentObject(transformation);
            (this.MovingAlignmentObject as ToothPart).ApplyTransformationToMeshAndToothPartAxes();
        }

        public override void UpdateAlignmentByType(AlignmentType alignmentType, Matrix4 transformation, bool keepBFRMatrixForRestoreTo3PR)
        {
            // Invalid matrices are rejected before dispatch, so neither this class nor the base
            // sees them.
            if (transformation.isNaN_Or_Infinity || transformation.isZero)
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Transformation matrix is not valid.");
                }
                return;
            }
            // Only the subsequent-scan type is handled here. Every other alignment type goes to
            // the base implementation.
            if (alignmentType == AlignmentType.SubsequentDicomScanTransformation)
            {
                UpdateMovingAlignmentObjectWithSubsequentDicomScanTransformation(transformation);
            }
            else
            {
                base.UpdateAlignmentByType(alignmentType, transformation, keepBFRMatrixForRestoreTo3PR);
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// The base implementation checks the consistency of all stored matrices,
        /// which should combine into the accumulated registration matrix.
        /// For the moving jaw, we additionally consider the subsequent DicomScan transformation matrix,
        /// applying it to the accumulated transformation matrix.
        /// </summary>
        /// <returns></returns>
        protected override bool AreDicomToMeshRegistrationMatricesConsistent()
        {
            // For the moving jaw, we first check if the dicom scan transformation matrix and the alignment matrices
            // are all either identity or not valid.
            // If so, the concatenation gets really mathematically messy and we omit this consistency check.
            if (!HasThreePointRegistration && !HasBestFitRegistration && !HasManualRegistration &&
                !HasSubsequentPatientDicomScanTransformationMatrix)
            {
                // The early success applies only when nothing is registered and the accumulated
                // matrix is really identity. Otherwise the full check below runs.
                if (AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
                {
                    return true;
                }
            }

            // The subsequent-scan part is divided out on the right. If the accumulated matrix is R
            // * S, then multiplying by S⁻¹ leaves R, which is compared with the concatenated
            // alignment matrices.
            Matrix4 leftTermInEq = AccumulatedRegistrationMatrixForMovingAlignmentObject * AccumulatedSubsequentPatientDicomScanTransformationMatrix.Inverse();

            if (IsConcatenationEqual(GetAllTransformationMatricesForCTtoMeshAlignment(), leftTermInEq))
            {
                return true;
            }

            // A mismatch throws under a debugger or in unit test mode, so it is visible there.
            // Otherwise it just returns false.
            if (Debugger.IsAttached || Config.ApplicationSettings.UnitTestMode)
            {
                throw new Exception("Concatenation of stored registration matrices is not equal to accumulated registration matrix for CT-to-Mesh registration.");
            }

            return false;
        }

        protected override bool AreDicomToDicomRegistrationMatricesConsistent()
        {
            // Delegates unchanged, since DICOM-to-DICOM consistency is not affected by the
            // moving-jaw matrix.
            return base.AreDicomToDicomRegistrationMatricesConsistent();
        }


        protected override Matrix4 GetComposedRegistrationMatrix()
        {
            // The base result is post-multiplied by the subsequent-scan matrix, which is identity
            // when there is none.
            return base.GetComposedRegistrationMatrix() * AccumulatedSubsequentPatientDicomScanTransformationMatrix;
        }
        #endregion
    }
}
