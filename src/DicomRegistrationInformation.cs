using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using System.IO;
using DentalConfig;
using System.Diagnostics;

namespace EvreNor
{
    [Serializable]
    public class DicomRegistrationInformation
    {
        public enum AlignmentType
        {
            NonAlignment,
            ThreePoint,
            BestFit,
            Manual,
            RestoreToThreePoint,
            UndoManual,
            SubsequentDicomScanTransformation,
            DualScan,
            RestorePositionOfMovingAlignmentObject,
            AutoCTtoMeshAlignment,
            RestoreToAutoCTtoMeshAlignment,
            RestoreDualScanRegistrationBeforeBFR,
            SceneOrientationTransformation
        }

        /// <summary>
        /// None means not yet decided. These enum values do not match the numbers used by
        /// DefaultDICOMAlignmentWorkflow.
        /// </summary>
        public enum DICOMAlignmentWorkflowOptions
        {
            None,
            Skip,
            DICOM_To_Mesh,
            DICOM_To_DICOM
        }


        private DicomScan _dicomScan = null;
        private ToothPart _dicomRegistrationMesh;

        private bool _registrationWasPerformedAndWasPrecise = false;
        private EvreNor.ImplantPlanning.RegisterDicomProcessorRegistrationObject _selectedRegistrationObject = null;
        private bool _markedRegionsOnRegistrationObjectExist = false;

        private bool _dicomRegistrationMeshWasEditedAfterRegistration = false;

        private DICOMAlignmentWorkflowOptions _selectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.None;
        private HashSet<List<Vec3>> _dualScanMarkerCorrelations;
        private Dictionary<int, Vec3> _dualScanMarkersInPatient;
        private Dictionary<int, Vec3> _dualScanMarkersInProsthesis;

        private List<SelectableViewerObject> _additionalObjectsWithDecisionsToTransformAfterRegistration = null;

        private ThreePointAlignmentInformation _threePointAlignmentInfo;
        
        private bool? _allowBoneSupportedGuideWithoutPerformedAndPreciseRegistration = null;

        /// <summary>
        /// // this is the transformation for the registration object (i.e. the moving alignment object)
        /// </summary>
        private Matrix4 _accumulatedRegistrationMatrixForMovingAlignmentObject = Matrix4.Identity;
        private Matrix4 _threePointRegistrationMatrix = Matrix4.Identity;
        private Matrix4 _bestFitRegistrationMatrix = Matrix4.Identity;
        private Matrix4 _manualRegistrationMatrix = Matrix4.Identity;
        private double _dicomRegistrationMeshIsoThreshold = double.NaN;
        private OBox3 _dicomRegistrationMeshROI = OBox3.EmptyBox;
        private double _bfrError = double.NaN;
        private String _checksumRegistrationObject = string.Empty;
        private Matrix4 _dualScanRegistrationMatrix = Matrix4.Identity;
        private double _dualScanMatchingError = -1;
        
        /// <summary>
        /// This matrix was extracted from the automatic CT to mesh alignment and directly transforms the dicom scan to mesh
        /// </summary>
        private Matrix4 _automaticCTtoMeshMatrix = Matrix4.Identity;

        /// <summary>
        /// Derived classes that write this field directly skip both the getter's NaN/zero repair
        /// and the setter's identity snap.
        /// </summary>
        protected Matrix4 _sceneOrientationTransformationAfterCTAlignment = Matrix4.Identity;
                
        public DicomRegistrationInformation(DicomScan dicomScan)
        {
            // A null or disposed scan is rejected. Construction also runs the workflow
            // preselection, which reads application settings and checks the file system.
            if (dicomScan == null || dicomScan.IsDisposedViewerObject)
            {
                throw new Exception("DicomScan is necessary for this object.");
            }

            _dicomScan = dicomScan;

            UpdateSelectedDICOMAlignmentWorflowByUserIfNecessary();
        }

        #region Getter and Setter
        public DicomScan DicomScan
        {
            get { return _dicomScan; }
            set { _dicomScan = value; }
        }

        public Jaw Jaw
        {
            get { return DicomScan?.Jaw; }
        }

        public Matrix4 AccumulatedRegistrationMatrixForMovingAlignmentObject
        {
            get 
            {
                // Unlike the step matrices, an unset or broken accumulated matrix is repaired from
                // the moving object's current world matrix rather than reset to Identity, so it
                // reflects where the object actually is. The getter writes the field, so the
                // repair sticks. MovingAlignmentObject must not be null when this repair runs.
                if (_accumulatedRegistrationMatrixForMovingAlignmentObject.isNaN_Or_Infinity || _accumulatedRegistrationMatrixForMovingAlignmentObject.isZero)
                {
                    _accumulatedRegistrationMatrixForMovingAlignmentObject = MovingAlignmentObject.MatrixToWorld;
                }
                
                return _accumulatedRegistrationMatrixForMovingAlignmentObject;
            }

            set { _accumulatedRegistrationMatrixForMovingAlignmentObject = value; }
        }

        public Matrix4 ThreePointRegistrationMatrix
        {
            get 
            {
                // Zero or NaN/infinite counts as unset and is rewritten to Identity in the field,
                // so reading a step matrix can change stored state. The other step-matrix getters
                // follow the same rule.
                if(_threePointRegistrationMatrix.isNaN_Or_Infinity || _threePointRegistrationMatrix.isZero)
                {
                    _threePointRegistrationMatrix = Matrix4.Identity;
                }

                return _threePointRegistrationMatrix; 
            }

            set { _threePointRegistrationMatrix = value; }
        }

        public Matrix4 BestFitRegistrationMatrix
        {
            get 
            {
                if (_bestFitRegistrationMatrix.isNaN_Or_Infinity || _bestFitRegistrationMatrix.isZero)
                {
                    _bestFitRegistrationMatrix = Matrix4.Identity;
                }
                return _bestFitRegistrationMatrix; 
            }

            set { _bestFitRegistrationMatrix = value; }
        }

        public Matrix4 ManualRegistrationMatrix
        {
            get 
            {
                if (_manualRegistrationMatrix.isNaN_Or_Infinity || _manualRegistrationMatrix.isZero)
                {
                    _manualRegistrationMatrix = Matrix4.Identity;
                }

                return _manualRegistrationMatrix; 
            }

            set { _manualRegistrationMatrix = value; }
        }

