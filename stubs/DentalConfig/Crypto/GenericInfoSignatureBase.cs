// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Crypto.GenericInfoSignatureBase.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;

namespace DentalConfig.Crypto;

// One version of the generic info signature of a library file: an RSA (PKCS#1, SHA-256) signature over the SHA-256 hash of the
// entries' members marked with IncludeInGenericSignature for this version or an older one. The signature text is stored in the
// entries' member "InfoSignature" (version 1) or "InfoSignatureV<n>". Verifying needs the maker's public key for the version,
// an embedded resource "GenericInfoSignatureV<n>Public.xml" of a welnodor assembly; without it every signature counts as invalid.
public abstract partial class GenericInfoSignatureBase : IInfoSignature, IComparable
{
    private byte[] _hashCache;

    protected GenericInfoSignatureBase(Func<IEnumerable<object>> entriesToHash, object signatureHolder)
    {
        EntriesToHash = entriesToHash ?? (() => Enumerable.Empty<object>());
        SignatureHolder = signatureHolder;
    }

    public abstract uint Version { get; }

    private Func<IEnumerable<object>> EntriesToHash { get; }

    // The entry whose signature member holds this version's signature text.
    private object SignatureHolder { get; }

    public static string SignatureMemberName(uint version) => version <= 1 ? "InfoSignature" : "InfoSignatureV" + version.ToString(CultureInfo.InvariantCulture);

