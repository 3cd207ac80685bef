using System;

namespace EvreNor;

/// <summary>
/// Diese Klasse stellt spezielle Eigenschaften für Messansichten bereit in denen eine Spline ausgewertet werden soll.
/// </summary>
[Serializable]
public class SplineDependentMeasurementViewInformation : BaseMeasurementViewInformation
{
    /// <summary>
    /// Erzeugt eine Instanz der <see cref="SplineDependentMeasurementViewInformation"/>-Klasse.
    /// </summary>
    /// <param name="viewType">Der Typ der Messansicht.</param>
    /// <param name="viewName">Der Name der Messansicht.</param>
    public SplineDependentMeasurementViewInformation(int viewType, string viewName) : base(viewType, viewName)
    {
    }
    /// <summary>
    /// Erzeugt eine Instanz der <see cref="SplineDependentMeasurementViewInformation"/>-Klasse.
    /// </summary>
    /// <param name="info">Nimmt die allgemeinen Eigenschaften von einer bereits vorhandenen Instanz der Klasse <see cref="BaseMeasurementViewInformation"/> an.</param>
    public SplineDependentMeasurementViewInformation(BaseMeasurementViewInformation info) : this(info.ViewType, info.ViewName)
    {
    }
}
