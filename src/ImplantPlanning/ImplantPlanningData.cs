/*
 * Defines the scene objects that implant planning adds on top of ToothPart: collision and
 * safety-distance parts, reference planes and reference directions. ImplantPlanningToothPart keeps
 * display state in flags whose setters call UpdateVisualization. That method applies the rule set
 * from the subclass's property administrator and then raises a static event. Each concrete
 * subclass picks its administrator in CreatePropertyAdministratorIfNotYetCreated. Reference planes
 * and directions copy mesh and display state from an existing viewer object, and the first time
 * their name is read they number themselves against the others already held in the jaw's implant
 * planning data.
 */
using System;
using DentalBaseDotNet;
using System.Collections.Generic;
using DentalConfig;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
using System.Diagnostics;

namespace EvreNor.ImplantPlanning
{
    [Serializable]
    public class ImplantPlanningCollisionObject : ImplantPlanningToothPart
    {
        /// <summary>
        /// Uses the generic collision part type; its rules come from the collision-object
        /// administrator assigned below.
        /// </summary>
        public ImplantPlanningCollisionObject(Scene scene) : base(ToothPartType.ImplantPlanningGenericCollisionObject, scene)
        {
        }

        /// <summary>
        /// Assigns the shared administrator on every call without checking the field first, so
        /// repeated calls store the same Instance again.
        /// </summary>
        protected override void CreatePropertyAdministratorIfNotYetCreated()
        {
            this._propertyAdmin = PropertyRules.CollisionObjectPropertyAdministrator.Instance;
        }
    }


    public class ImplantPlanningConstants
    {
        /// <summary>
        /// Plain integer levels: Default is 1 and the others step by 100 from 100 to 700, so
        /// numeric comparison orders them.
        /// </summary>
        public enum Priorities
        {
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


    [Serializable()]
    public class ImplantPlanningGeneralReferencePlane : ToothPart
    {
        /// <summary>
        /// Copies the source's mesh, file name, mouse-collider flag, opacity, transform, viewer
        /// registration and visibility. The mesial and occlusal axes are set to world X and Z
        /// rather than copied.
        /// </summary>
        public ImplantPlanningGeneralReferencePlane(ViewerObject viewerObjectToCopyInformationFrom, Scene scene)
            : base(ToothPartType.ImplantPlanningGeneralReferencePlane, scene)
        {
            CopyMeshFrom(viewerObjectToCopyInformationFrom);

            // copy all relevant information

            this.FileName = viewerObjectToCopyInformationFrom.FileName;
            this.AxisMesial = Vec3.AxisX;
            this.AxisOcclusal = Vec3.AxisZ;
            this.IsMouseCollider = viewerObjectToCopyInformationFrom.IsMouseCollider;
            this.Opacity = viewerObjectToCopyInformationFrom.Opacity;
            this.MatrixToWorld = viewerObjectToCopyInformationFrom.MatrixToWorld;
            this.IsAddedToViewer = viewerObjectToCopyInformationFrom.IsAddedToViewer;
            this.Visible = viewerObjectToCopyInformationFrom.Visible;
        }

        /// <summary>
        /// Nullable, so it has three states: unset, true and false.
        /// </summary>
        public Nullable<bool> boneReductionPlaneUpper;

        public double scale
        {
            get;
            set;
        }

