using DentalBaseDotNet;

namespace EvreNor.ImplantPlanning;

/// <summary>
/// A mandibular nerve canal in implant planning: a tube mesh around a spline, coloured by the nerve rules.
/// </summary>
[Serializable]
public partial class ImplantPlanningNerveObject : ImplantPlanningToothPart
{
    [NonSerialized]
    private SplineCurveDrawingInterface _spline;
    private bool _drawSplineCurve;

    public ImplantPlanningNerveObject(Scene scene, SplineCurveDrawingInterface spline, ToothPartType toothPartType, bool drawSplineCurve)
        : base(toothPartType, scene)
    {
        _spline = spline;
        DrawSplineCurve = drawSplineCurve;
    }

    public bool IsLeftNerve => PartType == ToothPartType.MandibularNerveLeft;

    /// <summary>
    /// Tube radius around the spline (mm).
    /// </summary>
    public double Radius { get; set; }

    /// <summary>
    /// Whether the spline's line is shown together with the tube.
    /// </summary>
    public bool DrawSplineCurve
    {
        get => _drawSplineCurve;
        set
        {
            _drawSplineCurve = value;
            if (_spline != null)
                _spline.Visible = value && Visible;
        }
    }

    protected override void CreatePropertyAdministratorIfNotYetCreated()
    {
        _propertyAdmin ??= PropertyRules.NervePropertyAdministrator.Instance;
    }
}
