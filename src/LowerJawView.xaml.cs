/*
 * Points a Scene's camera at jaw tooth parts. Each public view method first checks that the up and
 * right axes are finite, non-zero and perpendicular. It then derives the right, up and
 * view-direction vectors and passes them to scene.SetViewAxes. ZoomToObjects then centers rotation
 * and zoom on the parts, and EnforceDrawNow redraws. SetTiltedFrontView only tilts the up axis and
 * then reuses SetFrontView. A single instance is exposed through DefaultInstance, and the private
 * constructor keeps outside code from creating others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;

namespace EvreNor
{
  public class SetViewOnJawToothPartService : ISetViewOnJawToothPartService
  {
    private static readonly SetViewOnJawToothPartService m_DefaultInstance;
    static SetViewOnJawToothPartService()
    {
      m_DefaultInstance = new SetViewOnJawToothPartService();
    }

    private SetViewOnJawToothPartService()
    {
    }

    public static SetViewOnJawToothPartService DefaultInstance
    {
      get
      {
        return m_DefaultInstance;
      }
    }

    public void SetTopView(Scene scene, ToothPart part, Vec3 axisUp, Vec3 axisRight)
    {
      ArgumentNullException.ThrowIfNull(scene, nameof(scene));
      // The perpendicularity test compares the raw dot product against 0.0001. Axes need not be
      // unit length, but longer vectors get a tighter angular tolerance.
      if (axisUp.isNaN_Or_Infinity || axisUp.isZeroVector || axisRight.isNaN_Or_Infinity || axisRight.isZeroVector || !(axisUp.Dot(axisRight).IsAlmostZero(0.0001)))
      {
        throw new ArgumentException("arguments invalid");
      }
      // For a lower part, both the view direction and the right axis are flipped, and up is
      // rebuilt as (-viewDir) × right. A null IsLower counts as upper. Example with up (0,0,1) and
      // right (1,0,0): upper gives view (0,0,1) and up (0,-1,0). Lower gives view (0,0,-1), right
      // (-1,0,0) and still up (0,-1,0).
      Vec3 viewDir = part.IsLower.GetValueOrDefault(false) ? -axisUp : axisUp;
      Vec3 newAxisRight = part.IsLower.GetValueOrDefault(false) ? -axisRight : axisRight;
      Vec3 newAxisUp = (-viewDir).Cross(newAxisRight);
      scene.SetViewAxes(newAxisRight, newAxisUp, viewDir);
      ZoomToObjects(scene, new List<ToothPart>() { part });
      scene.EnforceDrawNow();
    }

    public void SetFrontView(Scene scene, ToothPart upperJaw, ToothPart lowerJaw, Vec3 axisUp, Vec3 axisRight)
    {
      ArgumentNullException.ThrowIfNull(scene, nameof(scene));
      if (axisUp.isNaN_Or_Infinity || axisUp.isZeroVector || axisRight.isNaN_Or_Infinity || axisRight.isZeroVector || !(axisUp.Dot(axisRight).IsAlmostZero(0.0001)))
      {
        throw new ArgumentException("arguments invalid");
      }
      // Negating right before the cross product makes the front view look the opposite way from
      // the back view. With up (0,0,1) and right (1,0,0), right becomes (-1,0,0) and the view
      // becomes (0,-1,0), where SetBackView gives (0,1,0).
      axisRight = -axisRight;
      Vec3 viewDir = axisUp.Cross(axisRight);
      scene.SetViewAxes(axisRight, axisUp, viewDir);
      ZoomToObjects(scene, new List<ToothPart>() { upperJaw, lowerJaw });
      scene.EnforceDrawNow();
    }

    public void SetTiltedFrontView(Scene scene, ToothPart upperJaw, ToothPart lowerJaw, Vec3 axisUp, Vec3 axisRight, double angleRotateAroundRightAxisInRad)
    {
      ArgumentNullException.ThrowIfNull(scene, nameof(scene));
      if (axisUp.isNaN_Or_Infinity || axisUp.isZeroVector || axisRight.isNaN_Or_Infinity || axisRight.isZeroVector || double.IsNaN(angleRotateAroundRightAxisInRad) || !(axisUp.Dot(axisRight).IsAlmostZero(0.0001)))
      {
        throw new ArgumentException("arguments invalid");
      }
      // Rotating up about the right axis keeps it perpendicular to right, so the check in
      // SetFrontView still passes. A NaN angle is rejected above because it would give a NaN up
      // axis.
      axisUp = Matrix4.Rotation(axisRight, angleRotateAroundRightAxisInRad) * axisUp;
      SetFrontView(scene, upperJaw, lowerJaw, axisUp, axisRight);
    }

    public void SetBackView(Scene scene, ToothPart upperJaw, ToothPart lowerJaw, Vec3 axisUp, Vec3 axisRight)
    {
      ArgumentNullException.ThrowIfNull(scene, nameof(scene));
      if (axisUp.isNaN_Or_Infinity || axisUp.isZeroVector || axisRight.isNaN_Or_Infinity || axisRight.isZeroVector || !(axisUp.Dot(axisRight).IsAlmostZero(0.0001)))
      {
        throw new ArgumentException("arguments invalid");
      }
      // The back view keeps the right axis as given, with the view direction as up × right.
      Vec3 viewDir = axisUp.Cross(axisRight);
      scene.SetViewAxes(axisRight, axisUp, viewDir);
      ZoomToObjects(scene, new List<ToothPart>() { upperJaw, lowerJaw });
      scene.EnforceDrawNow();
    }

    public void SetViewAxes(Scene scene, Vec3[] axes)
    {
      // Only the first three entries are used, as right, up and view direction in that order.
      // Unlike the other methods, the axes are not validated here.
      if (axes.Length < 3)
      {
        throw new ArgumentException("3 axes needed for setting of view");
      }
      scene.SetViewAxes(axes[0], axes[1], axes[2]);
    }

    public void ZoomToObjects(Scene scene, List<ToothPart> toothParts)
    {
      // Null parts are skipped when gathering bounding boxes. With no boxes left, the method
      // returns without touching the rotation center or zoom.
      var aboxes = toothParts.Where(tp => tp != null).Select(tp => tp.BoundingBox).ToList();
      if (aboxes.Count() == 0)
      {
        return;
      }
      OBox3 obox = new OBox3(aboxes);
      // The rotation center moves to the center of an oriented box built from all part boxes, and
      // the view axes set by the caller stay as they are.
      scene.SetRotationCenter(obox.Center, setViewAsWell: false);
      scene.ZoomToObjects(toothParts.Cast<ViewerObject>());
    }
  }
}