        public ToothPart DicomRegistrationMesh
        {
            get
            {
                // Whoever disposes the mesh must also set this to null. Reading a disposed mesh
                // throws instead of returning a stale object.
                if (_dicomRegistrationMesh != null && _dicomRegistrationMesh.IsDisposedViewerObject)
                {
                    throw new Exception("DicomRegistrationMesh is disposed but not set to null!");
                }
                return _dicomRegistrationMesh; 
            }
            set { _dicomRegistrationMesh = value; }
        }

        public bool RegistrationWasPerformedAndWasPrecise
        {
            get { return _registrationWasPerformedAndWasPrecise; }
            set { _registrationWasPerformedAndWasPrecise = value; }
        }

        public double DicomRegistrationMeshIsoThreshold
        {
            get { return _dicomRegistrationMeshIsoThreshold; }
            set { _dicomRegistrationMeshIsoThreshold = value; }
        }

        public Matrix4 MatrixOfPerformedRegistration
        {
            get
            {
                return GetComposedRegistrationMatrix();
            }
        }

        public virtual Matrix4 MatrixInverseOfPerformedRegistration
        {
            // This is recomputed from the composed matrix on every read. It is Identity when the
            // workflow is None or Skip.
            get { return MatrixOfPerformedRegistration.Inverse(); }
        }

        public OBox3 DicomRegistrationMeshROI
        {
            get { return _dicomRegistrationMeshROI; }
            set { _dicomRegistrationMeshROI = value; }
        }

        public bool HasThreePointRegistration
        {
            get
            {
                // Identity counts as no three-point step, so a step that is exactly Identity
                // cannot be told apart from none. The other Has* properties use the same rule.
                return !ThreePointRegistrationMatrix.isNaN_Or_Infinity && !ThreePointRegistrationMatrix.isIdentity;
            }
        }

        public bool HasBestFitRegistration
        {
            get
            {
                return !BestFitRegistrationMatrix.isNaN_Or_Infinity && !BestFitRegistrationMatrix.isIdentity;
            }
        }

        public bool HasManualRegistration
        {
            get
            {
                return !ManualRegistrationMatrix.isNaN_Or_Infinity && !ManualRegistrationMatrix.isIdentity;
            }
        }

        public EvreNor.ImplantPlanning.RegisterDicomProcessorRegistrationObject SelectedRegistrationObject 
        { 
            get { return _selectedRegistrationObject; }
            set { _selectedRegistrationObject = value; } 
        }

        public bool MarkedRegionsOnRegistrationObjectExist
        {
            get { return _markedRegionsOnRegistrationObjectExist; }
            set { _markedRegionsOnRegistrationObjectExist = value; }
        }

        public double BFRError
        {
            get { return _bfrError; }
            set { _bfrError = value; }
        }

        public string ChecksumOfRegistrationObject
        {
            get { return _checksumRegistrationObject; }
            set { _checksumRegistrationObject = value; }
        }

        /// <summary>
        /// inverse of the transformation matrix of surgical guide from the performed registration
        /// </summary>
        public Matrix4 InverseTransformationOfSelectedDicomRegistrationObject
        {
            get
            {
                // With no selected object the result is Identity. With a debugger attached or in
                // unit test mode, a precise registration together with a null selected object
                // throws.
                if (SelectedRegistrationObject == null)
                {
                    // if there is a precise registration, then the selected registration object cannot be null. And at this point we should have had renewed the disposed registration object.
                    if (Debugger.IsAttached || Config.ApplicationSettings.UnitTestMode)
                    {
                        if (this.RegistrationWasPerformedAndWasPrecise)
                        {
                            throw new Exception("SelectedRegistrationObject is null but a precise registration was performed. This is inconsistent and may lead to wrong transformation information during the output generation!");
                        }
                    }

                    return Matrix4.Identity;
                }

                return ImplantPlanningData.GetAllTransformationsOfViewerObjectAfterLoadToothPartMatrix_Inverse(SelectedRegistrationObject.RegistrationObjectInPrimaryView);
            }
        }

        public bool RegistrationInfluencedManually
        {
            get { return HasManualRegistration; }
        }

        public bool DicomRegistrationMeshWasEditedAfterRegistration
        {
            get { return _dicomRegistrationMeshWasEditedAfterRegistration; }
            set { _dicomRegistrationMeshWasEditedAfterRegistration = value; }
        }

        public DICOMAlignmentWorkflowOptions SelectedDICOMAlignmentWorkflowByUser
        {
            get
            {
                // this should not happen anymore. 
                if (_selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.None && _dicomScan != null)
                {
                    // Inference happens only while the value is None. A scan at Identity with a
                    // precise registration means Skip, and a valid non-identity scan means
                    // DICOM_To_Mesh; otherwise the value stays None. The result is written to the
                    // field, so later reads do not infer again. GetComposedRegistrationMatrix and
                    // SanityCheckForRegistrationInformation read the field directly and see None
                    // until this getter has run.
                    if (_dicomScan.MatrixToWorld.isIdentity && this.RegistrationWasPerformedAndWasPrecise)
                    {
                        _selectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.Skip;
                    }
                    else if (!_dicomScan.MatrixToWorld.isIdentity && !_dicomScan.MatrixToWorld.isNaN_Or_Infinity && !_dicomScan.MatrixToWorld.isZero)
                    {
                        _selectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_Mesh;
                    }
                }

                return _selectedDICOMAlignmentWorkflowByUser;
            }

            set
            {
                _selectedDICOMAlignmentWorkflowByUser = value;
            }
        }

        public HashSet<List<Vec3>> DualScanMarkerCorrelations
        {
            get 
            {
                // A HashSet of List<Vec3> compares lists by reference, so two lists holding the
                // same points are separate entries.
                if (_dualScanMarkerCorrelations == null)
                {
                    _dualScanMarkerCorrelations = new HashSet<List<Vec3>>();
                }

                return _dualScanMarkerCorrelations; 
            }

            set { _dualScanMarkerCorrelations = value; }
        }

        public Dictionary<int, Vec3> DualScanMarkersInPatient
        {
            get 
            {
                if (_dualScanMarkersInPatient == null)
                {
                    _dualScanMarkersInPatient = new Dictionary<int, Vec3>();
                }

                return _dualScanMarkersInPatient; 
            }

            set { _dualScanMarkersInPatient = value; }
        }

