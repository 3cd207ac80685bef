// Stand-in: namespaces of the maker's assemblies that src/ imports with a using directive but takes no type from.
// A namespace exists in a referenced assembly only where a type stands in it, so each gets an internal marker.

namespace Config
{
    internal static class NamespaceMarker { }
}

namespace DentalBase.mesh
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.Files
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.ImageLoading
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.ImageProcessing
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.Implementation
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.MathHelper
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.MathUtils
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.ThreeD
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.Viewer3D
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNet.WindowsForms
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseDotNetException
{
    internal static class NamespaceMarker { }
}

namespace DentalBaseExtensions
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Data
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Diagnostics
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Exceptions
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.FileSystem
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.General
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Helpers
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.InfrastructureNS
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.JsonSerialization
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.LegacyCode
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.LibraryAccessNS
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.RxForm.JsonSerialization.Model.Interop.Tooth
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.S2SFile
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.SAM
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.ScreenShots
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Services.FileSystem.Model
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Settings
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Tasks
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.UIWpf.VisualTreeManipulation
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Utilities
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Utils.Benchmarks
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Utils.Compression
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Utils.DxrFileFormat
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.Utils.XmlConverterLogging
{
    internal static class NamespaceMarker { }
}

namespace DentalConfig.XmlSetting
{
    internal static class NamespaceMarker { }
}

namespace DentalQS
{
    internal static class NamespaceMarker { }
}

namespace FileParsing
{
    internal static class NamespaceMarker { }
}

namespace IntraoralSetups.Interfaces.ArchModification
{
    internal static class NamespaceMarker { }
}

namespace ProportionGuideLibrary
{
    internal static class NamespaceMarker { }
}

namespace WPFExtensions
{
    internal static class NamespaceMarker { }
}

namespace WPFExtensions.Primitives
{
    internal static class NamespaceMarker { }
}

namespace Welnodor.Imaging
{
    internal static class NamespaceMarker { }
}

namespace Welnodor.ModelData
{
    internal static class NamespaceMarker { }
}

namespace welnodor.Config
{
    internal static class NamespaceMarker { }
}

namespace welnodor.ImplantSelection
{
    internal static class NamespaceMarker { }
}

namespace welnodor.Localization.TranslationLibrary
{
    internal static class NamespaceMarker { }
}

namespace welnodor.Store
{
    internal static class NamespaceMarker { }
}