        private string _referencePlaneName = null;
        /// <summary>
        /// The name is created on first read, and only for an object of this part type attached to
        /// a jaw that has implant planning data. Until then the getter returns null and tries again
        /// on the next read. Once stored, the name is kept even if the other planes change later.
        /// </summary>
        public string ReferencePlaneName
        {
            get
            {
                if (Jaw != null && _referencePlaneName == null && PartType == ToothPartType.ImplantPlanningGeneralReferencePlane)
                {
                    if (Jaw.ImplantPlanningData != null)
                    {
                        // ConvertAll with a cast lambda gives a shallow copy of the list.
                        var localReferencePlaneNameList = Jaw.ImplantPlanningData.GeneralReferencePlaneObjects.ConvertAll(sgass => { return (ImplantPlanningGeneralReferencePlane)sgass; });
                        // Finds the first number whose digits appear in no existing name. Because
                        // the test is a substring match, names containing 1 and 12 take both 1 and
                        // 2, so the new name gets 3. Objects whose name is still null, including
                        // this one, are ignored.
                        int implicitNumber = 1;
                        while (localReferencePlaneNameList.Any(pin => pin._referencePlaneName != null && pin._referencePlaneName.Contains(implicitNumber.ToString())))
                        {
                            ++implicitNumber;
                        }

                        // The prefix comes from the translation table as it stands at the moment
                        // of the first read.
                        _referencePlaneName = Config.Translation["ImplantPlanningGeneralReferencePlane"] + " " + implicitNumber.ToString();
                    }
                }
                return _referencePlaneName;
            }
            set
            {
                _referencePlaneName = value;
            }
        }
    }


    [Serializable()]
    public class ImplantPlanningReferenceDirectionObject : ToothPart
    {
        /// <summary>
        /// Copies the same state as the reference plane constructor plus the ambient colour. It
        /// starts with an empty axis list and subscribes to its own visibility changes so that the
        /// axis items and the description object follow this object.
        /// </summary>
        public ImplantPlanningReferenceDirectionObject(ViewerObject viewerObjectToCopyInformationFrom, Scene scene)
            : base(ToothPartType.ImplantPlanningGeneralReferenceDirection, scene)
        {

            CopyMeshFrom(viewerObjectToCopyInformationFrom);

            // copy all relevant information

            this.FileName = viewerObjectToCopyInformationFrom.FileName;
            this.AxisMesial = Vec3.AxisX;
            this.AxisOcclusal = Vec3.AxisZ;
            this.IsMouseCollider = viewerObjectToCopyInformationFrom.IsMouseCollider;
            this.Opacity = viewerObjectToCopyInformationFrom.Opacity;
            this.MatrixToWorld = viewerObjectToCopyInformationFrom.MatrixToWorld;
            this.IsAddedToViewer = viewerObjectToCopyInformationFrom.IsAddedToViewer;
            this.Visible = viewerObjectToCopyInformationFrom.Visible;

            this.axis = new List<CanvasObject>();
            this.ColorAmbient = viewerObjectToCopyInformationFrom.ColorAmbient;

            this.OnVisibilityChanged += ImplantPlanningReferenceDirectionObject_OnVisibilityChanged;
        }