        public Dictionary<int, Vec3> DualScanMarkersInProsthesis
        {
            get 
            {
                if (_dualScanMarkersInProsthesis == null)
                {
                    _dualScanMarkersInProsthesis = new Dictionary<int, Vec3>();
                }

                return _dualScanMarkersInProsthesis; 
            }

            set { _dualScanMarkersInProsthesis = value; }
        }

        public bool HasDualScanRegistrationMatrix
        {
            get { return (!_dualScanRegistrationMatrix.isNaN_Or_Infinity) && (!_dualScanRegistrationMatrix.isIdentity); }
        }

        public Matrix4 DualScanRegistrationMatrix
        {
            get 
            {
                if (_dualScanRegistrationMatrix.isNaN_Or_Infinity || _dualScanRegistrationMatrix.isZero)
                {
                    _dualScanRegistrationMatrix = Matrix4.Identity;
                }

                return _dualScanRegistrationMatrix; 
            }

            set { _dualScanRegistrationMatrix = value; }
        }

        public double DualScanMatchingError
        {
            get { return _dualScanMatchingError; }
            set { _dualScanMatchingError = value; }
        }

        /// <summary>
        /// List of objects with user decisions if they should be transformed together with the dicomScan (stl meshes of implants, bridges, etc.). This should only be necessary if the user
        /// transforms the dicomScan manually after a (precise) marker reference based registration.
        /// </summary>
        
        public List<SelectableViewerObject> AdditionalObjectsWithDecisionsToTransformOnDemand
        {
            get 
            {
                // The list is created lazily and pruned on every read. Pruning works on the stored
                // list itself, so callers holding a reference to it see entries disappear.
                if (_additionalObjectsWithDecisionsToTransformAfterRegistration == null)
                {
                    _additionalObjectsWithDecisionsToTransformAfterRegistration = new List<SelectableViewerObject>();
                }

                // cleanup nullpointers.
                CleanupListOfAdditionalObjectsWithDecisionsToTransformAfterRegistration(ref _additionalObjectsWithDecisionsToTransformAfterRegistration); 

                return _additionalObjectsWithDecisionsToTransformAfterRegistration; 
            }

            set { _additionalObjectsWithDecisionsToTransformAfterRegistration = value; }
        }

        public virtual bool DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase
        {
            get
            {
                if (this.Jaw == null || this.Jaw.ImplantPlanningData == null)
                {
                    return false;
                }

                // Dual-jaw planning always checks the lower jaw; the bool argument true selects
                // upper-jaw parts. Both part checks also require ProsthesisDICOMInfoForStaticJaw
                // to be null. With no jaw or no planning data the result is false.
                JawType jawType = this.Jaw.ImplantPlanningData.IsDualJawPlanning ? JawType.Lower : this.Jaw.ImplantPlanningData.SelectedJawForPlanning;

                bool hasExtractedDualScanProsthesisMesh = this.Jaw != null && this.Jaw.AllPartsOfType(
                    ToothPartType.DualScanExtractedProsthesisMesh, 
                    jawType == JawType.Upper).Count > 0 && this.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw == null;


                bool hasExtractedSurgicalKitBottomMesh = hasExtractedDualScanProsthesisMesh;
                if (!hasExtractedSurgicalKitBottomMesh)
                {
                    // using the ExtractSurgicalGuideBottomOutputTypes. 
                    hasExtractedSurgicalKitBottomMesh = this.Jaw.AllPartsOfTypes(ToothPartTypeCollection.ExtractSurgicalGuideBottomOutputTypes, jawType == JawType.Upper).Count > 0 && this.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw == null;
                }

                return hasExtractedSurgicalKitBottomMesh;
            }
        }

        public virtual ViewerObject MovingAlignmentObject
        {
            get
            {
                if (Debugger.IsAttached && this.DicomScan == null)
                {
                    throw new Exception("Dear developer: Why is the moving alignment object null here?");
                }

                return this.DicomScan;
            }
        }

        public ThreePointAlignmentInformation ThreePointAlignmentInfo
        {
            get { return _threePointAlignmentInfo; }
            set { _threePointAlignmentInfo = value; }
        }

        public Matrix4 AutomaticCTtoMeshMatrix
        {
            get
            {
                if (_automaticCTtoMeshMatrix.isNaN_Or_Infinity || _automaticCTtoMeshMatrix.isZero)
                {
                    _automaticCTtoMeshMatrix = Matrix4.Identity;
                }
                return _automaticCTtoMeshMatrix;
            }
            set
            {
                _automaticCTtoMeshMatrix = value;
            }
        }

        public bool HasAutomaticCTtoMeshRegistration
        {
            get
            {
                return !AutomaticCTtoMeshMatrix.isNaN_Or_Infinity && !AutomaticCTtoMeshMatrix.isIdentity;
            }
        }

        public virtual Matrix4 SceneOrientationTransformationAfterCTAlignment
        {
            get 
            {
                if (_sceneOrientationTransformationAfterCTAlignment.isNaN_Or_Infinity || _sceneOrientationTransformationAfterCTAlignment.isZero)
                {
                    _sceneOrientationTransformationAfterCTAlignment = Matrix4.Identity;
                }
                return _sceneOrientationTransformationAfterCTAlignment; 
            }
            set 
            {
                _sceneOrientationTransformationAfterCTAlignment = value;

                // maybe there is a combination of 180-rotations. Then set it back to identity, to avoid bad rendering issues etc.
                if (ImplantPlanningData.AreTwoMatricesEqual(value, Matrix4.Identity))
                {
                    // A near-identity result, such as two 180° rotations composed with rounding
                    // error, becomes exact Identity.
                    // HasSceneOrientationTransformationAfterCTAlignment then reports false for it.
                    _sceneOrientationTransformationAfterCTAlignment = Matrix4.Identity;
                }
            }
        }

        public bool HasSceneOrientationTransformationAfterCTAlignment
        {
            get { return (!SceneOrientationTransformationAfterCTAlignment.isNaN_Or_Infinity) && 
                         (!SceneOrientationTransformationAfterCTAlignment.isIdentity) &&
                         (!SceneOrientationTransformationAfterCTAlignment.isZero); }
        }


