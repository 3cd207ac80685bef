// Part G. Missing class of this assembly.
namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;

public partial class ImportConversionHelper
{
}
