// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ReflectionHelper.
using System.Collections.Concurrent;
using System.Reflection;

namespace DentalConfig.Utils;

// Reflection look-ups that are slow on their own, cached per member and type.
public static partial class ReflectionHelper
{
    private static readonly ConcurrentDictionary<(MemberInfo, Type, bool), object[]> _attributes = new ConcurrentDictionary<(MemberInfo, Type, bool), object[]>();
    private static readonly ConcurrentDictionary<Type, List<MemberInfo>> _membersByName = new ConcurrentDictionary<Type, List<MemberInfo>>();

    public static object[] GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(MemberInfo member, Type attributeType, bool inherit)
    {
        if (member == null)
            return new object[0];
        attributeType ??= typeof(Attribute);
        return _attributes.GetOrAdd((member, attributeType, inherit), k => Attribute.GetCustomAttributes(k.Item1, k.Item2, k.Item3).Cast<object>().ToArray());
    }

    public static bool IsDefined_Attribute_WithCacheForSlowReflectionPerformanceReasons(MemberInfo member, Type attributeType, bool inherit)
        => GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(member, attributeType, inherit).Length > 0;

    // Public instance properties (without indexers) and fields, ordered by name (ordinal); a name hidden by a derived member appears once.
    public static List<MemberInfo> GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(Type type)
    {
        if (type == null)
            return new List<MemberInfo>();
        return _membersByName.GetOrAdd(type, t =>
        {
            var members = new Dictionary<string, MemberInfo>();
            for (var current = t; current != null; current = current.BaseType)
            {
                foreach (var property in current.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (IsReadableHere(property) && !members.ContainsKey(property.Name))
                        members[property.Name] = property;
                foreach (var field in current.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (!members.ContainsKey(field.Name))
                        members[field.Name] = field;
            }
            foreach (var property in t.GetInterfaces().SelectMany(i => i.GetProperties()))
                if (property.GetIndexParameters().Length == 0 && !members.ContainsKey(property.Name) && t.IsInterface)
                    members[property.Name] = property;
            return members.Values.OrderBy(m => m.Name, StringComparer.Ordinal).ToList();
        });
    }

    // A property whose type this runtime cannot load (WPF types on Mono) can't be read, so it is left out.
    private static bool IsReadableHere(PropertyInfo property)
    {
        try
        {
            return property.GetIndexParameters().Length == 0 && property.CanRead && property.PropertyType != null;
        }
        catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
        {
            return false;
        }
    }
}