        public bool? AllowBoneSupportedGuideWithoutPerformedAndPreciseRegistration
        {
            get { return _allowBoneSupportedGuideWithoutPerformedAndPreciseRegistration; }
            set { _allowBoneSupportedGuideWithoutPerformedAndPreciseRegistration = value; }
        }

        /// <summary>
        /// Fixed bug! HasRegistrationWithDualScanMesh was previously:
        /// (this.RegistrationWasPerformed && this.RegistrationObjectIsWithMesh)
        ///  ||  (this.AllowBoneSupportedGuideWithoutPerformedRegistration.GetValueOrDefault(false));
        /// </summary>
        public bool HasEnoughRegistrationInformationToStartSurgicalGuideWorkflow
        {
            get
            {
                // A precise registration is always enough. Otherwise the opt-in decides, and a
                // null opt-in counts as false.
                if (!this.RegistrationWasPerformedAndWasPrecise)
                {
                    return AllowBoneSupportedGuideWithoutPerformedAndPreciseRegistration.GetValueOrDefault(false);
                }

                return true;
            }
        }

        #endregion


        #region RegStuff to update and restore the current position of one (the moving) alignment object

        /// <summary>
        /// returns true if the registration matrices are consistent
        /// </summary>
        /// <returns></returns>
        protected virtual bool AreDicomToMeshRegistrationMatricesConsistent()
        {
            if (!this.HasThreePointRegistration && !this.HasBestFitRegistration && !this.HasManualRegistration && !this.HasAutomaticCTtoMeshRegistration && ! this.HasSceneOrientationTransformationAfterCTAlignment)
            {
                // The shortcut applies only when no step is stored and the accumulated matrix is
                // Identity; the accumulated getter may first take the object's world matrix. If no
                // steps are stored but the accumulated matrix is not Identity, the code falls
                // through and fails, because the list product is Identity.
                if(this.AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
                {
                    // nothing is set at all. This should be fine
                    return true;
                }
            }

            // check if the concatenated matrices are equal to the accumulated registration matrix for the moving alignment object
            if (this.IsConcatenationEqual(GetAllTransformationMatricesForCTtoMeshAlignment(), this.AccumulatedRegistrationMatrixForMovingAlignmentObject))
            {
                return true;
            }

            if (Debugger.IsAttached || Config.ApplicationSettings.UnitTestMode)
            {
                throw new Exception("Concatenation of stored registration matrices is not equal to accumulated registration matrix for CT-to-Mesh registration.");
            }

            return false;
        }

        /// <summary>
        /// returns true if the registration matrices are consistent
        /// </summary>
        /// <returns></returns>
        protected virtual bool AreDicomToDicomRegistrationMatricesConsistent()
        {
            // The "nothing set" case for CT-to-CT looks at the object's world matrix, not at the
            // accumulated matrix. A manual step forces the full check even when the object sits at
            // Identity.
            if(this.MovingAlignmentObject == null || (this.MovingAlignmentObject.MatrixToWorld.isIdentity && !this.RegistrationInfluencedManually))
            {
                // nothing is set at all. This should be fine
                return true;
            }

            // check if the concatenated matrices are equal to the accumulated registration matrix for the moving alignment object
            if (this.IsConcatenationEqual(GetAllTransformationMatricesForCTtoCTAlignment(), this.AccumulatedRegistrationMatrixForMovingAlignmentObject))
            {
                return true;
            }

            if (Debugger.IsAttached || Config.ApplicationSettings.UnitTestMode)
            {
                throw new Exception("Concatenation of stored registration matrices is not equal to accumulated registration matrix for CT-to-CT registration.");
            }

            return false;
        }

        /// <summary>
        /// returns true is the concatenation of the order dependent matrices is equal to the given result 
        /// </summary>
        /// <param name="matricesToConcatenateOrderDependent"></param>
        /// <param name="resultToCompare"></param>
        /// <returns></returns>
        protected bool IsConcatenationEqual(List<Matrix4> matricesToConcatenateOrderDependent, Matrix4 resultToCompare)
        {
            // A zero or NaN/infinite matrix anywhere is treated as unset or broken data. It never
            // compares equal, not even to another such matrix.
            if (resultToCompare.isZero || resultToCompare.isNaN_Or_Infinity)
            {
                return false;
            }

            foreach (var otherMat in matricesToConcatenateOrderDependent)
            {
                if (otherMat.isNaN_Or_Infinity || otherMat.isZero)
                {
                    return false;
                }
            }

            // implementation of the Matrix compare method from resulttest.h in the python wrapper of R3D
            float maxAbsValue = float.MinValue;

            List<Matrix4> allMats = new List<Matrix4>();
            allMats.AddRange(matricesToConcatenateOrderDependent);
            allMats.Add(resultToCompare);

            // The result matrix joins the component list here so it counts toward both the
            // largest-entry scale and the matrix count used in the tolerance. The tolerance is the
            // float machine epsilon times the largest absolute entry times 256 times the number of
            // matrices. For five stored steps plus the result (6 matrices) with a largest entry of
            // 50, that is 1.19e-7 * 50 * 256 * 6, about 0.0092. A large translation therefore
            // loosens the check for every entry, rotation entries included.
            foreach (var mat in allMats)
            {
                for (int i = 0; i < 16; i ++)
                {
                    if (Math.Abs(mat[i]) > maxAbsValue)
                    {
                        maxAbsValue = (float)Math.Abs(mat[i]);
                    }
                }
            }

            // tolerance from the R3D method
            float tolerance = 1.1920929e-07f * maxAbsValue * 256 * allMats.Count;

            // comput the concatenation of the the matrices
            Matrix4 concatenation = Matrix4.Identity;
            // The product is built left to right, Identity * m1 * m2 * ..., which matches how each
            // step is right-multiplied onto the accumulated matrix when it is applied. An empty
            // list yields Identity.
            foreach(var mat in matricesToConcatenateOrderDependent)
            {
                concatenation = concatenation * mat;
            }

            // Entries are cast to float and compared against the same absolute tolerance. A single
            // entry out of range fails the whole comparison.
            for (int i = 0; i < 16; i++)
            {
                if (Math.Abs((float)concatenation[i] - (float)resultToCompare[i]) > (double)tolerance)
                {
                    return false;
                }
            }

            return true;
        }

        public void CleanupListOfAdditionalObjectsWithDecisionsToTransformAfterRegistration(ref List<SelectableViewerObject> listWithAdditionalObjects)
        {
            if (listWithAdditionalObjects == null || listWithAdditionalObjects.Count == 0)
            {
                // nothing to do.
                return;
            }

            // collect objects to delete
            List<SelectableViewerObject> objectsToRemove = new List<SelectableViewerObject>();
            // An entry is dropped when its object is null, disposed, or no longer added to the
            // viewer. Removal happens in a second pass because removing from a List while
            // enumerating it throws InvalidOperationException.
            foreach (var additionalObj in listWithAdditionalObjects)
            {
                if (additionalObj.SelectedObject == null || additionalObj.SelectedObject.IsDisposedViewerObject || !additionalObj.SelectedObject.IsAddedToViewer)
                {
                    objectsToRemove.Add(additionalObj);
                }
            }

            foreach (var removeObj in objectsToRemove)
            {
                listWithAdditionalObjects.Remove(removeObj);
            }
        }

        public void UpdateSelectedDICOMAlignmentWorflowByUserIfNecessary()
        {
            // first check if there are already two DICOM data sets loaded, i.e. FullJawAcquisition case
            string pathLoadDicomCTMaster = Config.ApplicationSettings.LoadDicom;
            string pathLoadDicomCTSlaveUpper = EvreNor.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.LoadDicomProsthesisUpperJaw;
            string pathLoadDicomCTSlaveLower = EvreNor.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.LoadDicomProsthesisLowerJaw;

            // The upper-jaw prosthesis path wins when both prosthesis paths are set.
            string pathLoadDicomCTSlave = (!string.IsNullOrEmpty(pathLoadDicomCTSlaveUpper) ? pathLoadDicomCTSlaveUpper : pathLoadDicomCTSlaveLower);

            // Both paths must exist on disk as a directory or a file. A non-empty path that does
            // not exist falls through to the configured default.
            if (!string.IsNullOrEmpty(pathLoadDicomCTMaster) && !string.IsNullOrEmpty(pathLoadDicomCTSlave))
            {
                // maybe it was a nonsense but valid path.
                if ((Directory.Exists(pathLoadDicomCTMaster) || File.Exists(pathLoadDicomCTMaster)) &&
                    (Directory.Exists(pathLoadDicomCTSlave) || File.Exists(pathLoadDicomCTSlave)))
                {
                    this.SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_DICOM;
                    return;
                }
            }

            // no dual scenario is loaded. Then check configured preselection.
            if (EvreNor.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.DefaultDICOMAlignmentWorkflow > 0)
            {
                // The configured numbers map explicitly and do not follow the enum values: in the
                // enum Skip is 1, but configured 1 means DICOM_To_Mesh. A value above 3 leaves the
                // selection unchanged and throws under a debugger. Zero or below leaves the
                // current value as it is, so the UI can ask the user.
                switch (EvreNor.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.DefaultDICOMAlignmentWorkflow)
                {
                    case 1: // Standard (DICOM To Mesh.)
                        this.SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_Mesh;
                        break;
                    case 2: // Alternative - DICOM To DICOM
                        this.SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_DICOM;
                        break;
                    case 3: // Advanced - Skip DICOM Alignment
                        this.SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.Skip;
                        break;
                    default:
                        if (Debugger.IsAttached)
                        {
                            throw new Exception("Dear developer: This selected DICOM alignment option should not happened here!");
                        }
                        break;
                }

                return;
            }

            // do not change the selectedDICOMAlignmentWorkflowByUser. It will triggered the ui to ask the user on demand when necessary.
        }

        protected virtual Matrix4 GetComposedRegistrationMatrix()
        {
            // This reads the field, not the property, so an undecided workflow (None) is not
            // inferred here and yields Identity, just like Skip. The dual-scan matrix is ignored
            // for DICOM_To_Mesh, and the auto CT-to-mesh and three-point matrices are ignored for
            // DICOM_To_DICOM.
            Matrix4 composedRegMatrix = Matrix4.Identity;

            // Phase 1 (dicom to mesh), order of transformation if there are more than one kind of transformation:
            // 1) Automatically CT-to-Mesh alignment
            // 2) 3 point alignment
            // 3) BFR
            // 4) Manual
            // 5) Scene orientation

            if (_selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.DICOM_To_Mesh)
            {
                Matrix4 threePointMatrix = this.HasThreePointRegistration ? this.ThreePointRegistrationMatrix : Matrix4.Identity;
                Matrix4 bfrMatrix = this.HasBestFitRegistration ? this.BestFitRegistrationMatrix : Matrix4.Identity;
                Matrix4 manualMatrix = this.HasManualRegistration ? this.ManualRegistrationMatrix : Matrix4.Identity;
                Matrix4 automaticCTtoMeshMatrix = this.HasAutomaticCTtoMeshRegistration ? this.AutomaticCTtoMeshMatrix : Matrix4.Identity;

                Matrix4 sceneTransformation = this.HasSceneOrientationTransformationAfterCTAlignment ? this.SceneOrientationTransformationAfterCTAlignment : Matrix4.Identity;

                // This order must stay the same as in
                // GetAllTransformationMatricesForCTtoMeshAlignment. Otherwise the consistency
                // check compares the accumulated matrix against a different product.
                composedRegMatrix = automaticCTtoMeshMatrix * threePointMatrix * bfrMatrix * manualMatrix * sceneTransformation;

                
            }
            else if (_selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.DICOM_To_DICOM)
            {
                Matrix4 dualRegMatrix = this.HasDualScanRegistrationMatrix ? this.DualScanRegistrationMatrix : Matrix4.Identity;
                Matrix4 bfrMatrix = this.HasBestFitRegistration ? this.BestFitRegistrationMatrix : Matrix4.Identity;
                Matrix4 manualMatrix = this.HasManualRegistration ? this.ManualRegistrationMatrix : Matrix4.Identity;

                Matrix4 sceneTransformation = this.HasSceneOrientationTransformationAfterCTAlignment ? this.SceneOrientationTransformationAfterCTAlignment : Matrix4.Identity;

                // This order must stay the same as in
                // GetAllTransformationMatricesForCTtoCTAlignment.
                composedRegMatrix = dualRegMatrix * bfrMatrix * manualMatrix * sceneTransformation;
            }
            else if (_selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.Skip)
            {
                composedRegMatrix = Matrix4.Identity;
            }

            return composedRegMatrix;
        }

        /// <summary>
        /// update the moving alignment object (typically the DICOM Scan). 
        /// </summary>
        /// <param name="updateWithThisMatrix"></param>
        protected virtual void UpdateMovingAlignmentObject(Matrix4 updateWithThisMatrix)
        {
            // The update is right-multiplied onto the object's existing world matrix. A null
            // moving object is ignored in release and throws under a debugger.
            if (this.MovingAlignmentObject == null)
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the moving alignment object null here?");
                }

                return;
            }

