// ReSharper disable once CheckNamespace

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.OrderId;

public interface IOrderIdSource
{
    /// <summary>
    /// Callers get the order identifier without depending on how it is obtained.
    /// </summary>
    string GetOrderId();
}
