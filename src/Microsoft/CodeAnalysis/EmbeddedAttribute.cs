/*
 * Marker attribute with no members. The C# compiler treats types carrying
 * Microsoft.CodeAnalysis.EmbeddedAttribute as local to their assembly, and EditorBrowsable(Never)
 * keeps it out of code completion.
 */
using System.ComponentModel;

#nullable enable

#pragma warning disable CA1018 // Mark attributes with AttributeUsageAttribute
#pragma warning disable CA1019 // Define accessors for attribute arguments
#pragma warning disable CA1813 // Avoid unsealed attributes. If this type is inherited in the future, 'InheritsFromAttributeDirectlyCheck.IsDirectlyExtendingForSubAttributeType' should be updated.
#pragma warning disable SA1201 // Elements should appear in the correct order
#pragma warning disable SA1402 // File may only contain a single type:

namespace Microsoft.CodeAnalysis
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