            // do it in this way, because it could be the case that there is already a transformation stored here
            this.MovingAlignmentObject.MatrixToWorld = this.MovingAlignmentObject.MatrixToWorld * updateWithThisMatrix;
        }

        private void RestoreToThreePointRegistration(Matrix4 inverseBFR, bool keepBFRAlignment)
        {
            if (Debugger.IsAttached)
            {
                // check the manual case is not allowed here anymore. We will introduce an UndoManual option which make this AlignmentType obsolete.
                if (this.HasManualRegistration)
                {
                    throw new Exception("Dear developer: the manual registration matrix should be reset to zero before.");
                }

                // These checks run only with a debugger attached, so in release a leftover manual
                // matrix or a mismatched inverse goes unnoticed. The two Identity entries only pad
                // the list. The comparison is between the passed matrix and the inverse of the
                // stored BFR matrix, within tolerance.
                List<Matrix4> matricesToConcatenate = new List<Matrix4>() { inverseBFR, Matrix4.Identity, Matrix4.Identity };
                if (!this.HasBestFitRegistration || !this.IsConcatenationEqual(matricesToConcatenate, this.BestFitRegistrationMatrix.Inverse()))
                {
                    throw new Exception("Dear developer: why is the passed inverse BFR matrix not equal to the inverse of existent BFR matrix?");
                }
            }

            // When keeping the BFR result, the whole composed registration is stored as the
            // three-point matrix and the BFR matrix is cleared below. Neither the object nor the
            // accumulated matrix moves.
            if (keepBFRAlignment)
            {
                this.ThreePointRegistrationMatrix = this.MatrixOfPerformedRegistration;
            }
            else
            {
                // restore to the 3-point alignment only.
                this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * inverseBFR;
                // Without keeping it, the BFR step is undone by right-multiplying its inverse, so
                // an accumulated A*T*B becomes A*T. This is only right when BFR was the last step
                // applied, which is why the manual matrix must already be Identity.
                this.UpdateMovingAlignmentObject(inverseBFR);
                UpdateDicomRegistrationMeshROI(inverseBFR);
            }

            // remove bfr alignment
            this.BestFitRegistrationMatrix = Matrix4.Identity;
        }

