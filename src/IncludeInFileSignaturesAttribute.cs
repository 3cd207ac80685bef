/*
 * Collects file names for a library entry's file signature from the string members marked with
 * IncludeInFileSignaturesAttribute, optionally skipping members marked as non-physical. It then
 * recurses into child entries and removes duplicates, keeping the first occurrence.
 */
using DentalConfig;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvreNor
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class IncludeInFileSignaturesAttribute : Attribute
    {
        /// <summary>
        /// Null sorts after every explicit order, since it is read as int.MaxValue.
        /// </summary>
        public int? OverrideSortOrder { get; private set; }

        public IncludeInFileSignaturesAttribute() { }

        public IncludeInFileSignaturesAttribute(int overrrideSortOrder)
        {
            OverrideSortOrder = overrrideSortOrder;
        }

        public static List<string> FilenamesToIncludeInFileSignaturesRecursive(IImplantLibraryEntry entry, bool ignoreNonPhysical = false)
        {
            var result = new List<string>();

            var memberList = new List<MemberInfo>(ReflectionHelper.GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(entry.GetType()));

            Func<MemberInfo, bool> keepMemberFunction = (f) => (!ignoreNonPhysical || !ReflectionHelper.IsDefined_Attribute_WithCacheForSlowReflectionPerformanceReasons(f, typeof(IsNonPhysicalPartAttribute), true)) && ReflectionHelper.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(f, typeof(IncludeInFileSignaturesAttribute), true).Any();

            //remove members that don't match the condition.
            memberList.RemoveAll(m => !keepMemberFunction(m));

            // OrderBy is stable, so members with the same order, or with none, keep the order
            // returned by the reflection helper.
            foreach (MemberInfo info in memberList.OrderBy(o => (ReflectionHelper.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(o, typeof(IncludeInFileSignaturesAttribute), true).First() as IncludeInFileSignaturesAttribute).OverrideSortOrder ?? int.MaxValue).ToList())
            {
                object objData = null;
                if (info is FieldInfo)
                {
                    FieldInfo fi = info as FieldInfo;

                    if (fi != null)
                    {
                        objData = fi.GetValue(entry);
                    }
                }
                else if (info is PropertyInfo)
                {
                    PropertyInfo pi = info as PropertyInfo;

                    if (pi != null)
                    {
                        objData = pi.GetValue(entry, null);
                    }
                }

                if (objData is string)
                {
                    string str = objData as string;

                    // Null or empty strings are skipped, so unset file names leave no entry.
                    if (!string.IsNullOrEmpty(str))
                    {
                        result.Add(str);
                    }
                }
                else if (objData != null)
                {
                    // Every marked member that holds a value must be a string; any other non-null
                    // value stops the whole collection.
                    throw new NotSupportedException("Only string members can be included in file signatures.");
                }
            }
            if (entry.HasChilds)
            {
                foreach (IImplantLibraryEntry child in entry.Childs)
                {
                    result.AddRange(FilenamesToIncludeInFileSignaturesRecursive(child, ignoreNonPhysical));
                }
            }
            // The parent's names come before its children's; for ["a.stl","b.stl"] plus a child's
            // ["a.stl"] the result is ["a.stl","b.stl"].
            return result.Distinct().ToList();
        }
    }
}
