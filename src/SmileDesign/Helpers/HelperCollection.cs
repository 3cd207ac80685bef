/*
 * Tracks the smile-design helpers of one jaw and scene and keeps them attached to its teeth.
 * Helpers enter either through RecoverFromScene, which rebuilds the collection from objects
 * already in the scene, or through Add and the Add* factory methods. Every registered helper's
 * TransformationChanged event re-runs ApplyConstraints, which can snap smile curves onto a
 * proportion guide's midline. Orientation-driven helpers call back into SyncHelpers. SyncHelpers
 * either shows an angle to the horizontal plane or folds the rotation into the shared
 * HelperOrientation, from which later helpers are created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor.SmileDesign.Helpers;

/// <summary>
/// Keeps the smile-design helpers attached to the jaw's teeth and the scene. The two lip curves are
/// held apart from the helper list, so enumeration and Clear never touch them; Remove also empties
/// the matching lip-curve field when given one of them.
/// </summary>
public class HelperCollection : IEnumerable<Helper>
{
    
    /// <summary>
    /// Jaw whose teeth receive each helper as a part; Remove also takes helpers out of its AllParts
    /// list.
    /// </summary>
    private Jaw _jaw;
    private Scene _scene;
        
        
    
    private HelperLipCurve _lipCurve;
    private HelperLipCurve _lipCurveFaceScan;

    /// <summary>
    /// Starting orientation for helpers made by the Add* factories; SyncHelpers multiplies each
    /// relative rotation into it.
    /// </summary>
    public Matrix4 HelperOrientation
    {
        get
        {
            return _helperOrientation;
        }
        set
        {
            _helperOrientation = value;
        }
    }

    /// <summary>
    /// Read-only view over the helper list, so callers cannot add or remove without the tooth and
    /// scene bookkeeping.
    /// </summary>
    public ReadOnlyCollection<Helper> Helpers
    {
        get { return _helpers.AsReadOnly(); }
    }

    public HelperLipCurve LipCurve
    {
        get
        {
            return _lipCurve;
        }
        // Assigning the current curve again does nothing. Otherwise the old curve is cleared and
        // taken out of jaw and scene, and the new one is added to each tooth that does not already
        // hold it. Null only discards the old curve.
        set
        {
            if(value != _lipCurve)
            {
                if(_lipCurve != null)
                {
                    _lipCurve.Clear();
                    _jaw.RemovePart(_lipCurve);
                    _scene.RemoveObject(_lipCurve);
                }
                if (value != null)
                {
                    foreach (var tooth in _jaw.Teeth)
                    {
                        if(!tooth.Parts.Contains(value))
                        {
                            tooth.AddPart(value);
                        }
                    }
                }
                _lipCurve = value;
            }

        }
    }
    public HelperLipCurve LipCurveFaceScan
    {
        get
        {
            return _lipCurveFaceScan;
        }
        set
        {
            if(value != _lipCurveFaceScan)
            {
                if(_lipCurveFaceScan != null)
                {
                    _lipCurveFaceScan.Clear();
                    _jaw.RemovePart(_lipCurveFaceScan);
                    _scene.RemoveObject(_lipCurveFaceScan);
                }
                _lipCurveFaceScan = value;
                if(_lipCurveFaceScan != null)
                {
                    // This mesh flag is what RecoverFromScene reads to tell the face-scan curve
                    // apart from the ordinary lip curve.
                    _lipCurveFaceScan.SetMeshData_Int("SmileDesign.LipLineFaceScan", 1);
                    foreach (var tooth in _jaw.Teeth)
                    {
                        if(!tooth.Parts.Contains(_lipCurveFaceScan))
                        {
                            tooth.AddPart(_lipCurveFaceScan);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds every helper except the two lip curves, in the order they were added or found in the
    /// scene.
    /// </summary>
    private List<Helper> _helpers = new List<Helper>();
    private Matrix4 _helperOrientation = Matrix4.Identity;

    /// <summary>
    /// Private: instances come only from RecoverFromScene, which wires up the jaw and scene first.
    /// </summary>
    private HelperCollection(Scene scene, Jaw jaw)
    {
        this._jaw = jaw;
        this._scene = scene;
        _helperOrientation = Matrix4.Identity;
    }

    /// <summary>
    /// Builds a collection around the helpers already present in the scene. Lip curves are sorted
    /// into the two lip-curve properties by their mesh flag. All other helpers are unlocked, made
    /// read-only and added to the list with Remove as their delete callback.
    /// </summary>
    public static HelperCollection RecoverFromScene(Scene scene, Jaw jaw)
    {
        HelperCollection result = new HelperCollection(scene, jaw);
            
        var planeFrees = new List<HelperPlaneFree>();
            
            
        foreach (var obj in scene.ViewerObjects)
        {
            if (obj is Helper helper)
            {
                helper.TransformationChanged -= result.TransformationChanged;
                helper.TransformationChanged += result.TransformationChanged;
            }

            if (obj is HelperLipCurve lipCurve)
            {
                if (lipCurve.GetMeshData_Int("SmileDesign.LipLineFaceScan") == 1)
                {
                    result.LipCurveFaceScan = lipCurve;
                }
                else
                {
                    result.LipCurve = lipCurve;
                }
                if (lipCurve != null)
                {
                    // Recovered lip curves start read-only and hand delete requests back to
                    // Remove, like the other recovered helpers.
                    lipCurve.Editable = false;
                    lipCurve.DeleteHelper = result.Remove;
                }
            }
            else
            {

                if (obj is Helper helper2)
                {
                    var type = helper2.GetType();

                    helper2.OrientationLocked = false;
                    // Curves get no sync callback, since their own SyncOrientation does nothing;
                    // every other helper reports rotations to SyncHelpers.
                    if (type != typeof(HelperCurve))
                    {
                        helper2.SetSyncOrientationMethod(result.SyncHelpers);
                    }

                    if (type == typeof(HelperPlaneFree))
                    {
                        planeFrees.Add(helper2 as HelperPlaneFree);
                    }

                    helper2.Editable = false;
                    helper2.DeleteHelper = result.Remove;
                    result._helpers.Add(helper2);
                }
            }
        }

        // Free planes are synced only after the whole scene is read, so the horizontal plane
        // SyncHelpers looks for is already in the list whatever the scene order.
        foreach (var planeFree in planeFrees)
        {
            result.SyncHelpers(planeFree, Matrix4.Identity);
        }

        result.ApplyConstraints();
            
        return result;
    }

    /// <summary>
    /// Returns null for null input. Otherwise it attaches the helper to teeth with a valid tooth
    /// number, lists it, subscribes to its changes, and re-applies constraints, since a new guide
    /// or curve can change the snapping.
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
        this._helpers.Add(helper);
        // unregister first so the handler is never registered twice
        helper.TransformationChanged -= TransformationChanged;
        helper.TransformationChanged += TransformationChanged;
            
        ApplyConstraints();
            
        return helper;
    }

    /// <summary>
    /// Reverses Add and also removes the helper from the jaw's parts and the scene. Null is
    /// ignored. For a lip curve, which is not in the list, the list removal simply finds nothing.
    /// </summary>
    public void Remove(Helper helper)
    {
        if (helper == null)
        {
            return;
        }
        helper.TransformationChanged -= TransformationChanged;
        this._helpers.Remove(helper);
        _jaw.AllParts.Remove(helper);
        _jaw.Teeth.ForEach(t =>
        {
            if (t.HasValidToothNumber)
            {
                t.RemovePart(helper);
            }
        });
        _scene.RemoveObject(helper);
        if (helper == _lipCurve)
        {
            _lipCurve = null;
        }
        if (helper == _lipCurveFaceScan)
        {
            _lipCurveFaceScan = null;
        }
    }

    /// <summary>
    /// Each pass removes the first element, so the loop ends once the list is empty.
    /// </summary>
    public void Clear()
    {
        while (_helpers.Any())
        {
            Remove(_helpers.First());
        }
    }

    /// <summary>
    /// Snapping runs only when both application settings are on; otherwise helper moves leave
    /// curves where they are.
    /// </summary>
    public void ApplyConstraints()
    {
        if(Config.ApplicationSettings.SyriBexMode && Config.ApplicationSettings.SmileDesignForceCurveOntoMidlineOnHelpersInSyriBexMode)
        {
            ApplyMidlineConstraints();
        }
    }
        
    /// <summary>
    /// Uses the first proportion guide. For each curve it finds the tip point (center plus scaled
    /// height along the curve's Y axis, mapped back from its view orientation) and projects that
    /// tip, in the guide's view space, onto the vertical line through the guide center, keeping
    /// depth. It then shifts the curve center by the same amount. Example: guide center at view
    /// (10,4), tip at (13,-2,5) gives a tip at (10,-2,5), so the curve moves 3 units left.
    /// </summary>
    private void ApplyMidlineConstraints()
    {
        var proportionGuide = this.Helpers.Where(h => h is HelperProportionGuide).Cast<HelperProportionGuide>().FirstOrDefault();
        if (proportionGuide == null)
        {
            return;
        }
        var viewMatrix = proportionGuide.GetViewMatrix();
        var viewCenter = proportionGuide.Center;

        Vec3 viewVerticalProportionGuideLine = Vec3.AxisY;

        var pgLine = viewMatrix * viewCenter;
        // Depth is dropped so the line and the projection lie in the view plane; the tip's own
        // depth is put back after projecting.
        pgLine.z = 0.0;

        var helpers = this.Helpers.Where(h => h is HelperCurve).Cast<HelperCurve>().ToList();
        foreach (var helper in helpers)
        {

            var curveVec = helper.Orientation * Vec3.AxisY * helper.GetHeight() * helper.GetScale3().y;
            var ownerMatrixInverted = helper.ViewOrientation.Inverse();
            var curveVecOwner = ownerMatrixInverted * curveVec;
            var centerCurve = helper.Center + curveVecOwner;
            var curveLocation = viewMatrix * centerCurve;
            var zPos = curveLocation.z;
            curveLocation.z = 0.0;
            curveLocation = ProjectPointOnLine(pgLine, viewVerticalProportionGuideLine, curveLocation);
            curveLocation.z = zPos;

            // Offset from tip back to center, kept so the whole curve moves rigidly with its tip.
            var centerCurveProjectionOffset = helper.Center - centerCurve;

            var viewMatrixInverted = viewMatrix.Inverse();
            centerCurve = viewMatrixInverted * curveLocation;

            helper.Center = centerCurve + centerCurveProjectionOffset;
        }
    }

    /// <summary>
    /// Orthogonal projection, correct only for a unit-length dir; the only caller passes
    /// Vec3.AxisY.
    /// </summary>
    private static Vec3 ProjectPointOnLine(Vec3 pos, Vec3 dir, Vec3 point)
    {
        return pos + dir * (point - pos).Dot(dir);
    }

    /// <summary>
    /// Any helper's change re-applies constraints to all curves; the helper argument is not used.
    /// </summary>
    public void TransformationChanged(Helper helper)
    {
        ApplyConstraints();
    }
        
    /// <summary>
    /// Proportion guides and free planes never rotate the others. With the angle setting on and a
    /// horizontal plane present, they get the inner angle between the two helpers'
    /// center-to-orientation-control vectors, in degrees with one decimal (0.5236 rad shows
    /// "30.0°"). Every other helper's rotation goes into HelperOrientation and to every listed
    /// helper, the sender included.
    /// </summary>
    public void SyncHelpers(Helper helper, Matrix4 orientationRelative)
    {
        var t = helper.GetType();
            
        if (t == typeof(HelperProportionGuide) || t == typeof(HelperPlaneFree))
        {
            // always find the Horizontal helper:
            var horizontalHelper = Vec3.NaN;
            foreach (var h in _helpers)
            {
                if (h is HelperPlaneHorizontal)
                {
                    horizontalHelper = h.OrientationControlLocation() - h.CenterControlLocation();
                    break;
                }
            }

            if (Config.ApplicationSettings.SmileDesignShowAngleToReference)
            {
                // calculate angle to horizontal
                if (horizontalHelper.isNaN_Or_Infinity)
                {
                    return;
                }

                var angle = 180 * horizontalHelper.CalculateInnerAngle(helper.OrientationControlLocation() - helper.CenterControlLocation()) / Math.PI;
                helper.AngleDisplay = angle.ToString("##0.0") + "°";
            }
            return;
        }


        HelperOrientation *= orientationRelative;

        foreach (var h in _helpers)
        {
            h.SyncOrientation(helper, orientationRelative);
        }
    }
        
    /// <summary>
    /// Rejects NaN or infinite input with null. Width is raised to at least 1 and height capped at
    /// -0.1, so w=0.4, h=2 becomes 1 and -0.1. Upper curves use the same values rotated half a turn
    /// about Z, so they open the other way.
    /// </summary>
    public HelperCurve AddLowerSmileCurve(Vec3 location, double w, double h, double widthMax)
    {
        if (location.isNaN_Or_Infinity || Double.IsInfinity(w) || Double.IsNaN(w) || Double.IsInfinity(h) || Double.IsNaN(h) || Double.IsInfinity(widthMax) || Double.IsNaN(widthMax))
        {
            return null; // helper cannot be created
        }
        var helper = new HelperCurve(_scene, location, _helperOrientation, Math.Max(w, 1.0), Math.Min(h, -0.1), widthMax, _scene.ViewMatrix.GetRotationMatrix3(), Matrix4.Identity, null, Remove);
        Add(helper);
        return helper;
    }

    public HelperCurve AddUpperSmileCurve(Vec3 location, double w, double h, double widthMax)
    {
        if (location.isNaN_Or_Infinity || Double.IsInfinity(w) || Double.IsNaN(w) || Double.IsInfinity(h) || Double.IsNaN(h) || Double.IsInfinity(widthMax) || Double.IsNaN(widthMax))
        {
            return null; // helper cannot be created
        }
        var helper = new HelperCurve(_scene, location, _helperOrientation * Matrix4.Rotation(Vec3.AxisZ, Math.PI), Math.Max(w, 1.0), Math.Min(h, -0.1), widthMax, _scene.ViewMatrix.GetRotationMatrix3(), Matrix4.Identity, null, Remove);
        Add(helper);
        return helper;
    }

    /// <summary>
    /// Planes, unlike curves, are given SyncHelpers so their rotations reach the other helpers.
    /// </summary>
    public HelperPlaneHorizontal AddPlaneHorizontal(Vec3 location)
    {
        if (location.isNaN_Or_Infinity)
        {
            return null; // helper cannot be created
        }
        var helper = new HelperPlaneHorizontal(_scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
        Add(helper);
        return helper;
    }

    public HelperPlaneVertical AddPlaneVertical(Vec3 location)
    {
        if (location.isNaN_Or_Infinity)
        {
            return null; // helper cannot be created
        }
        var helper = new HelperPlaneVertical(_scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
        Add(helper);
        return helper;
    }

    public HelperPlaneFree AddPlaneFree(Vec3 location)
    {
        if (location.isNaN_Or_Infinity)
        {
            return null; // helper cannot be created
        }
        var helper = new HelperPlaneFree(_scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
        Add(helper);
        return helper;
    }
        
    /// <summary>
    /// Goes through the LipCurve setter, so any previous curve is discarded and the new one
    /// attached to all teeth; it is not listed and raises no constraint updates.
    /// </summary>
    public HelperLipCurve CreateLipCurve(ToothPart smilePart)
    {
        return LipCurve = new HelperLipCurve(_scene, smilePart, 50.0, _scene.ViewMatrix.GetRotationMatrix3(), Remove) {IsAddedToViewer = true};
    }
    public HelperLipCurve CreateLipCurveFaceScan(ToothPart smilePart)
    {
        return LipCurveFaceScan = new HelperLipCurve(_scene, smilePart, 50.0, _scene.ViewMatrix.GetRotationMatrix3(), Remove) {IsAddedToViewer = true};
    }

    /// <summary>
    /// Adding a guide re-runs constraints via Add, so existing curves can snap to its midline
    /// straight away.
    /// </summary>
    public HelperProportionGuide AddProportionGuide(Vec3 location, ProportionGuideLibrary.ProportionGuide pg)
    {
        var helper = new HelperProportionGuide(pg, _scene, location, _helperOrientation, _scene.ViewMatrix.GetRotationMatrix3(), Remove, SyncHelpers);
        Add(helper);
        return helper;
    }

    public IEnumerator<Helper> GetEnumerator()
    {
        return _helpers.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _helpers.GetEnumerator();
    }
}
