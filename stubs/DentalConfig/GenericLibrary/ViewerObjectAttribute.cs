// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ViewerObjectAttribute.
using System.Collections;
using System.Reflection;
using DentalConfig.Utils;

namespace DentalConfig.GenericLibrary;

// Marks a member that names a mesh file loaded as a viewer object.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class ViewerObjectAttribute : Attribute
{
    public ViewerObjectAttribute()
    {
    }

    public ViewerObjectAttribute(string viewerObjectName)
    {
        ViewerObjectName = viewerObjectName;
    }

    public string ViewerObjectName { get; }

    // File names held by members with this attribute (or a derived one), also in members of nested objects whose type is walked by
    // the generic signature, and, with traverseListEntries, in the items of lists. Members of nested objects that are null are
    // looked up on their type's defaults when includeValuesWithNullInstance is set, so their default file names count too.
    public static List<string> FilenamesForViewerObjectsRecursive(object entry, bool traverseListEntries, bool includeValuesWithNullInstance)
    {
        var result = new List<string>();
        Collect(entry, entry?.GetType(), traverseListEntries, includeValuesWithNullInstance, result, 0);
        return result;
    }

    private static void Collect(object instance, Type type, bool traverseListEntries, bool includeValuesWithNullInstance, List<string> result, int depth)
    {
        if (type == null || depth > 16)
            return;
        if (instance == null)
        {
            if (!includeValuesWithNullInstance || type.IsAbstract || type.IsInterface || type.GetConstructor(Type.EmptyTypes) == null)
                return;
            instance = Activator.CreateInstance(type);
        }
        foreach (var member in ReflectionHelper.GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(type))
        {
            var memberType = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
            object value;
            try
            {
                value = member is PropertyInfo pi ? pi.GetValue(instance) : ((FieldInfo)member).GetValue(instance);
            }
            catch (TargetInvocationException)
            {
                continue;
            }
            if (ReflectionHelper.IsDefined_Attribute_WithCacheForSlowReflectionPerformanceReasons(member, typeof(ViewerObjectAttribute), true))
            {
                if (value is string filename && !string.IsNullOrEmpty(filename))
                    result.Add(filename);
                else if (value is IEnumerable<string> filenames)
                    result.AddRange(filenames.Where(f => !string.IsNullOrEmpty(f)));
                continue;
            }
            if (typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(memberType))
            {
                Collect(value, value?.GetType() ?? memberType, traverseListEntries, includeValuesWithNullInstance, result, depth + 1);
            }
            else if (traverseListEntries && value is IEnumerable list && !(value is string))
            {
                foreach (var item in list)
                    if (item is IEvaluateClassMembersByGenericInfoSignature)
                        Collect(item, item.GetType(), traverseListEntries, includeValuesWithNullInstance, result, depth + 1);
            }
        }
    }
}