        /// <summary>
        /// Disposes every axis canvas object and the description object before the base ToothPart
        /// cleanup; the axis list itself is not cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (axis != null)
            {
                foreach (var item in axis)
                {
                    item.Dispose();
                }
            }
            if (vodo != null)
            {
                vodo.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Canvas objects drawn for the direction; the visibility handler keeps their visibility in
        /// step with this object.
        /// </summary>
        public List<CanvasObject> axis;
        public KeyValuePair<Vec3, Vec3> Handles;
        public double radius;

        /// <summary>
        /// Description object that shows the direction's name;
        /// CreateReferenceDirectionObjectDescriptionObject replaces it.
        /// </summary>
        public ViewerObjectDescriptionObject vodo;

        public void ImplantPlanningReferenceDirectionObject_OnVisibilityChanged(ViewerObject obj)
        {
            // With no axis items the handler stops here, so the description object's visibility is
            // not updated either.
            if (obj == null || axis?.Count == 0)
                return;

            foreach (var item in axis)
            {
            item.Visible = obj.Visible;
            }
            if (vodo != null)
            {
                vodo.Visible = obj.Visible;
            }

            // Raised only after the axis items and the description object have been updated.
            OnPropertyChanged("Visible");
        }

        private string _referenceDirectionName = null;
        /// <summary>
        /// Numbered the same way as ReferencePlaneName. Both the first automatic naming and every
        /// assignment also rebuild the description object, so its label matches the name. Assigning
        /// null still rebuilds it, with a null label.
        /// </summary>
        public string ReferenceDirectionName
        {
            get
            {
                if (Jaw != null && _referenceDirectionName == null && PartType == ToothPartType.ImplantPlanningGeneralReferenceDirection)
                {
                    if (Jaw.ImplantPlanningData != null)
                    {
                        var localReferencePlaneNameList = Jaw.ImplantPlanningData.ReferenceDirectionObjects.ConvertAll(sgass => { return (ImplantPlanningReferenceDirectionObject)sgass; });
                        int implicitNumber = 1;
                        while (localReferencePlaneNameList.Any(pin => pin._referenceDirectionName != null && pin._referenceDirectionName.Contains(implicitNumber.ToString())))
                        {
                            ++implicitNumber;
                        }

                        _referenceDirectionName = Config.Translation["ImplantPlanningGeneralReferenceDirection"] + " " + implicitNumber.ToString();

                        CreateReferenceDirectionObjectDescriptionObject();
                    }
                }
                return _referenceDirectionName;
            }
            set
            {
                _referenceDirectionName = value;

                CreateReferenceDirectionObjectDescriptionObject();
            }
        }

        /// <summary>
        /// Disposes any existing description object before creating a new one on this object's
        /// Viewer, so at most one exists at a time. The current name is passed as both text
        /// arguments.
        /// </summary>
        public void CreateReferenceDirectionObjectDescriptionObject()
        {
            if (vodo != null)
            {
                vodo.Dispose();
                vodo = null;
            }

            vodo = new ViewerObjectDescriptionObject(Viewer, this, _referenceDirectionName, _referenceDirectionName);
        }
    }


    [Serializable()]
    public class ImplantPlanningSafetyDistanceObject : ImplantPlanningToothPart
    {
        /// <summary>
        /// Implant safety distance; it shares the safety-distance administrator with
        /// AnchorPinSafetyDistanceObject, which differs only in part type.
        /// </summary>
        public ImplantPlanningSafetyDistanceObject(Scene scene) : base(ToothPartType.ImplantPlanningImplantSafetyDistance, scene)
        {
        }

        protected override void CreatePropertyAdministratorIfNotYetCreated()
        {
            this._propertyAdmin = PropertyRules.SafetyDistanceObjectPropertyAdministrator.Instance;
        }
    }


    [Serializable()]
    public class AnchorPinSafetyDistanceObject : ImplantPlanningToothPart
    {
        public AnchorPinSafetyDistanceObject(Scene scene) : base(ToothPartType.FixationSafetyDistance, scene)
        {
        }

        protected override void CreatePropertyAdministratorIfNotYetCreated()
        {
            this._propertyAdmin = PropertyRules.SafetyDistanceObjectPropertyAdministrator.Instance;
        }
    }


    /// <summary>
    /// Base for implant-planning parts. Its state flags are NonSerialized, so they are false after
    /// deserialization and the administrator is rebuilt on access.
    /// KeepsOriginalColorEvenOnCollision and HasAcceptedIntersectionsWithInvasiveParts are not
    /// marked and are kept.
    /// </summary>
    [Serializable()]
    public abstract class ImplantPlanningToothPart : ToothPart
    {
        [field: NonSerializedAttribute()]
        protected PropertyRules.IPropertyAdministrator _propertyAdmin;

        /// <summary>
        /// Field initializers do not run during deserialization, so this can be null afterwards;
        /// the getter below then creates an empty list.
        /// </summary>
        [NonSerialized]
        private List<IPropertyRule> _individualImplantPlanningToothPartRules = new List<IPropertyRule>();

        protected abstract void CreatePropertyAdministratorIfNotYetCreated();

        /// <summary>
        /// Calls the abstract hook on every read, so each subclass decides what the stored
        /// administrator is.
        /// </summary>
        public PropertyRules.IPropertyAdministrator PropertyAdmin
        {
            get
            {
                CreatePropertyAdministratorIfNotYetCreated();
                return _propertyAdmin;
            }
        }