    public string Signature
    {
        get => SignatureHolder == null ? null : SignatureHolder.GetType().GetProperty(SignatureMemberName(Version), BindingFlags.Public | BindingFlags.Instance)?.GetValue(SignatureHolder) as string;
        set
        {
            var property = SignatureHolder?.GetType().GetProperty(SignatureMemberName(Version), BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                throw new InvalidOperationException("No member " + SignatureMemberName(Version) + " to store the signature in.");
            property.SetValue(SignatureHolder, value);
        }
    }

    public bool IsSpecified => !string.IsNullOrEmpty(Signature);

    public byte[] CreateHash()
    {
        using (var sha256 = SHA256.Create())
        {
            var text = new System.Text.StringBuilder();
            foreach (var entry in EntriesToHash())
                AppendMembers(text, entry, 0);
            return sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text.ToString()));
        }
    }

    public byte[] CreateHashCached() => _hashCache ??= CreateHash();

    public bool VerifySignature() => VerifySignature(PublicKey);

    private bool VerifySignature(RSA publicKey)
    {
        var signature = Signature;
        if (publicKey == null || string.IsNullOrEmpty(signature))
            return false;
        try
        {
            return publicKey.VerifyHash(CreateHash(), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException)
        {
            return false;
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    private string PublicKeyResourceName => "GenericInfoSignatureV" + Version.ToString(CultureInfo.InvariantCulture) + "Public.xml";

    // The public key of this version, from the maker's assemblies; null when none of them embeds it.
    public RSA PublicKey
    {
        get
        {
            var xml = FindKeyResource(PublicKeyResourceName);
            if (xml == null)
                return null;
            var rsa = RSA.Create();
            rsa.FromXmlString(xml);
            return rsa;
        }
    }

    private static string FindKeyResource(string resourceFileName)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            try
            {
                if (assembly.IsDynamic)
                    continue;
                var company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
                if (company == null || company.IndexOf("welnodor", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                var name = assembly.GetName().Name + "." + resourceFileName;
                if (!assembly.GetManifestResourceNames().Contains(name))
                    continue;
                using (var stream = assembly.GetManifestResourceStream(name))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException)
            {
            }
        }
        return null;
    }

    // Members marked for this version or an older one, ordered by name; signature members never sign themselves.
    private void AppendMembers(System.Text.StringBuilder text, object instance, int depth)
    {
        if (instance == null || depth > 32)
            return;
        foreach (var member in ReflectionHelper.GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(instance.GetType()))
        {
            if (IsSignatureMember(member.Name))
                continue;
            var attribute = ReflectionHelper.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(member, typeof(IncludeInGenericSignatureAttribute), true)
                .OfType<IncludeInGenericSignatureAttribute>().FirstOrDefault();
            if (attribute == null || attribute.EffectiveVersion > Version)
                continue;
            object value;
            try
            {
                value = member is PropertyInfo p ? p.GetValue(instance) : ((FieldInfo)member).GetValue(instance);
            }
            catch (TargetInvocationException)
            {
                value = null;
            }
            if (attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue) && (IsDefaultValue(value) || SpecifiedIsFalse(instance, member.Name)))
                continue;
            text.Append(member.Name).Append('=');
            AppendValue(text, value, attribute.Mode, depth);
            text.Append(';');
        }
    }

    private void AppendValue(System.Text.StringBuilder text, object value, IncludeInGenericSignatureAttribute.EvaluationMode mode, int depth)
    {
        switch (value)
        {
            case null:
                text.Append("null");
                return;
            case string s:
                text.Append(s);
                return;
            case IObjectToStringForSignature o when mode != IncludeInGenericSignatureAttribute.EvaluationMode.MembersOnly:
                text.Append(o.ObjectToStringForSignature());
                return;
            case IEvaluateClassMembersByGenericInfoSignature:
                text.Append('{');
                AppendMembers(text, value, depth + 1);
                text.Append('}');
                return;
            case FileSignature fs:
                text.Append(fs.Filename).Append(fs.Signature);
                return;
            case IEnumerable enumerable:
                text.Append('[');
                foreach (var item in enumerable)
                {
                    AppendValue(text, item, mode, depth + 1);
                    text.Append(',');
                }
                text.Append(']');
                return;
        }
        text.Append(ObjectToString(value));
    }

    // Culture-independent text of a simple value: floats with 7 and doubles with 15 significant digits, "-0" as "0".
    private static string ObjectToString(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            case float f:
                var fs = f.ToString("G7", NumberFormatInfo.InvariantInfo);
                return fs == "-0" ? "0" : fs;
            case double d:
                var ds = d.ToString("G15", NumberFormatInfo.InvariantInfo);
                return ds == "-0" ? "0" : ds;
            case bool b:
                return b ? "True" : "False";
            case Enum e:
                return e.ToString();
            case IFormattable formattable:
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value.ToString();
        }
    }

    private static bool IsSignatureMember(string name)
        => name == "InfoSignature" || (name.StartsWith("InfoSignatureV", StringComparison.Ordinal) && name.Length > 14 && name.Substring(14).All(char.IsDigit));

    private static bool IsDefaultValue(object value)
    {
        switch (value)
        {
            case null:
                return true;
            case string s:
                return s.Length == 0;
            case ICollection c:
                return c.Count == 0;
        }
        var type = value.GetType();
        return type.IsValueType && value.Equals(Activator.CreateInstance(type));
    }

    private static bool SpecifiedIsFalse(object instance, string memberName)
    {
        var specified = instance.GetType().GetProperty(memberName + "Specified", BindingFlags.Public | BindingFlags.Instance);
        return specified != null && specified.PropertyType == typeof(bool) && specified.GetIndexParameters().Length == 0 && !(bool)specified.GetValue(instance);
    }

    // True when a member marked exactly for this version has a non-default value, i.e. the data needs at least this version.
    public bool EntriesUseMembersOfThisVersion()
    {
        foreach (var entry in EntriesToHash())
        {
            if (entry == null)
                continue;
            foreach (var member in ReflectionHelper.GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(entry.GetType()))
            {
                var attribute = ReflectionHelper.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(member, typeof(IncludeInGenericSignatureAttribute), true)
                    .OfType<IncludeInGenericSignatureAttribute>().FirstOrDefault();
                if (attribute == null || attribute.EffectiveVersion != Version || IsSignatureMember(member.Name))
                    continue;
                var value = member is PropertyInfo p ? p.GetValue(entry) : ((FieldInfo)member).GetValue(entry);
                if (!IsDefaultValue(value))
                    return true;
            }
        }
        return false;
    }

    public int CompareTo(object obj) => obj is IInfoSignature other ? Version.CompareTo(other.Version) : 1;

    public override string ToString() => "GenericInfoSignatureV" + Version;
}
