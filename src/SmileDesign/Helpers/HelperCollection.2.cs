/*
 * Keeps the list of smile-design helpers for one jaw and scene, plus two lip curves held apart
 * from that list, and keeps tooth parts, the scene and the list in step as helpers are created,
 * recovered or removed. The creator methods build a helper at the shared orientation and pass it
 * to Add, which registers it as a part of each validly numbered tooth. Remove and the lip-curve
 * setters undo that registration and drop the object from the scene. SyncHelpers is the callback
 * that plane and proportion-guide helpers receive. It either refreshes their angle readout or
 * spreads a relative rotation to every listed helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor;
using ProportionGuideLibrary;

namespace EvreNor.SmileDesign.Helpers
{
    public class HelperCollection : IEnumerable<Helper>
    {
        #region Members

        private List<Helper> _helpers = new List<Helper>();
        private Jaw _jaw;
        private Scene _scene;
        private HelperLipCurve _lipCurve;
        private HelperLipCurve _lipCurveFaceScan;

        /// <summary>
        /// Running product of every relative rotation passed through SyncHelpers. New helpers start
        /// from it, so they line up with planes that were already turned.
        /// </summary>
        private Matrix4 _helperOrientation = Matrix4.Identity;
        public Matrix4 HelperOrientation
        {
            get { return _helperOrientation; }
            set { _helperOrientation = value; }
        }

        public ReadOnlyCollection<Helper> Helpers
        {
            get { return _helpers.AsReadOnly(); }
        }

        public HelperLipCurve LipCurve
        {
            get { return _lipCurve; }
            set
            {
                // Setting the same curve again does nothing. A different curve first clears the
                // old one and removes it from the jaw and the scene, so at most one ordinary lip
                // curve stays attached.
                if (value != _lipCurve)
                {
                    if (_lipCurve != null)
                    {
                        _lipCurve.Clear();
                        _jaw.RemovePart(_lipCurve);
                        _scene.RemoveObject(_lipCurve, true);
                    }
                    if (value != null)
                    {
                        //Lip Line Part is added globally to every tooth.
                        foreach (var t in _jaw.Teeth)
                        {
                            // Lip curves go on every tooth, not only validly numbered ones as in
                            // Add. They are never put into _helpers, so Clear leaves them in
                            // place.
                            if (!t.Parts.Contains(value))
                            {
                                t.AddPart(value);
                            }
                        }
                    }
                    _lipCurve = value;
                }
            }
        }

        public HelperLipCurve LipCurveFaceScan
        {
            get { return _lipCurveFaceScan; }
            set
            {
                if (value != _lipCurveFaceScan)
                {
                    if (_lipCurveFaceScan != null)
                    {
                        _lipCurveFaceScan.Clear();
                        _jaw.RemovePart(_lipCurveFaceScan);
                        _scene.RemoveObject(_lipCurveFaceScan, true);
                    }
                    _lipCurveFaceScan = value;
                    if (_lipCurveFaceScan != null)
                    {
                        //marks lipcurve as FaceScan Line. line becomes not editable. But line will still be generated out of scene.
                        _lipCurveFaceScan.SetMeshData_Int("SmileDesign.LipLineFaceScan", 1);
                        //Lip Line Part is added globally to every tooth.
                        foreach (var t in _jaw.Teeth)
                        {
                            if (!t.Parts.Contains(_lipCurveFaceScan))
                            {
                                t.AddPart(_lipCurveFaceScan);
                            }
                        }
                    }
                }
            }
        }
        #endregion Members

        #region Constructors
        private HelperCollection(Scene scene, Jaw jaw)
        {
            _jaw = jaw;
            _scene = scene;
            _helperOrientation = Matrix4.Identity;
        }

        /// <summary>
        /// Rebuilds a collection from objects already in the scene rather than creating helpers.
        /// Lip curves are sorted into the two lip-curve slots by their mesh-data flag. If the scene
        /// holds several curves of one kind, the later one replaces the earlier one, which the
        /// setter clears. Every other Helper gets its callbacks re-wired and is made non-editable.
        /// It is added straight to _helpers without going through Add.
        /// </summary>
        public static HelperCollection RecoverFromScene(Scene scene, Jaw jaw)
        {
            var collection = new HelperCollection(scene, jaw);
            var hPlaneList = new List<HelperPlaneFree>();

            foreach (var go in scene.ViewerObjects)
            {
                if (go is HelperLipCurve)
                {
                    HelperLipCurve hlc = go as HelperLipCurve;
                    int? lipline = hlc.GetMeshData_Int("SmileDesign.LipLineFaceScan");
                    if (lipline != null && lipline == 1)
                    {
                        collection.LipCurveFaceScan = hlc;
                    }
                    else
                    {
                        collection.LipCurve = hlc;
                    }
                    if (hlc != null)
                    {
                        hlc.Editable = false;
                        hlc.DeleteHelper = collection.Remove;
                    }
                    continue;
                }
                if (!(go is Helper))
                {
                    continue;
                }
                Helper helper = go as Helper;
                Type helperType = helper.GetType();
                helper.OrientationLocked = false;
                // The check is on the exact type, so only plain HelperCurve instances skip the
                // sync callback. Their SyncOrientation does nothing anyway.
                if (helperType != typeof(HelperCurve))
                {
                    helper.SetSyncOrientationMethod(collection.SyncHelpers);
                }
                if (helperType == typeof(HelperPlaneFree))
                {
                    hPlaneList.Add(helper as HelperPlaneFree);
                }
                helper.Editable = false;
                helper.DeleteHelper = collection.Remove;
                collection._helpers.Add(helper);
            }
            // Free planes are synced only after the loop, because their angle needs the horizontal
            // plane to be in _helpers, wherever it appears in the scene order.
            foreach (var hPlane in hPlaneList)
            {
                collection.SyncHelpers(hPlane, Matrix4.Identity);
            }
            return collection;
        }
        #endregion Constructors

        #region Removeadd

        /// <summary>
        /// Null input returns null. There is no duplicate check, so adding the same helper twice
        /// lists it twice in _helpers.
        /// </summary>
        public Helper Add(Helper helper)
        {
            if (helper == null)
            {
                return null;
            }
            helper.IsAddedToViewer = true;
            _jaw.Teeth.ForEach(t =>
            {
                if (t.HasValidToothNumber)
                {
                    t.AddPart(helper);
                }
            });
            _helpers.Add(helper);
            return helper;
        }

        /// <summary>
        /// Undoes Add and also removes the helper from the jaw's part list and the scene. Lip
        /// curves are not in _helpers, so the list removal does nothing for them, but their slot is
        /// still cleared.
        /// </summary>
        public void Remove(Helper helper)
        {
            if (helper == null)
            {
                return;
            }

            _helpers.Remove(helper);
            _jaw.AllParts.Remove(helper);

            _jaw.Teeth.ForEach(t =>
            {
                if (t.HasValidToothNumber)
                {
                    t.RemovePart(helper);
                }
            });
            _scene.RemoveObject(helper, true);
            if (helper == _lipCurve)
            {
                _lipCurve = null;
            }
            if (helper == _lipCurveFaceScan)
            {
                _lipCurveFaceScan = null;
            }
        }

        public void Clear()
        {
            // Each Remove call takes the first element out of _helpers, so the loop ends once the
            // list is empty.
            while (_helpers.Any())
            {
                Remove(_helpers.First());
            }
        }
        #endregion Removeadd

        /// <summary>
        /// Proportion guides and free planes (exact types only) just get their angle label
        /// refreshed and do not propagate anything. Any other helper folds its relative rotation
        /// into HelperOrientation and hands it to every listed helper, the sender included.
        /// </summary>
        public void SyncHelpers(Helper helper, Matrix4 orientationRelative)
        {

            Type className = helper.GetType();
            if ((className == typeof(HelperProportionGuide)) || (className == typeof(HelperPlaneFree)))
            {
                //calculate displayed angle
                Vec3 horizontalPlaneMidVec = Vec3.NaN;
                // The reference direction is taken from the first horizontal plane found. With no
                // horizontal plane it stays NaN, and the existing label is left unchanged.
                foreach (var help in _helpers)
                {
                    if (help is HelperPlaneHorizontal)
                    {
                        horizontalPlaneMidVec = help.OrientationControlLocation() - help.CenterControlLocation();
                        break;
                    }
                }

                if (Config.ApplicationSettings.SmileDesignShowAngleToReference)
                {
                    if (horizontalPlaneMidVec.isNaN_Or_Infinity)
                    {
                        //do nothing, display no angle
                        return;
                    }
                    // CalculateInnerAngle returns radians, so the result is converted to degrees.
                    // For example, π/2 becomes 90 and is shown as "90.0°".
                    double angleDeg =
                        180 * horizontalPlaneMidVec.CalculateInnerAngle(helper.OrientationControlLocation() - helper.CenterControlLocation()) / Math.PI;
                    helper.AngleDisplay = angleDeg.ToString("##0.0") + "°";
                }

                return;
            }

            // Orientations compose by multiplying on the right, so the order of successive
            // rotations matters.
            HelperOrientation = HelperOrientation * orientationRelative;
            foreach (Helper help in _helpers)
            {
                help.SyncOrientation(helper, orientationRelative);
            }
        }

        #region HelperCreator
        public HelperCurve AddLowerSmileCurve(Vec3 location, Vec3 smileDimemsion)
        {
            if (location.isNaN_Or_Infinity || smileDimemsion.isNaN_Or_Infinity) return null;
            // Width is floored at 1 and height capped at -0.1. A dimension of (0.5, 2) therefore
            // gives width 1 and height -0.1. No sync method is passed, so the curve does not take
            // part in SyncHelpers.
            HelperCurve hc = new HelperCurve(_scene, location, _helperOrientation, Math.Max(smileDimemsion.x, 1), Math.Min(smileDimemsion.y, -0.1), _scene.ViewMatrix.GetRotationMatrix3(), Matrix4.Identity, null,
                                             Remove);
            Add(hc);
            return hc;
        }

        public HelperCurve AddUpperSmileCurve(Vec3 location, Vec3 smileDimemsion)
        {
            if (location.isNaN_Or_Infinity || smileDimemsion.isNaN_Or_Infinity) return null;
            // Same as the lower curve but turned π about Z, so the parabola opens the other way.
            HelperCurve hc = new HelperCurve(_scene, location, _helperOrientation * Matrix4.Rotation(Vec3.AxisZ, Math.PI), Math.Max(smileDimemsion.x, 1), Math.Min(smileDimemsion.y, -0.1), _scene.ViewMatrix.GetRotationMatrix3(), Matrix4.Identity, null,
                                             Remove);
            Add(hc);
            return hc;
        }

        public HelperPlaneHorizontal AddPlaneHorizontal(Vec3 location)
        {
            if (location.isNaN_Or_Infinity) return null;
            HelperPlaneHorizontal hp = new HelperPlaneHorizontal(_scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
            Add(hp);
            return hp;
        }

        public HelperPlaneVertical AddPlaneVertical(Vec3 location)
        {
            if (location.isNaN_Or_Infinity) return null;
            HelperPlaneVertical hp = new HelperPlaneVertical(_scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
            Add(hp);
            return hp;
        }
        public HelperPlaneFree AddPlaneFree(Vec3 location)
        {
            if (location.isNaN_Or_Infinity) return null;
            HelperPlaneFree hp = new HelperPlaneFree(_scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
            Add(hp);
            return hp;
        }

        public HelperLipCurve CreateLipCurve(ToothPart smilePart)
        {
            // The curve goes through the LipCurve setter instead of Add. This replaces any
            // existing lip curve and attaches it to every tooth.
            HelperLipCurve hlc = new HelperLipCurve(_scene, smilePart, 50, _scene.ViewMatrix.GetRotationMatrix3(), Remove)
            {
                IsAddedToViewer = true
            };
            LipCurve = hlc;
            return hlc;
        }

        /// <summary>
        /// Creates a Lipcurve based on facescan. does actually not belong to the design though.
        /// </summary>
        /// <param name="smilePart"></param>
        /// <returns></returns>
        public HelperLipCurve CreateLipCurveFaceScan(ToothPart smilePart)
        {
            HelperLipCurve hlc = new HelperLipCurve(_scene, smilePart, 50, _scene.ViewMatrix.GetRotationMatrix3(), Remove)
            {
                IsAddedToViewer = true
            };
            LipCurveFaceScan = hlc;
            return hlc;
        }

        public HelperProportionGuide AddProportionGuide(Vec3 location, ProportionGuide pg)
        {
            // Unlike the other creators, this one does not check the location for NaN or infinity
            // before building the helper.
            HelperProportionGuide hpg = new HelperProportionGuide(pg, _scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
            Add(hpg);
            return hpg;
        }
        #endregion HelperCreator
        #region IEnumerable<Helper> Members

        /// <summary>
        /// Enumerates the live list, so calling Remove or Clear while iterating makes List throw.
        /// </summary>
        public IEnumerator<Helper> GetEnumerator()
        {
            return _helpers.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _helpers.GetEnumerator();
        }

        #endregion
    }
}
