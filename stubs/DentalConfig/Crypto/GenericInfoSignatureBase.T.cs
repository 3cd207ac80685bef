// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Crypto.GenericInfoSignatureBase`1.
using System.Reflection;

namespace DentalConfig.Crypto;

// The generic info signature versions of library entries of type T: a version exists for T when T has its signature member
// (see GenericInfoSignatureBase.SignatureMemberName). A class attribute IncludeInGenericSignature(n) on T makes n the lowest version used.
public abstract partial class GenericInfoSignatureBase<T> : GenericInfoSignatureBase
{
    private const uint HighestKnownVersion = 7;

    protected GenericInfoSignatureBase(Func<IEnumerable<object>> entriesToHash, object signatureHolder)
        : base(entriesToHash, signatureHolder)
    {
    }

    private static readonly Type[] _versionTypes =
    {
        typeof(GenericInfoSignatureV1<T>), typeof(GenericInfoSignatureV2<T>), typeof(GenericInfoSignatureV3<T>), typeof(GenericInfoSignatureV4<T>),
        typeof(GenericInfoSignatureV5<T>), typeof(GenericInfoSignatureV6<T>), typeof(GenericInfoSignatureV7<T>),
    };

    public static uint MinimumVersion
        => typeof(T).GetCustomAttribute<GenericLibrary.IncludeInGenericSignatureAttribute>(true) is GenericLibrary.IncludeInGenericSignatureAttribute a && a.SignatureVersion > 1 ? a.SignatureVersion : 1u;

    public static List<uint> AllSignatureVersionNumbersOrderedDescending { get; } = Enumerable.Range(1, (int)HighestKnownVersion)
        .Select(v => (uint)v)
        .Where(v => v >= MinimumVersion && typeof(T).GetProperty(SignatureMemberName(v), BindingFlags.Public | BindingFlags.Instance)?.PropertyType == typeof(string))
        .OrderByDescending(v => v)
        .ToList();

    public static List<Type> AllSignatureVersionsOrderedDescending { get; } = AllSignatureVersionNumbersOrderedDescending.Select(v => _versionTypes[v - 1]).ToList();

    public override uint Version => VersionOfType(GetType());

    public static uint VersionOfType(Type signatureType)
    {
        var index = Array.IndexOf(_versionTypes, signatureType);
        return index < 0 ? 0 : (uint)(index + 1);
    }

    // The signature of the given version over the given entries, stored in signatureHolder; null for a version T has no member for.
    public static GenericInfoSignatureBase<T> Create(uint version, Func<IEnumerable<object>> entriesToHash, object signatureHolder)
    {
        if (!AllSignatureVersionNumbersOrderedDescending.Contains(version))
            return null;
        return (GenericInfoSignatureBase<T>)Activator.CreateInstance(_versionTypes[version - 1], entriesToHash, signatureHolder);
    }
}

// One type per signature version; the version is the type's place in the list above.
public sealed class GenericInfoSignatureV1<T>(Func<IEnumerable<object>> entriesToHash, object signatureHolder) : GenericInfoSignatureBase<T>(entriesToHash, signatureHolder);
public sealed class GenericInfoSignatureV2<T>(Func<IEnumerable<object>> entriesToHash, object signatureHolder) : GenericInfoSignatureBase<T>(entriesToHash, signatureHolder);
public sealed class GenericInfoSignatureV3<T>(Func<IEnumerable<object>> entriesToHash, object signatureHolder) : GenericInfoSignatureBase<T>(entriesToHash, signatureHolder);
public sealed class GenericInfoSignatureV4<T>(Func<IEnumerable<object>> entriesToHash, object signatureHolder) : GenericInfoSignatureBase<T>(entriesToHash, signatureHolder);
public sealed class GenericInfoSignatureV5<T>(Func<IEnumerable<object>> entriesToHash, object signatureHolder) : GenericInfoSignatureBase<T>(entriesToHash, signatureHolder);
public sealed class GenericInfoSignatureV6<T>(Func<IEnumerable<object>> entriesToHash, object signatureHolder) : GenericInfoSignatureBase<T>(entriesToHash, signatureHolder);
public sealed class GenericInfoSignatureV7<T>(Func<IEnumerable<object>> entriesToHash, object signatureHolder) : GenericInfoSignatureBase<T>(entriesToHash, signatureHolder);
