/*
 * Keeps the registration state of one DICOM scan: separate three-point, best-fit, manual and
 * dual-scan matrices, plus an accumulated matrix that mirrors the transform applied to the moving
 * alignment object. That object is the scan itself unless a derived class overrides
 * MovingAlignmentObject. Callers drive each step through UpdateAlignmentByType, whose handlers
 * update the matching stored matrix, post-multiply the accumulated matrix, move the object's
 * MatrixToWorld and transform the registration-mesh ROI by the same matrix. The selected workflow
 * decides how the stored matrices are composed into MatrixOfPerformedRegistration and which
 * consistency check runs against the accumulated matrix. The workflow is chosen in the constructor
 * from application settings and, if still None, inferred lazily from the scan's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using DentalBaseDotNet;
using EvreNor.ImplantPlanning;
using System.IO;
using System.Diagnostics;

namespace EvreNor
{
    /// <summary>
    /// Marked for runtime serialization, so every field below, including the matrices, collections
    /// and viewer object references, is part of the serialized state.
    /// </summary>
    [Serializable]
    public class DicomRegistrationInformation
    {
        /// <summary>
        /// Set only through the DicomScan property; the constructor rejects null or disposed scans,
        /// but the setter itself does no check.
        /// </summary>
        private DicomScan _dicomScan;

        /// <summary>
        /// Product of every increment applied to the moving object since the last reset. In the
        /// DICOM-to-mesh workflow it should equal three-point * best-fit * manual, and in the
        /// DICOM-to-DICOM workflow dual-scan * manual.
        /// </summary>
        private Matrix4 _accumulatedRegistrationMatrixForMovingAlignmentObject = Matrix4.Identity;
        private Matrix4 _threePointRegistrationMatrix = Matrix4.Identity;
        private Matrix4 _bestFitRegistrationMatrix = Matrix4.Identity;
        private Matrix4 _manualRegistrationMatrix = Matrix4.Identity;

        private ToothPart _dicomRegistrationMesh;
        /// <summary>
        /// NaN until a threshold is assigned.
        /// </summary>
        private double _dicomRegistrationMeshIsoThreshold = Double.NaN;
        /// <summary>
        /// Starts empty, and UpdateDicomRegistrationMeshROI skips empty boxes, so an unset ROI is
        /// never transformed.
        /// </summary>
        private OBox3 _dicomRegistrationMeshROI = OBox3.EmptyBox;
        private bool _registrationWasPerformedAndWasPrecise;
        /// <summary>
        /// NaN until a BFR error is assigned.
        /// </summary>
        private double _bfrError = Double.NaN;

        private RegisterDicomProcessorRegistrationObject _selectedRegistrationObject;
        private string _checksumRegistrationObject = string.Empty;
        private bool _markedRegionsOnRegistrationObjectExist;

        private bool _dicomRegistrationMeshWasEditedAfterRegistration = false;

        private Matrix4 _dualScanRegistrationMatrix = Matrix4.Identity;
        /// <summary>
        /// Stays -1 until a matching error is assigned.
        /// </summary>
        private double _dualScanMatchingError = -1;

        /// <summary>
        /// Defaults to None, which makes the property getter try to infer a workflow from the scan
        /// matrix.
        /// </summary>
        private DICOMAlignmentWorkflowOptions _selectedDICOMAlignmentWorkflowByUser;
        private HashSet<List<Vec3>> _dualScanMarkerCorrelations;
        private Dictionary<int, Vec3> _dualScanMarkersInPatient;
        private Dictionary<int, Vec3> _dualScanMarkersInProsthesis;

        /// <summary>
        /// Null until assigned; the property getter prunes dead entries from this list in place on
        /// every read.
        /// </summary>
        private List<SelectableViewerObject> _additionalObjectsWithDecisionsToTransformAfterRegistration = null;

        /// <summary>
        /// Replaced through the property setter, which may also store null.
        /// </summary>
        private ThreePointAlignmentRegistration _threePointAlignmentRegistration = new ThreePointAlignmentRegistration();

        /// <summary>
        /// Creates the registration information for the given dicom scan.
        /// </summary>
        public DicomRegistrationInformation(DicomScan dicomScan)
        {
            // Null and disposed scans are both rejected with a plain Exception, so an instance
            // always starts with a live scan.
            if (dicomScan == null || dicomScan.IsDisposedViewerObject)
            {
                throw new Exception("DicomScan is necessary for this object.");
            }
            
            DicomScan = dicomScan;
            // Runs after the scan is set. It reads only application settings and the file system,
            // and may leave the workflow at None, in which case the getter infers it later.
            UpdateSelectedDICOMAlignmentWorflowByUserIfNecessary();
        }

        #region Getter and setter
        /// <summary>
        /// Gets or sets the dicom scan.
        /// </summary>
        /// <value>
        /// The scan.
        /// </value>
        public DicomScan DicomScan
        {
            get { return _dicomScan; }
            set => _dicomScan = value;
        }

        /// <summary>
        /// Accumulated registrationMatrixForMovingAlignmentObject
        /// This represents the adjustment of the vtkActor of the alignment object (like DICOM or STL scan)
        /// </summary>
        public Matrix4 AccumulatedRegistrationMatrixForMovingAlignmentObject
        {
            // A NaN, infinite or zero stored matrix is replaced by the current MatrixToWorld of
            // the moving alignment object, and the field is updated. The accumulated matrix thus
            // resyncs with the object's actual position rather than falling back to identity.
            // Under the debugger a null scan throws inside MovingAlignmentObject.
            get
            {
                //indicates identity block was loaded
                if (_accumulatedRegistrationMatrixForMovingAlignmentObject.isNaN_Or_Infinity ||
                    _accumulatedRegistrationMatrixForMovingAlignmentObject.isZero)
                    _accumulatedRegistrationMatrixForMovingAlignmentObject = MovingAlignmentObject.MatrixToWorld;

                return _accumulatedRegistrationMatrixForMovingAlignmentObject;
            }
            set { _accumulatedRegistrationMatrixForMovingAlignmentObject = value; }
        }

        //indicates registration mode 3PR
        public Matrix4 ThreePointRegistrationMatrix
        {
            get
            {
                // An invalid stored matrix is repaired to identity in the field, so
                // HasNoThreePointRegistration reports true and composition treats the step as
                // absent. The best-fit, manual and dual-scan getters below apply the same repair.
                if (_threePointRegistrationMatrix.isNaN_Or_Infinity || _threePointRegistrationMatrix.isZero)
                    _threePointRegistrationMatrix = Matrix4.Identity;

                return _threePointRegistrationMatrix;
            }
            set { _threePointRegistrationMatrix = value; }
        }

        //indicates if registration mode BFR was performed
        public Matrix4 BestFitRegistrationMatrix
        {
            get
            {
                if (_bestFitRegistrationMatrix.isNaN_Or_Infinity || _bestFitRegistrationMatrix.isZero)
                    _bestFitRegistrationMatrix = Matrix4.Identity;

                return _bestFitRegistrationMatrix;
            }
            set { _bestFitRegistrationMatrix = value; }
        }

        public Matrix4 ManualRegistrationMatrix
        {
            get
            {
                if (_manualRegistrationMatrix.isNaN_Or_Infinity || _manualRegistrationMatrix.isZero)
                    _manualRegistrationMatrix = Matrix4.Identity;

                return _manualRegistrationMatrix;
            }
            set { _manualRegistrationMatrix = value; }
        }

        /// <summary>
        /// Gets and sets the mesh for DICOM registration. Throws if the mesh is already disposed
        /// but was not set to null here.
        /// </summary>
        public ToothPart DicomRegistrationMesh
        {
            get
            {
                // Owners must set this to null when disposing the mesh; reading a still-referenced
                // disposed mesh throws instead of returning it.
                if (_dicomRegistrationMesh != null && _dicomRegistrationMesh.IsDisposedViewerObject)
                {
                    throw new Exception("DicomRegistrationMesh is disposed but not set to null!");
                }

                return _dicomRegistrationMesh;
            }
            set => _dicomRegistrationMesh = value;
        }

        /// <summary>
        /// Indicates that a precise registration was performed for this dicom registration information
        /// </summary>
        public bool RegistrationWasPerformedAndWasPrecise
        {
            get { return _registrationWasPerformedAndWasPrecise; }
            set { _registrationWasPerformedAndWasPrecise = value; }
        }

        /// <summary>
        /// Gets or sets the dicom registration mesh iso threshold.
        /// </summary>
        /// <value>
        /// The dicom registration mesh iso threshold.
        /// </value>
        public double DicomRegistrationMeshIsoThreshold
        {
            get { return _dicomRegistrationMeshIsoThreshold; }
            set { _dicomRegistrationMeshIsoThreshold = value; }
        }

        /// <summary>
        /// Matrix of currently performed registration (not inverted)
        /// i.e. the composition of the matrices to perform the registration.
        /// </summary>
        public Matrix4 MatrixOfPerformedRegistration
        {
            get
            {
                // The consistency check runs first for its side effect: in debug or unit-test mode
                // an inconsistency throws. Its boolean result is not used, so in other runs the
                // composed matrix is returned regardless.
                SanityCheckForRegistrationInformation();
                return this.GetComposedRegistrationMatrix();
            }
        }

        public virtual Matrix4 MatrixInverseOfPerformedRegistration
        {
            // Each read recomputes the composition, including the sanity check, and inverts it; a
            // caller that reads it twice pays for both.
            get { return MatrixOfPerformedRegistration.Inverse(); }
        }

        /// <summary>
        /// Gets and sets the current ROI for the DicomRegistrationMesh.
        /// </summary>
        public OBox3 DicomRegistrationMeshROI
        {
            get { return _dicomRegistrationMeshROI; }
            set { _dicomRegistrationMeshROI = value; }
        }

        public bool HasNoThreePointRegistration
        {
            // Because the getter repairs NaN or zero matrices to identity, an invalid stored
            // matrix also counts as no registration.
            get { return ThreePointRegistrationMatrix.isIdentity; }
        }

        public bool HasNoBestFitRegistration
        {
            get { return BestFitRegistrationMatrix.isIdentity; }
        }

        public bool HasNoManualRegistration
        {
            get { return ManualRegistrationMatrix.isIdentity; }
        }

        public RegisterDicomProcessorRegistrationObject SelectedRegistrationObject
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

        public Matrix4 InverseTransformationOfSelectedDicomRegistrationObject
        {
            get
            {
                // Without a selected registration object the result is identity. Under the
                // debugger or in unit-test mode this throws when a precise registration is
                // flagged, since the two states contradict each other.
                if (SelectedRegistrationObject == null)
                {
                    if (Debugger.IsAttached || ApplicationSettings.UnitTestMode)
                    {
                        if (RegistrationWasPerformedAndWasPrecise)
                            throw new Exception($"{nameof(SelectedRegistrationObject)} is null but a precise registration was performed. This is inconsistent and may lead to wrong transformation information during the output generation!");
                    }

                    return Matrix4.Identity;
                }
                else
                    return ImplantPlanningData.GetAllTransformationsOfViewerObjectAfterLoadToothPartMatrix_Inverse(SelectedRegistrationObject.RegistrationObjectInPrimaryView);
            }
        }

        public bool RegistrationInfluencedManually
        {
            // True whenever the manual matrix, after NaN or zero repair, differs from identity;
            // AreDicomToDicomRegistrationMatricesConsistent uses this to decide whether an
            // identity object may skip the check.
            get { return !HasNoManualRegistration; }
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
                // Inference runs only while the field is None. An identity scan matrix with the
                // precise-registration flag set gives Skip, and a valid non-identity matrix gives
                // DICOM_To_Mesh. Any other case leaves None, so the next read tries again. The
                // result is stored, so a later change of the scan matrix does not re-infer.
                if (_selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.None && DicomScan != null)
                {
                    if (DicomScan.MatrixToWorld.isIdentity && RegistrationWasPerformedAndWasPrecise)
                        _selectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.Skip;
                    else if (!DicomScan.MatrixToWorld.isIdentity && !DicomScan.MatrixToWorld.isNaN_Or_Infinity && !DicomScan.MatrixToWorld.isZero)
                        _selectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_Mesh;
                }

                return _selectedDICOMAlignmentWorkflowByUser;
            }
            set { _selectedDICOMAlignmentWorkflowByUser = value;}
        }

        public HashSet<List<Vec3>> DualScanMarkerCorrelations
        {
            get
            {
                // Created on first read and stored, so callers can add to the returned set
                // directly; the two marker dictionaries below are created lazily in the same way.
                if (_dualScanMarkerCorrelations == null)
                    _dualScanMarkerCorrelations = new HashSet<List<Vec3>>();

                return _dualScanMarkerCorrelations;
            }
            set { _dualScanMarkerCorrelations = value; }
        }

        public Dictionary<int, Vec3> DualScanMarkersInPatient
        {
            get
            {
                if(_dualScanMarkersInPatient == null)
                    _dualScanMarkersInPatient = new Dictionary<int, Vec3>();

                return _dualScanMarkersInPatient;
            }
            set { _dualScanMarkersInPatient = value; }
        }

        public Dictionary<int, Vec3> DualScanMarkersInProsthesis
        {
            get
            {
                if (_dualScanMarkersInProsthesis == null)
                    _dualScanMarkersInProsthesis = new Dictionary<int, Vec3>();

                return _dualScanMarkersInProsthesis;
            }
            set { _dualScanMarkersInProsthesis = value; }
        }

        public bool HasNoDualScanRegistrationMatrix
        {
            // Reads the field directly rather than the repairing property, so a NaN or zero field
            // is not reported as identity here.
            get { return _dualScanRegistrationMatrix.isIdentity; }
        }

        public Matrix4 DualScanRegistrationMatrix
        {
            get
            {
                if (_dualScanRegistrationMatrix.isNaN_Or_Infinity || _dualScanRegistrationMatrix.isZero)
                    _dualScanRegistrationMatrix = Matrix4.Identity;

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
        /// This list is used to develop transformations for further objects (like implants) that depend on the registration which was performed for this scan. It was introduced to serialize the right transformation list for data output.
        /// The origin is the AdditionalInformationProvider which checks what this scan contains (which also depends on config in ImplantPlanning).
        /// </summary>
        public List<SelectableViewerObject> AdditionalObjectsWithDecisionsToTransformAfterRegistration
        {
            get
            {
                // Each read removes entries whose selected object is null, disposed or no longer
                // added to the viewer, mutating the stored list in place before returning it.
                CleanupListOfAdditionalObjectsWithDecisionsToTransformAfterRegistration(ref _additionalObjectsWithDecisionsToTransformAfterRegistration);
                return _additionalObjectsWithDecisionsToTransformAfterRegistration;
            }
            set { _additionalObjectsWithDecisionsToTransformAfterRegistration = value; }
        }

        public virtual bool DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase
        {
            get
            {
                // True only when the scan's jaw holds at least one part of type
                // DualScanExtractedProsthesisMesh, planning data exists, and no prosthesis DICOM
                // info is stored for the static jaw.
                bool result = DicomScan != null && DicomScan.Jaw != null 
                  && DicomScan.Jaw.AllPartsOfType(ToothPartType.DualScanExtractedProsthesisMesh).Count > 0
                  && DicomScan.Jaw.ImplantPlanningData != null
                  && DicomScan.Jaw.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw == null;

                // In dual-jaw planning the result additionally needs at least one such part whose
                // IsUpper is not true; if all of them are upper parts, the result becomes false.
                if (result && DicomScan.Jaw.ImplantPlanningData.IsDualJawPlanning)
                    result = ! DicomScan.Jaw.AllPartsOfType(ToothPartType.DualScanExtractedProsthesisMesh).All(tp => tp.IsUpper == true);

                return result;
            }
        }

        public virtual ViewerObject MovingAlignmentObject
        {
            get
            {
                // Virtual, so a derived class may return a different object; every update helper
                // moves whatever this returns. Under the debugger a null scan throws here.
                if (Debugger.IsAttached && DicomScan == null)
                    throw new Exception("Dear developer: Why is the moving alignment object null here?");

                return DicomScan;
            }
        }

        public ThreePointAlignmentRegistration ThreePointAlignmentRegistration
        {
            get
            {
                // A null field yields a fresh instance on each read, and that instance is not
                // stored, so changes made to it persist only if the caller assigns it back.
                return _threePointAlignmentRegistration ?? new ThreePointAlignmentRegistration();
            }
            set
            {
                _threePointAlignmentRegistration = value;
            }
        }
        #endregion

        #region Methods
        protected virtual bool AreDicomToMeshRegistrationMatricesConsistent()
        {
            // All step matrices and the accumulated matrix at identity count as consistent without
            // multiplying. Otherwise three-point * best-fit * manual must equal the accumulated
            // matrix within a float tolerance.
            if (HasNoThreePointRegistration && HasNoBestFitRegistration && HasNoManualRegistration && AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
                return true;

            if (IsConcatenationEqual(GetAllTransformationMatricesForCTtoMeshAlignment(), AccumulatedRegistrationMatrixForMovingAlignmentObject))
                return true;

            // Under the debugger or in unit-test mode a mismatch throws; in normal runs it only
            // returns false.
            if (Debugger.IsAttached || ApplicationSettings.UnitTestMode)
            {
                throw new Exception(
                    "Concatenation of stored registration matrices is not equal to accumulated registration matrix for CT-to-Mesh registration.");
            }

            return false;
        }

        protected virtual bool AreDicomToDicomRegistrationMatricesConsistent()
        {
            // No moving object, or an object still at identity with no manual step, counts as
            // consistent. Otherwise dual-scan * manual must equal the accumulated matrix as judged
            // by ImplantPlanningData.AreTwoMatricesEqual.
            if (MovingAlignmentObject == null || (MovingAlignmentObject.MatrixToWorld.isIdentity && !RegistrationInfluencedManually))
                return true;

            if (!ImplantPlanningData.AreTwoMatricesEqual(DualScanRegistrationMatrix * ManualRegistrationMatrix, AccumulatedRegistrationMatrixForMovingAlignmentObject))
            {
                if (Debugger.IsAttached || ApplicationSettings.UnitTestMode)
                {
                    throw new Exception("Concatenation of stored registration matrices is not equal to accumulated registration matrix for CT-to-CT registration.");
                }

                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Multiplies the list left to right starting from identity, then compares each of the 16
        /// entries with resultToCompare within a tolerance. That tolerance scales with the largest
        /// absolute entry among all inputs and with the number of matrices. Any NaN, infinite or
        /// zero matrix in either argument returns false before any multiplication. An empty list
        /// compares identity against resultToCompare.
        /// </summary>
        protected bool IsConcatenationEqual(List<Matrix4> matricesToConcatenateOrderDependent, Matrix4 resultToCompare)
        {
            if (resultToCompare.isZero || resultToCompare.isNaN_Or_Infinity)
                return false;

            //check no nan infinity zero
            foreach (var matrix in matricesToConcatenateOrderDependent)
                if (matrix.isNaN_Or_Infinity || matrix.isZero)
                    return false;


            //ULPsense
            //https://en.wikipedia.org/wiki/Unit_in_the_last_place
            //https://en.wikipedia.org/wiki/Machine_epsilon

            float maxValueLocal = Single.MinValue;
            // The magnitude scan covers the listed matrices plus the expected result, not the
            // product. maxValueLocal starts at Single.MinValue, so the first absolute entry always
            // replaces it.
            var values = new List<Matrix4>();
            values.AddRange(matricesToConcatenateOrderDependent);
            values.Add(resultToCompare);
            for (int j = 0; j < values.Count; j++)
            {
                for (int i = 0; i < 16; i++)
                {
                    if (Math.Abs(values[j][i]) > maxValueLocal)
                        maxValueLocal = (float)Math.Abs(values[j][i]);
                }
            }

            //reduce it to single level
            //scale by the number of matrices for each multiplication
            //to be independent of the size of the matrix
            //use a generous factor, because the identity matrix would otherwise not be fulfilled here because of float accuracy.
            var eps = 1.1920929e-07f * maxValueLocal * 256 * values.Count;


            //actual compare == identity
            var identity = Matrix4.Identity;
            // The product is built as identity * m1 * m2 * ..., so list order matters and must
            // match the order in which the steps were post-multiplied into the accumulated matrix.
            foreach (var matrix in matricesToConcatenateOrderDependent)
                identity *=  matrix;

            // Entries are cast to float before subtracting. Example: three step matrices plus the
            // result give values.Count = 4, and a largest entry of 100 gives eps ≈ 1.192e-7 * 100
            // * 256 * 4 ≈ 0.0122, so each product entry may differ by about 0.012.
            for (int i = 0; i < 16; i++)
            {
                if ((Math.Abs((float)identity[i] - (float)resultToCompare[i]) > eps))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Removals are collected first and applied afterwards, because removing from a List while
        /// enumerating it with foreach throws. The list is changed in place rather than replaced.
        /// Null or empty lists return at once.
        /// </summary>
        public void CleanupListOfAdditionalObjectsWithDecisionsToTransformAfterRegistration(ref List<SelectableViewerObject> listWithAdditionalObjects)
        {
            if (listWithAdditionalObjects == null || listWithAdditionalObjects.Count == 0)
                return;

            List<SelectableViewerObject> toRemove = new List<SelectableViewerObject>();
            foreach (var selectableObject in listWithAdditionalObjects)
            {
                // An entry is kept only while its selected object exists, is not disposed and is
                // added to the viewer.
                if (selectableObject.SelectedObject == null || selectableObject.SelectedObject.IsDisposedViewerObject || selectableObject.SelectedObject.IsAddedToViewer == false)
                    toRemove.Add(selectableObject);
            }

            foreach (var selectableObject in toRemove)
            {
                listWithAdditionalObjects.Remove(selectableObject);
            }
        }

        public void UpdateSelectedDICOMAlignmentWorflowByUserIfNecessary()
        {
            // A static-jaw DICOM path together with a prosthesis path (upper jaw preferred, lower
            // jaw otherwise) selects DICOM_To_DICOM and ends the method.
            var dicomPathStaticJaw = ApplicationSettings.LoadDicom;
            var dicomPathProsthesisUpperJaw =
                ApplicationSettingsProviderImplantPlanning.Instance.LoadDicomProsthesisUpperJaw;
            var dicomPathProsthesisLowerJaw =
                ApplicationSettingsProviderImplantPlanning.Instance.LoadDicomProsthesisLowerJaw;
            var dicomPathProsthesis = !string.IsNullOrEmpty(dicomPathProsthesisUpperJaw)
                ? dicomPathProsthesisUpperJaw
                : dicomPathProsthesisLowerJaw;

            if (!string.IsNullOrEmpty(dicomPathStaticJaw) && !string.IsNullOrEmpty(dicomPathProsthesis))
            {
                // Each path may name either a directory or a single file, and both must exist on
                // disk at the time of the call.
                if ((Directory.Exists(dicomPathStaticJaw) || File.Exists(dicomPathStaticJaw)) &&
                    (Directory.Exists(dicomPathProsthesis) || File.Exists(dicomPathProsthesis)))
                {
                    SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_DICOM;
                    return;
                }
            }

            // Otherwise the configured default maps 1, 2 and 3 to DICOM_To_Mesh, DICOM_To_DICOM
            // and Skip. Zero or a negative value leaves the current selection untouched.
            if (ApplicationSettingsProviderImplantPlanning.Instance.DefaultDICOMAlignmentWorkflow > 0)
            {
                switch (ApplicationSettingsProviderImplantPlanning.Instance.DefaultDICOMAlignmentWorkflow)
                {
                    case 1:
                        SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_Mesh;
                        break;
                    case 2:
                        SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.DICOM_To_DICOM;
                        break;
                    case 3:
                        SelectedDICOMAlignmentWorkflowByUser = DICOMAlignmentWorkflowOptions.Skip;
                        break;
                    default:
                        // Any other positive value throws under the debugger and is otherwise
                        // ignored.
                        if (Debugger.IsAttached)
                            throw new Exception(
                                "Dear developer: This selected DICOM alignment option should not happened here!");
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the workflow field, not the inferring property, so a workflow still at None yields
        /// identity, like Skip.
        /// </summary>
        protected virtual Matrix4 GetComposedRegistrationMatrix()
        {
            Matrix4 compositedRegistrationMatrixInverted = Matrix4.Identity;

            switch (_selectedDICOMAlignmentWorkflowByUser)
            {
                case DICOMAlignmentWorkflowOptions.DICOM_To_Mesh:
                    Matrix4 currentThreePointRegistrationMatrix = HasNoThreePointRegistration
                        ? Matrix4.Identity
                        : this.ThreePointRegistrationMatrix;
                    Matrix4 currentBFRRegistrationMatrix =
                        HasNoBestFitRegistration ? Matrix4.Identity : this.BestFitRegistrationMatrix;
                    Matrix4 currentManualRegistrationMatrix =
                        HasNoManualRegistration ? Matrix4.Identity : this.ManualRegistrationMatrix;

                    // Example: a three-point translation by (10, 0, 0) with identity best-fit and
                    // manual matrices composes to that same translation.
                    compositedRegistrationMatrixInverted =
                        currentThreePointRegistrationMatrix * currentBFRRegistrationMatrix * currentManualRegistrationMatrix;
                    break;
                case DICOMAlignmentWorkflowOptions.DICOM_To_DICOM:
                    // The local named for the three-point matrix is reused here to hold the
                    // dual-scan matrix, so this branch composes dual-scan * manual.
                    currentThreePointRegistrationMatrix = HasNoDualScanRegistrationMatrix
                        ? Matrix4.Identity
                        : this.DualScanRegistrationMatrix;
                    currentManualRegistrationMatrix =
                        HasNoManualRegistration ? Matrix4.Identity : this.ManualRegistrationMatrix;

                    compositedRegistrationMatrixInverted =
                        currentThreePointRegistrationMatrix * currentManualRegistrationMatrix;
                    break;
                case DICOMAlignmentWorkflowOptions.Skip:
                    compositedRegistrationMatrixInverted = Matrix4.Identity;
                    break;
            }

            return compositedRegistrationMatrixInverted;
        }

        protected virtual void UpdateMovingAlignmentObject(Matrix4 updateWithThisMatrix)
        {
            // A missing moving object throws under the debugger and otherwise makes the move a
            // no-op, while the calling handlers still change the stored matrices.
            if (MovingAlignmentObject == null)
            {
                if (Debugger.IsAttached)
                    throw new Exception("Dear developer: why is the moving alignment object null here?");

                return;
            }

            // Post-multiplies, as the handlers do with the accumulated matrix, so the object
            // matrix and the accumulated matrix stay equal when they start equal.
            MovingAlignmentObject.MatrixToWorld *= updateWithThisMatrix;
        }

        private void RestoreToThreePointRegistration(Matrix4 inverseBFR, bool keepBFRMatrix)
        {
            // Debug-only checks require the manual matrix to be reset already. They also require
            // the passed matrix to equal the inverse of the stored best-fit matrix, compared as
            // inverseBFR * identity * identity against BestFitRegistrationMatrix.Inverse().
            if (Debugger.IsAttached)
            {
                if (!HasNoManualRegistration)
                    throw new Exception("Dear developer: the manual registration matrix should be reset to zero before.");

                List<Matrix4> resetBFR = new List<Matrix4>{inverseBFR, Matrix4.Identity, Matrix4.Identity };
                
                if (HasNoBestFitRegistration || !IsConcatenationEqual(resetBFR, BestFitRegistrationMatrix.Inverse()))
                    throw new Exception("Dear developer: why is the passed inverse BFR matrix not equal inverse of existent BFR?");
            }

            // With keepBFRMatrix, the current composition (three-point * best-fit, with manual at
            // identity) becomes the new three-point matrix, so the object stays where best-fit put
            // it. Otherwise the object, accumulated matrix and ROI move back by the inverse
            // best-fit, leaving accumulated equal to the three-point matrix. Either way, clearing
            // best-fit afterwards keeps the concatenation equal to the accumulated matrix.
            if (keepBFRMatrix)
                ThreePointRegistrationMatrix = MatrixOfPerformedRegistration;
            else
            {
                AccumulatedRegistrationMatrixForMovingAlignmentObject *= inverseBFR;
                UpdateMovingAlignmentObject(inverseBFR);
                UpdateDicomRegistrationMeshROI(inverseBFR);
            }
            BestFitRegistrationMatrix = Matrix4.Identity;
        }

        private void UpdateDicomRegistrationMeshROI(Matrix4 matrix)
        {
            // The ROI follows only when it is set, the moving object is the scan itself by
            // reference, and the workflow is not DICOM_To_DICOM. The workflow is read through the
            // property, which may infer and store it here.
            if (!DicomRegistrationMeshROI.IsEmpty && MovingAlignmentObject == DicomScan && this.SelectedDICOMAlignmentWorkflowByUser != DICOMAlignmentWorkflowOptions.DICOM_To_DICOM)
            {
                DicomRegistrationMeshROI = DicomRegistrationMeshROI.GetTransformed(matrix);
            }
        }

        /// <summary>
        /// Replaces the stored three-point matrix but post-multiplies the accumulated matrix.
        /// Starting from identity with no best-fit or manual step, both end as the same matrix and
        /// the consistency check passes.
        /// </summary>
        private void UpdateThreePointRegistration(Matrix4 threePointMatrix)
        {
            ThreePointRegistrationMatrix = threePointMatrix;
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= threePointMatrix;
            UpdateMovingAlignmentObject(threePointMatrix);
            UpdateDicomRegistrationMeshROI(threePointMatrix);
        }

        /// <summary>
        /// Replaces the stored best-fit matrix and post-multiplies the accumulated one. This keeps
        /// three-point * best-fit equal to accumulated when applied after the three-point step and
        /// before any manual step.
        /// </summary>
        private void UpdateBFRRegistration(Matrix4 bfrMatrix)
        {
            BestFitRegistrationMatrix = bfrMatrix;
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= bfrMatrix;
            UpdateMovingAlignmentObject(bfrMatrix);
            UpdateDicomRegistrationMeshROI(bfrMatrix);
        }

        /// <summary>
        /// The incoming matrix is inverted first, then multiplied into both the stored manual
        /// matrix and the accumulated matrix, so repeated manual steps compose. Example: steps M1
        /// then M2 leave manual = inverse(M1) * inverse(M2), and the scan is moved by the same
        /// inverses.
        /// </summary>
        protected virtual void UpdateManualRegistration(Matrix4 manualMatrixFromRegistrationObject)
        {
            manualMatrixFromRegistrationObject = manualMatrixFromRegistrationObject.Inverse();
            ManualRegistrationMatrix *= manualMatrixFromRegistrationObject;
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= manualMatrixFromRegistrationObject;
            UpdateMovingAlignmentObject(manualMatrixFromRegistrationObject);
            UpdateDicomRegistrationMeshROI(manualMatrixFromRegistrationObject);
        }

        /// <summary>
        /// Clears the manual matrix and moves accumulated matrix, object and ROI by the given
        /// matrix. Callers must pass the inverse of the current manual matrix for accumulated to
        /// return to the composition without the manual step.
        /// </summary>
        private void UndoManualRegistration(Matrix4 currentManualMatrixInverse)
        {
            ManualRegistrationMatrix = Matrix4.Identity;
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= currentManualMatrixInverse;
            UpdateMovingAlignmentObject(currentManualMatrixInverse);
            UpdateDicomRegistrationMeshROI(currentManualMatrixInverse);
        }

        /// <summary>
        /// Moves the object and ROI back by the inverse of the current composition. A DicomScan
        /// also gets its MatrixToWorld set to identity outright, and then every stored matrix,
        /// including the accumulated one, is reset. Each read of the inverse reruns the consistency
        /// check.
        /// </summary>
        protected virtual void UpdateToNonAlignment()
        {
            //final dicom registration mesh to identity
            UpdateMovingAlignmentObject(MatrixInverseOfPerformedRegistration);
            UpdateDicomRegistrationMeshROI(MatrixInverseOfPerformedRegistration);

            // Need the ability to update the position of the Dicom file in the Dual Scan workflow
            if (MovingAlignmentObject is DicomScan dicomScan)
                dicomScan.MatrixToWorld = Matrix4.Identity;

            //and set intern matrices to identity
            ThreePointRegistrationMatrix = Matrix4.Identity;
            BestFitRegistrationMatrix = Matrix4.Identity;
            DualScanRegistrationMatrix = Matrix4.Identity;
            ManualRegistrationMatrix = Matrix4.Identity;
            AccumulatedRegistrationMatrixForMovingAlignmentObject = Matrix4.Identity;
        }

        /// <summary>
        /// Replaces the dual-scan matrix and post-multiplies accumulated matrix and object. This
        /// keeps dual-scan * manual equal to accumulated when applied from identity before any
        /// manual step.
        /// </summary>
        private void UpdateDualScanRegistration(Matrix4 transformation)
        {
            DualScanRegistrationMatrix = transformation;
            AccumulatedRegistrationMatrixForMovingAlignmentObject *= transformation;
            UpdateMovingAlignmentObject(transformation);
            UpdateDicomRegistrationMeshROI(transformation);
        }

        /// <summary>
        /// Allowed only while the accumulated matrix is identity. It then sets both the accumulated
        /// matrix and the object's MatrixToWorld to the given matrix directly, leaving the step
        /// matrices untouched. Invalid input throws under the debugger and is otherwise ignored.
        /// </summary>
        protected virtual void RestorePositionOfMovingAlignmentObject(Matrix4 transformation)
        {
            if (transformation.isNaN_Or_Infinity || transformation.isZero || MovingAlignmentObject == null ||
                !AccumulatedRegistrationMatrixForMovingAlignmentObject.isIdentity)
            {
                if (Debugger.IsAttached)
                    throw new Exception(
                        "Dear developer: why is the transformation matrix to restore not valid or the accumulated registration matrix is not the identity here?");

                return;
            }

            AccumulatedRegistrationMatrixForMovingAlignmentObject = transformation;
            MovingAlignmentObject.MatrixToWorld = transformation;
        }

        /// <summary>
        /// Dispatches one registration step. The matrix is validated first even for NonAlignment,
        /// whose handler ignores it, so a NaN or zero matrix there blocks the reset.
        /// keepBFRMatrixForRestoreTo3PR is used only by RestoreToThreePoint.
        /// </summary>
        public virtual void UpdateAlignmentByType(AlignmentType alignmentType, Matrix4 transformation, bool keepBFRMatrixForRestoreTo3PR)
        {
            if (transformation.isNaN_Or_Infinity || transformation.isZero)
            {
                if (Debugger.IsAttached)
                    throw new Exception("Transformation matrix is not valid.");

                return;
            }

            switch (alignmentType)
            {
                case AlignmentType.NonAlignment:
                    UpdateToNonAlignment();
                    break;

                case AlignmentType.ThreePoint:
                    UpdateThreePointRegistration(transformation);
                    break;

                case AlignmentType.BestFit:
                    UpdateBFRRegistration(transformation);
                    break;

                case AlignmentType.Manual:
                    UpdateManualRegistration(transformation);
                    break;

                case AlignmentType.RestoreToThreePoint:
                    RestoreToThreePointRegistration(transformation, keepBFRMatrixForRestoreTo3PR);
                    break;

                case AlignmentType.UndoManual:
                    UndoManualRegistration(transformation);
                    break;

                case AlignmentType.DualScan:
                    UpdateDualScanRegistration(transformation);
                    break;

                case AlignmentType.RestorePositionOfMovingAlignmentObject:
                    RestorePositionOfMovingAlignmentObject(transformation);
                    break;

                // SubsequentDicomScanTransformation has no case above and lands here, throwing
                // only under the debugger and otherwise doing nothing.
                default:
                    if (Debugger.IsAttached)
                        throw new Exception("No supported AlignmentInformation: " + alignmentType);
                    break;
            }
        }

        /// <summary>
        /// None is checked like DICOM_To_Mesh. Skip runs no check and returns false, as does an
        /// inconsistency outside debug or unit-test mode, where a throw takes its place.
        /// </summary>
        public bool SanityCheckForRegistrationInformation()
        {
            bool areRegistrationsConsistent = false;
            if (_selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.None ||
                _selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.DICOM_To_Mesh)
            {
                areRegistrationsConsistent = AreDicomToMeshRegistrationMatricesConsistent();
            }
            else if (_selectedDICOMAlignmentWorkflowByUser == DICOMAlignmentWorkflowOptions.DICOM_To_DICOM)
            {
                areRegistrationsConsistent = AreDicomToDicomRegistrationMatricesConsistent();
            }

            return areRegistrationsConsistent;
        }

        /// <summary>
        /// The order matches both the composition in GetComposedRegistrationMatrix and the order in
        /// which the steps are applied: three-point, then best-fit, then manual. Each value passes
        /// through its repairing getter.
        /// </summary>
        protected List<Matrix4> GetAllTransformationMatricesForCTtoMeshAlignment()
        {
            return new List<Matrix4> { ThreePointRegistrationMatrix, BestFitRegistrationMatrix, ManualRegistrationMatrix};   
        }
        #endregion

        /// <summary>
        /// Step kinds dispatched by UpdateAlignmentByType; SubsequentDicomScanTransformation has no
        /// handler there.
        /// </summary>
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
            RestorePositionOfMovingAlignmentObject
        }

        /// <summary>
        /// None is the field default; it triggers lazy inference in the property getter and
        /// composes to identity.
        /// </summary>
        public enum DICOMAlignmentWorkflowOptions
        {
            None,
            Skip,
            DICOM_To_Mesh,
            DICOM_To_DICOM
        }
    }
}
