using System;
using System.Linq;
using System.Reflection;

namespace EvreNor {
    /// <summary>
    /// Place ProcessorTypeMightNotExistInOlderVersions as attribute for a class which is a ProcessorType 
    /// starting with v. 2.6.1 for better history management after updates that restore backups.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ProcessorTypeMightNotExistInOlderVersions : System.Attribute {
        public static bool? GetForProcessor(Type processorType) {
            var attributes = processorType.GetCustomAttributes(typeof(ProcessorTypeMightNotExistInOlderVersions), inherit: true);
            // GetCustomAttributes returns an empty array rather than null, so this line never
            // decides the result; the attribute lookup below does.
            if (attributes == null) return false; // no attribute at all, no issue.

            // If the attribute has been explicitly set, then we return it:
            ProcessorTypeMightNotExistInOlderVersions explicitAttribute = attributes.Select(a => a as ProcessorTypeMightNotExistInOlderVersions).FirstOrDefault(a => a != null);
            // True means the processor type is marked as possibly absent from older versions.
            if (explicitAttribute != null) {
                return true;
            }

            // If it was not explicitly set, we take a fallback, checking if the Processor Type is known in that older version Release 2 (with missing attributes).
            // If it is known, it must be safe in all older, it is false. Else, it is null, because I don't know the issue.
            if (ProcessorTypeVersionHistory.ProcessorTypeNamesKnownInRelease2.Contains(processorType.FullName)) {
                return false;
            } else {
                return null;
            }
        }
    }
}
