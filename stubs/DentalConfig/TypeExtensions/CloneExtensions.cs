// Stand-in for the maker's DentalConfig assembly: deep copy by reflection (extension methods of DentalConfig.TypeExtensions).
using System.Collections;
using System.Reflection;

namespace DentalConfig.TypeExtensions;

public static partial class CloneExtensions
{
    // Copies the public settable properties and public fields of obj into a new instance (parameterless constructor),
    // deep-copying lists, arrays, ICloneableDeep members and other reference types the same way; strings, value types,
    // types without parameterless constructor and delegates are shared. Members named in excludedMembers are not copied.
    public static object CloneDeepByReflection(this object obj, ReflectionCache rcache = null, IEnumerable<string> excludedMembers = null)
    {
        if (obj == null)
            return null;
        rcache ??= new ReflectionCache();
        var excluded = excludedMembers == null ? new HashSet<string>() : new HashSet<string>(excludedMembers);
        return CloneObject(obj, rcache, excluded, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
    }

    // Assigns the instance fields (any visibility, also those of base classes) of source to target, sharing references; only
    // fields declared in a type both objects are, and that acceptField accepts (all when null); readonly fields are skipped.
    public static void CopyFieldsFromObjectByReflectionShallow(this object target, object source, Func<FieldInfo, bool> acceptField = null)
    {
        if (target == null || source == null)
            return;
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            if (!type.IsInstanceOfType(source))
                continue;
            foreach (var field in type.GetFields(flags))
            {
                if (field.IsInitOnly || field.IsLiteral || (acceptField != null && !acceptField(field)))
                    continue;
                field.SetValue(target, field.GetValue(source));
            }
        }
    }

    private static object CloneValue(object value, ReflectionCache rcache, Dictionary<object, object> done)
    {
        if (value == null)
            return null;
        var type = value.GetType();
        if (type.IsValueType || value is string || value is Type || value is Delegate || value is MemberInfo)
            return value;
        if (done.TryGetValue(value, out var existing))
            return existing;
        if (value is ICloneableDeep cloneable)
            return done[value] = cloneable.CloneDeep(rcache);
        if (value is Array array)
        {
            var copy = (Array)array.Clone();
            done[value] = copy;
            for (int i = 0; i < copy.Length; i++)
                copy.SetValue(CloneValue(array.GetValue(i), rcache, done), i);
            return copy;
        }
        return CloneObject(value, rcache, new HashSet<string>(), done, false);
    }

    private static object CloneObject(object obj, ReflectionCache rcache, HashSet<string> excluded, Dictionary<object, object> done, bool isRoot)
    {
        var type = obj.GetType();
        if (type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) == null)
            return obj;
        var clone = Activator.CreateInstance(type, true);
        done[obj] = clone;
        if (obj is IList list && clone is IList cloneList)
        {
            if (cloneList.IsFixedSize || cloneList.IsReadOnly)
                return obj;
            foreach (var item in list)
                cloneList.Add(CloneValue(item, rcache, done));
        }
        else if (obj is IDictionary dictionary && clone is IDictionary cloneDictionary)
        {
            foreach (DictionaryEntry entry in dictionary)
                cloneDictionary[entry.Key] = CloneValue(entry.Value, rcache, done);
        }
        foreach (var field in rcache.GetFields(type, BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.IsInitOnly || field.IsLiteral || excluded.Contains(field.Name))
                continue;
            field.SetValue(clone, CloneValue(field.GetValue(obj), rcache, done));
        }
        foreach (var property in rcache.GetProperties(type, BindingFlags.Public | BindingFlags.Instance))
        {
            if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || excluded.Contains(property.Name))
                continue;
            if (property.GetSetMethod() == null || property.GetGetMethod() == null)
                continue;
            property.SetValue(clone, CloneValue(property.GetValue(obj), rcache, done));
        }
        return clone;
    }

    private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
        public new bool Equals(object x, object y) => ReferenceEquals(x, y);
        public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }
}