        public List<IPropertyRule> IndividualImplantPlanningToothPartRules
        {
            get { return _individualImplantPlanningToothPartRules ?? (_individualImplantPlanningToothPartRules = new List<IPropertyRule>()); }
            // Rejects null. Only when a debugger is attached does it also reject lists in which
            // two rules share the second item of GetColor(). Example: priorities 100, 100 and 300
            // form 2 groups for 3 rules, so the list is rejected. Every accepted list triggers
            // UpdateVisualization.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("IndividualImplantPlanningToothPartRules must not be null");
                }
                if (Debugger.IsAttached)
                {
                    if (value.GroupBy(elem => elem.GetColor().Item2).Count() != value.Count)
                    {
                        throw new ArgumentException("The rule list must not have rules with equal priority");
                    }
                }
                _individualImplantPlanningToothPartRules = value;
                this.UpdateVisualization();
            }
        }

        [NonSerialized]
        protected bool _isColliding;

        [NonSerialized]
        protected bool _isMoveable;

        [NonSerialized]
        protected bool _isFocused;

        [NonSerialized]
        protected bool _isInOutliningView = false;

        [NonSerialized]
        protected bool _isReportOutlining = false;

        [NonSerialized]
        protected bool _isVisFocusedSolidView = false;

        [NonSerialized]
        protected bool _isToBeDeleted = false;

        [NonSerialized]
        protected bool _isToBeAlignedReference = false;

        [NonSerialized]
        protected bool _isToBeAlignedTarget = false;

        private bool _keepsOriginalColorEvenOnCollision = false;

        public bool KeepsOriginalColorEvenOnCollision
        {
            get { return _keepsOriginalColorEvenOnCollision; }
            set { _keepsOriginalColorEvenOnCollision = value; }
        }

        public bool HasAcceptedIntersectionsWithInvasiveParts
        {
            get;
            set;
        }

        [NonSerialized]
        private System.Drawing.Color _diffuseColor;
        public System.Drawing.Color diffuseColor
        {
            get { return _diffuseColor; }
            set { _diffuseColor = value; }
        }

        /// <summary>
        /// IsColliding, IsMoveable and IsFocused update the visualization only when the value
        /// changes; the later flags update on every assignment, even an unchanged one.
        /// </summary>
        public bool IsColliding
        {
            get { return _isColliding; }
            set 
            {
                if (_isColliding != value)
                {
                    _isColliding = value;
                    this.UpdateVisualization();
                }
            }
        }

        public bool IsMoveable
        {
            get { return _isMoveable; }
            set
            {
                if (_isMoveable != value)
                {
                    _isMoveable = value;
                    // Also sets the base FreeformingAllowed flag to the same value.
                    FreeformingAllowed = _isMoveable;

                    this.UpdateVisualization();
                }
            }
        }

        public bool IsFocused
        {
            get { return _isFocused; }
            set
            {
                if (_isFocused != value)
                {
                    _isFocused = value;
                    this.UpdateVisualization();
                }
            }
        }

        public bool IsInOutliningView
        {
            get { return _isInOutliningView; }
            set 
            {
                _isInOutliningView = value;
                this.UpdateVisualization();
            }
        }

        public bool IsReportOutlining
        {
            get { return _isReportOutlining; }
            set
            {
                _isReportOutlining = value;
                this.UpdateVisualization();
            }
        }

        /// <summary>
        /// Backed by _isVisFocusedSolidView.
        /// </summary>
        public bool IsInImplantCrossSectionView
        {
            get { return _isVisFocusedSolidView; }
            set
            {
                _isVisFocusedSolidView = value;
                this.UpdateVisualization();
            }
        }

        public bool IsToBeDeleted
        {
            get { return _isToBeDeleted; }
            set
            {
                _isToBeDeleted = value;
                this.UpdateVisualization();
            }
        }

        public bool IsToBeAlignedReference
        {
            get { return _isToBeAlignedReference; }
            set
            {
                _isToBeAlignedReference = value;
                this.UpdateVisualization();
            }
        }