        protected void UpdateDicomRegistrationMeshROI(Matrix4 matrix)
        {
            // only update it if the moving alignment object is the DICOM scan!
            if (!this.DicomRegistrationMeshROI.IsEmpty && this.MovingAlignmentObject == this.DicomScan && SelectedDICOMAlignmentWorkflowByUser != DICOMAlignmentWorkflowOptions.DICOM_To_DICOM)
            {
                // The ROI is only transformed when it is non-empty, the moving object is the
                // DicomScan instance itself, and the workflow is not DICOM_To_DICOM. The workflow
                // is read through the property, so it may be inferred here.
                this.DicomRegistrationMeshROI = this.DicomRegistrationMeshROI.GetTransformed(matrix);
            }
        }

        private void UpdateThreePointRegistration(Matrix4 threePointMatrix)
        {
            this.ThreePointRegistrationMatrix = threePointMatrix;
            // The stored three-point matrix is replaced, while the accumulated matrix and the
            // object position are multiplied on top of what is already there. The two only stay
            // consistent if no three-point step was stored before. The steps must also be applied
            // in list order, because each one is right-multiplied. The BFR, dual-scan and auto
            // CT-to-mesh updates follow the same pattern.
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * threePointMatrix;

            this.UpdateMovingAlignmentObject(threePointMatrix);
            UpdateDicomRegistrationMeshROI(threePointMatrix);
        }

        private void UpdateBFRRegistration(Matrix4 bfrMatrix)
        {
            this.BestFitRegistrationMatrix = bfrMatrix;
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * bfrMatrix;

            this.UpdateMovingAlignmentObject(bfrMatrix);
            UpdateDicomRegistrationMeshROI(bfrMatrix);
        }

        /// <summary>
        /// virtual methid as the manual registration update is different in some deriving classes. So the guide compare window implements it slightly different, as there the Manual Matrix 
        /// should represent the complete registration matrix as we are not in the "edit surgical guide" step at this point.
        /// </summary>
        /// <param name="manualMatrixFromRegistrationObject"></param>
        protected virtual void UpdateManualRegistration(Matrix4 manualMatrixFromRegistrationObject)
        {
            // the following statement is a hack to overcome the coordinate system mess of OpenGL (left hand) and Collision Detection (right hand). The second part of the hack is 
            // in the OpenTK.Graphics matrix and mesh functions, where our model view matrix - from opengl point of view - is still being transposed internally before the the rendering is actually performed!
            manualMatrixFromRegistrationObject = manualMatrixFromRegistrationObject.Inverse();

            // Unlike the other steps, the manual step accumulates. Each incremental move is
            // multiplied onto the stored manual matrix, so several manual moves in a row stay
            // consistent with the accumulated matrix.
            this.ManualRegistrationMatrix = this.ManualRegistrationMatrix * manualMatrixFromRegistrationObject;
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * manualMatrixFromRegistrationObject;

            this.UpdateMovingAlignmentObject(manualMatrixFromRegistrationObject);
            UpdateDicomRegistrationMeshROI(manualMatrixFromRegistrationObject);
        }

