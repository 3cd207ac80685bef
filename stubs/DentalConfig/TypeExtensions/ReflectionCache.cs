// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.ReflectionCache.
using System.Collections.Concurrent;
using System.Reflection;

namespace DentalConfig.TypeExtensions;

// Caches reflection look-ups per type, name and binding flags; safe to share between threads.
public partial class ReflectionCache
{
    private readonly ConcurrentDictionary<(Type, BindingFlags), PropertyInfo[]> _properties = new ConcurrentDictionary<(Type, BindingFlags), PropertyInfo[]>();
    private readonly ConcurrentDictionary<(Type, BindingFlags), FieldInfo[]> _fields = new ConcurrentDictionary<(Type, BindingFlags), FieldInfo[]>();
    private readonly ConcurrentDictionary<(Type, string, BindingFlags), PropertyInfo> _property = new ConcurrentDictionary<(Type, string, BindingFlags), PropertyInfo>();
    private readonly ConcurrentDictionary<(Type, string, BindingFlags), FieldInfo> _field = new ConcurrentDictionary<(Type, string, BindingFlags), FieldInfo>();
    private readonly ConcurrentDictionary<(Type, string, BindingFlags), MethodInfo> _method = new ConcurrentDictionary<(Type, string, BindingFlags), MethodInfo>();

    public PropertyInfo[] GetProperties(Type type, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
        => _properties.GetOrAdd((type, flags), k => k.Item1.GetProperties(k.Item2));

    public FieldInfo[] GetFields(Type type, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
        => _fields.GetOrAdd((type, flags), k => k.Item1.GetFields(k.Item2));

    // Null when there is none; for overloaded names, the overload declared on the most derived type is taken.
    public PropertyInfo GetProperty(Type type, string name, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        if (type == null || name == null)
            return null;
        return _property.GetOrAdd((type, name, flags), k => GetProperties(k.Item1, k.Item3).Where(p => p.Name == k.Item2 && p.GetIndexParameters().Length == 0)
            .OrderBy(p => Depth(k.Item1, p.DeclaringType)).FirstOrDefault());
    }

    public MethodInfo GetMethod(Type type, string name, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        if (type == null || name == null)
            return null;
        return _method.GetOrAdd((type, name, flags), k => k.Item1.GetMethods(k.Item3).Where(m => m.Name == k.Item2)
            .OrderBy(m => Depth(k.Item1, m.DeclaringType)).FirstOrDefault());
    }

    private static int Depth(Type type, Type declaringType)
    {
        int depth = 0;
        for (var t = type; t != null && t != declaringType; t = t.BaseType)
            depth++;
        return depth;
    }
}
