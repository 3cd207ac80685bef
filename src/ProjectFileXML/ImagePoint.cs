/*
 * A plain pair of X and Y doubles, marked for XML serializer generation.
 */
namespace ProjectFileXML
{
  [welnodor.GenerateXmlSerializerIncludeAttribute]
  public struct ImagePoint
  {
    public double X;
    public double Y;
  }
}