        public bool IsToBeAlignedTarget
        {
            get { return _isToBeAlignedTarget; }
            set
            {
                _isToBeAlignedTarget = value;
                this.UpdateVisualization();
            }
        }


        /// <summary>
        /// Gets/sets the behaviour how the visualization shall behave, if, e. g., an implant actually is moved around AND is ready to be placed AND it is within a plane the vis should change.
        /// </summary>
        private ImplantMeshVisualizationMode _meshVisualizationMode;
        /// <summary>
        /// The setter reapplies the rules even when the mode is the same.
        /// </summary>
        public ImplantMeshVisualizationMode MeshVisualizationMode
        {
            get { return _meshVisualizationMode; }
            set 
            {
                _meshVisualizationMode = value;
                this.UpdateVisualization();
            }
        }

        private DicomScan _currentScan;
        public DicomScan CurrentScan 
        {
            get { return _currentScan; }
            set { _currentScan = value; }
        }

        protected ImplantPlanningToothPart(ToothPartType type, Scene scene) : base(type, scene) { }

        protected ImplantPlanningToothPart(ToothPartType type, Scene scene, string filename) : base(type, scene, filename) { }

        public static event ImplantPlanningToothPartStateChangedEventHandler ImplantPlanningToothPartStateChanged;
        public delegate void ImplantPlanningToothPartStateChangedEventHandler(ImplantPlanningToothPart sender);

        /// <summary>
        /// Applies the rules first and then raises the event, so subscribers see the updated state.
        /// The event is static, so one subscriber is notified for every instance.
        /// </summary>
        public virtual void UpdateVisualization()
        {
            this.PropertyAdmin.ApplyRules(this);

            if (ImplantPlanningToothPartStateChanged != null)
            {
                ImplantPlanningToothPartStateChanged(this);
            }
        }

        /// <summary>
        /// Reapplies the rules only when the base outline has been turned off; turning it on does
        /// nothing here.
        /// </summary>
        protected override void OnOutlineChanged()
        {
            if (!base.Outline)
            {
                this.UpdateVisualization();
            }
        }

        /// <summary>
        /// CurrentScan is assigned first because the MeshVisualizationMode setter runs
        /// UpdateVisualization; any rule applied then reads the new scan rather than the previous
        /// one.
        /// </summary>
        public void SetVisualizationRenderEffect(ImplantMeshVisualizationMode renderEffectType, DicomScan dicomScan)
        {
            CurrentScan = dicomScan;

            MeshVisualizationMode = renderEffectType;
        }

        /// <summary>
        /// Null or empty input returns before the base restore. The values go through the property
        /// setters, so each may reapply rules and raise the event. A missing key or a non-bool
        /// value throws inside the try and is written to the console, and the remaining keys are
        /// skipped. Example: if IsColliding is missing, IsMoveable is not restored either.
        /// </summary>
        public override void SetMetaDataFromBackup(Dictionary<string, object> dictionary)
        {
            if (dictionary == null || dictionary.Count == 0)
            {
                return;
            }

            base.SetMetaDataFromBackup(dictionary);

            try
            {
                this.IsColliding = (bool)dictionary["IsColliding"];
                this.IsMoveable = (bool)dictionary["IsMoveable"];
            }
            catch (Exception e)
            {
                Console.WriteLine("ImplantPlanningToothPart.SetMetaDataFromBackup failed: " + e.Message);
            }
        }

        /// <summary>
        /// Adds the two flags to the base backup, creating the dictionary if the base returns null.
        /// Raw field values are read, so nothing is reapplied. SetMetaDataFromBackup reads the same
        /// keys back.
        /// </summary>
        public override Dictionary<string, object> GetMetaDataBackup()
        {
            Dictionary<string, object> dictionary = base.GetMetaDataBackup();

            if (dictionary == null)
            {
                dictionary = new Dictionary<string, object>();
            }

            dictionary["IsColliding"] = _isColliding;
            dictionary["IsMoveable"] = _isMoveable;

            return dictionary;
        }
    }
}