        /// <summary>
        /// The caller passes the inverse of the current manual matrix. Right-multiplying it cancels
        /// the manual step only when that step was the most recently applied one: an accumulated
        /// A*T*B*M becomes A*T*B, which matches the list once the stored manual matrix is Identity.
        /// </summary>
        private void UndoManualRegistration(Matrix4 currentManualMatrixInverse)
        {
            // Fix for: "In some cases manual matrix not fine grained resettable"
            this.ManualRegistrationMatrix = Matrix4.Identity;
            
            // introduce a new AlignmentType called UndoManual. This should be necessary to distinguish the Crashbahn: Reset - SetLandmarks - Undo should bring back the BFR!
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * currentManualMatrixInverse;

            this.UpdateMovingAlignmentObject(currentManualMatrixInverse);
            UpdateDicomRegistrationMeshROI(currentManualMatrixInverse);
        }

        protected virtual void UpdateToNonAlignment()
        {
            // Order matters here. The inverse of the composed registration is taken while the step
            // matrices still hold their values. Resetting them first would make it Identity and
            // leave the object and ROI where they are.
            this.UpdateMovingAlignmentObject(this.MatrixInverseOfPerformedRegistration);
            UpdateDicomRegistrationMeshROI(this.MatrixInverseOfPerformedRegistration);

            DicomScan dicomScan = this.MovingAlignmentObject as DicomScan;
            // A DicomScan is then put to exact Identity, which drops rounding residue and any
            // transformation not covered by the stored steps. Any other moving object keeps the
            // position reached by the inverse.
            if (dicomScan != null)
            {
                dicomScan.MatrixToWorld = Matrix4.Identity;
            }

            // After these resets, the CT-to-mesh check takes its "nothing set" branch, because the
            // accumulated matrix is Identity too.
            this.ThreePointRegistrationMatrix = Matrix4.Identity;
            this.BestFitRegistrationMatrix = Matrix4.Identity;
            this.DualScanRegistrationMatrix = Matrix4.Identity;
            this.ManualRegistrationMatrix = Matrix4.Identity;
            this.AutomaticCTtoMeshMatrix = Matrix4.Identity;
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = Matrix4.Identity;
            this.SceneOrientationTransformationAfterCTAlignment = Matrix4.Identity;
        }

        private void UpdateDualScanRegistration(Matrix4 transformation)
        {
            this.DualScanRegistrationMatrix = transformation;
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * transformation;

            this.UpdateMovingAlignmentObject(transformation);
            UpdateDicomRegistrationMeshROI(transformation);
        }

        /// <summary>
        /// virtual method to update the matrix. In the CompareMesh Window, the matrix gets treated differently. 
        /// This Method is used only in guide Workflow.
        /// </summary>
        /// <param name="matrixFromAutoCTtoMeshAlignment"></param>
        protected virtual void UpdateAutoCTtoMeshAlignmentRegistration(Matrix4 matrixFromAutoCTtoMeshAlignment)
        {
            this.AutomaticCTtoMeshMatrix = matrixFromAutoCTtoMeshAlignment;
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * matrixFromAutoCTtoMeshAlignment;

            this.UpdateMovingAlignmentObject(matrixFromAutoCTtoMeshAlignment);
            UpdateDicomRegistrationMeshROI(matrixFromAutoCTtoMeshAlignment);
        }

