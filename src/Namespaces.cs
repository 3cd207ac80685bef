// Namespaces of this program that src/ imports with a using directive and that hold no type in this assembly.

namespace EvreNor.Common.EnumerableExtensions
{
}

namespace EvreNor.ConfigWrapper
{
}

namespace EvreNor.Core.Geometry
{
}

namespace EvreNor.DataFormat.Default
{
}

namespace EvreNor.Dataflow
{
}

namespace EvreNor.Dicom
{
}

namespace EvreNor.ImplantDataIO
{
}

namespace EvreNor.ImplantGlueServices
{
}

namespace EvreNor.ImplantPlanning.Interfaces
{
}

namespace EvreNor.ImplantTypes
{
}

namespace EvreNor.JawMovementFileFormats.DentalMeasurement
{
}

namespace EvreNor.JawMovementFileFormats.Planmeca
{
}

namespace EvreNor.LegacyFormats
{
}

namespace EvreNor.Misc
{
}

namespace EvreNor.NativeStructs
{
}

namespace EvreNor.NerveTubeLibrary
{
}

namespace EvreNor.Scanning.Dlls
{
}

namespace EvreNor.Scanning.Gingiva
{
}

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json._v1_x
{
}

namespace EvreNor.Scanning.Metadata._2D.ImageHelpers
{
}

namespace EvreNor.Scanning.Scanners
{
}

namespace EvreNor.Scanning.Wand
{
}

namespace EvreNor.SceneAccess
{
}

namespace EvreNor.SmileDesign.Controls
{
}

namespace EvreNor.SmileDesign.FaceReferences
{
}

namespace EvreNor.SmileDesign.Models
{
}

namespace EvreNor.TemplateLibrary
{
}

namespace EvreNor.ToothPartNS
{
}