        /// <summary>
        /// Needed because:
        /// When real 180° rotations are combined in a concatenated matrix, then there will be numerical errors and the correct inverse cannot be generated by the java script
        /// for the output generation. Because of this, we need to restore the moving alignment object, first, to have the accumulated registration matrix to be identity.
        /// </summary>
        /// <param name="transformation"></param>
        protected virtual void RestorePositionOfMovingAlignmentObject(Matrix4 transformation)
        {
            // This is only valid while the accumulated matrix is Identity, that is, after the
            // registration was reset. It sets, rather than multiplies, both the accumulated matrix
            // and the object position to the given matrix. The stored step matrices and the ROI
            // are left untouched. Invalid input is ignored in release.
            if (transformation.isNaN_Or_Infinity || transformation.isZero || this.MovingAlignmentObject == null || !this.AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
            {
                if (Debugger.IsAttached)
                {
                    throw new Exception("Dear developer: why is the transformation matrix to restore not valid or the accumulated registration matrix is not the identity here?");
                }

                return;
            }

            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = transformation;
            this.MovingAlignmentObject.MatrixToWorld = transformation;
        }

        private void RestoreDualScanRegistrationBeforeBFR(Matrix4 inverseBFR, bool keepBFRAlignment)
        {
            // The same rules apply as in RestoreToThreePointRegistration, with the dual-scan
            // matrix in the role of the three-point matrix.
            if (Debugger.IsAttached)
            {
                // check the manual case is not allowed here anymore. We will introduce an UndoManual option which make this AlignmentType obsolete.
                if (this.HasManualRegistration)
                {
                    throw new Exception("Dear developer: the manual registration matrix should be reset to zero before.");
                }

                List<Matrix4> matricesToConcatenate = new List<Matrix4>() { inverseBFR, Matrix4.Identity, Matrix4.Identity };
                if (!this.HasBestFitRegistration || !this.IsConcatenationEqual(matricesToConcatenate, this.BestFitRegistrationMatrix.Inverse()))
                {
                    throw new Exception("Dear developer: why is the passed inverse BFR matrix not equal to the inverse of existent BFR matrix?");
                }
            }

            if (keepBFRAlignment)
            {
                this.DualScanRegistrationMatrix = this.MatrixOfPerformedRegistration;
            }
            else
            {
                // restore to the dual scan registration only.
                this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * inverseBFR;
                this.UpdateMovingAlignmentObject(inverseBFR);
                UpdateDicomRegistrationMeshROI(inverseBFR);
            }

            // remove bfr alignment
            this.BestFitRegistrationMatrix = Matrix4.Identity;
        }

        public virtual void UpdateAlignmentByType(AlignmentType alignmentType, Matrix4 transformation, bool keepBFRAlignment)
        {
            // we have to revert the old situation in the BaseData function body and transfer this relationship to this method. In the old situation the threeway alignment was a valid state.
            if (transformation.isNaN_Or_Infinity || transformation.isZero)
            {
                // this is a potential issue in the 3-way alignment step. If the user has added three-point landmarks but the BFR has not been calculated the 3-point alignment procedure will hit here. Because when 
                // execting RestoreToThreePoint from the 3-way alignment, the code manually sets the _transVtkMatrix to identity (in MaterialiseViewerCtrl3WayRegistration::ThreeWayRegistrationButton_Click).
                if (Debugger.IsAttached)
                {
                    throw new Exception("Transformation matrix is not valid.");
                }
                return;
            }

            // A zero or NaN/infinite transformation is dropped before dispatch. Even NonAlignment,
            // which ignores the matrix, therefore needs a valid one such as Identity.
            // keepBFRAlignment is only used by the three Restore types. An unknown type does
            // nothing in release.
            switch (alignmentType)
            {
                case AlignmentType.NonAlignment:
                    this.UpdateToNonAlignment();
                    break;
                case AlignmentType.ThreePoint:
                    this.UpdateThreePointRegistration(transformation);
                    break;
                case AlignmentType.BestFit:
                    this.UpdateBFRRegistration(transformation);
                    break;
                case AlignmentType.Manual:
                    this.UpdateManualRegistration(transformation);
                    break;
                case AlignmentType.AutoCTtoMeshAlignment:
                    UpdateAutoCTtoMeshAlignmentRegistration(transformation);
                    break;
                case AlignmentType.RestoreToThreePoint:
                    this.RestoreToThreePointRegistration(transformation, keepBFRAlignment);
                    break;
                case AlignmentType.UndoManual:
                    this.UndoManualRegistration(transformation);
                    break;
                case AlignmentType.DualScan:
                    this.UpdateDualScanRegistration(transformation);
                    break;
                case AlignmentType.RestorePositionOfMovingAlignmentObject:
                    RestorePositionOfMovingAlignmentObject(transformation);
                    break;
                case AlignmentType.RestoreToAutoCTtoMeshAlignment:
                    RestoreToAutoCTtoMeshAlignment(transformation, keepBFRAlignment);
                    break;
                case AlignmentType.RestoreDualScanRegistrationBeforeBFR:
                    RestoreDualScanRegistrationBeforeBFR(transformation, keepBFRAlignment);
                    break;
                case AlignmentType.SceneOrientationTransformation:
                    UpdateSceneOrientationTransformation(transformation);
                    break;
                default:
                    if (Debugger.IsAttached)
                    {
                        throw new Exception("No supported AlignmentInformation: " + alignmentType.ToString());
                    }
                    break;
            }
        }

        public bool SanityCheckForRegistrationInformation()
        {
            bool result = false;

            // None is checked like DICOM_To_Mesh, while Skip returns false. With a debugger
            // attached or in unit test mode, an inconsistency throws instead of returning false.
            if (this._selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.None || this._selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.DICOM_To_Mesh)
            {
                result = AreDicomToMeshRegistrationMatricesConsistent();
            }
            else if (this._selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.DICOM_To_DICOM)
            {
                result = AreDicomToDicomRegistrationMatricesConsistent();
            }

            return result;
        }

        /// <summary>
        /// Returns all transformation matrices which are applied to the dicom scan. 
        /// The order is of this list is of importance! The matrices to concatenate from first to last of this list is equal to their product from right to left.
        /// </summary>
        /// <returns></returns>
        protected virtual List<Matrix4> GetAllTransformationMatricesForCTtoMeshAlignment()
        {
            // ManualRegistrationMatrix has to be the last matrix by definition because of RestoreToThreePoint and UndoManual register actions.
            return new List<Matrix4>() { AutomaticCTtoMeshMatrix, ThreePointRegistrationMatrix, BestFitRegistrationMatrix, ManualRegistrationMatrix, SceneOrientationTransformationAfterCTAlignment };
        }

        protected List<Matrix4> GetAllTransformationMatricesForCTtoCTAlignment()
        {
            return new List<Matrix4>() { DualScanRegistrationMatrix, BestFitRegistrationMatrix, ManualRegistrationMatrix, SceneOrientationTransformationAfterCTAlignment };
        }

        /// <summary>
        /// Restores to the automatic CT to Mesh alignment after the BFR alignment was removed.
        /// </summary>
        /// <param name="inverseBFR"></param>
        /// <param name="keepBFRAlignment"></param>
        private void RestoreToAutoCTtoMeshAlignment(Matrix4 inverseBFR, bool keepBFRAlignment)
        {
            // The same rules apply as in RestoreToThreePointRegistration, with the auto CT-to-mesh
            // matrix in the role of the three-point matrix.
            if (Debugger.IsAttached)
            {
                // check the manual case is not allowed here anymore. We will introduce an UndoManual option which make this AlignmentType obsolete.
                if (this.HasManualRegistration)
                {
                    throw new Exception("Dear developer: the manual registration matrix should be reset to zero before.");
                }

                List<Matrix4> matricesToConcatenate = new List<Matrix4>() { inverseBFR, Matrix4.Identity, Matrix4.Identity };
                if (!this.HasBestFitRegistration || !this.IsConcatenationEqual(matricesToConcatenate, this.BestFitRegistrationMatrix.Inverse()))
                {
                    throw new Exception("Dear developer: why is the passed inverse BFR matrix not equal to the inverse of existent BFR matrix?");
                }
            }

            if (keepBFRAlignment)
            {
                this.AutomaticCTtoMeshMatrix = this.MatrixOfPerformedRegistration;
            }
            else
            {
                // restore to the CT to Mesh alignment only.
                this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * inverseBFR;
                this.UpdateMovingAlignmentObject(inverseBFR);
                UpdateDicomRegistrationMeshROI(inverseBFR);
            }

            // remove bfr alignment
            this.BestFitRegistrationMatrix = Matrix4.Identity;
        }


        private void UpdateSceneOrientationTransformation(Matrix4 updatedTransformation)
        {
            // Only the accumulated matrix, the stored scene matrix and the ROI change here; the
            // moving object's position is not updated. The setter may snap the new scene matrix to
            // exact Identity.
            this.AccumulatedRegistrationMatrixForMovingAlignmentObject = this.AccumulatedRegistrationMatrixForMovingAlignmentObject * updatedTransformation;
            this.SceneOrientationTransformationAfterCTAlignment = this.SceneOrientationTransformationAfterCTAlignment * updatedTransformation;
            this.UpdateDicomRegistrationMeshROI(updatedTransformation);
        }

        #endregion

    }
}
