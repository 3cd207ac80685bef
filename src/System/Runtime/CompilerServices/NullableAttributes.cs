#nullable enable

#pragma warning disable CA1018 // Mark attributes with AttributeUsageAttribute
#pragma warning disable CA1019 // Define accessors for attribute arguments
#pragma warning disable CA1813 // Avoid unsealed attributes. If this type is inherited in the future, 'InheritsFromAttributeDirectlyCheck.IsDirectlyExtendingForSubAttributeType' should be updated.
#pragma warning disable SA1201 // Elements should appear in the correct order
#pragma warning disable SA1402 // File may only contain a single type:

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Property |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Internally created whenever annotation metadata refers to a single value,
        /// such as <c>[Nullable(0)]</c> (oblivious), <c>[Nullable(1)]</c> (non-nullable reference),
        /// or <c>[Nullable(2)]</c> (nullable reference).
        /// </summary>
        public NullableAttribute(byte value)
        {
            // A single byte applies to the whole type: 0 means oblivious, 1 not null and 2
            // nullable.
            NullableFlags = new[] { value };
        }

        /// <summary>
        /// Internally created whenever annotation metadata refers to multiple references.
        ///
        /// For example, <c>[Nullable(new byte[] { 1, 0, 1 })]</c> for <code>void M(string x, string? y, string z)</code>.
        ///
        /// Can also be used manually as a shorthand.
        ///
        /// For example, the same annotation can be written as either <c>async IAsyncEnumerable&lt;(int A, int B)?&gt;</c>
        /// or as <c>[Nullable(new byte[] { 2, 1, 2, 0, 0 })] async IAsyncEnumerable&lt;(int, int)&gt;</c>.
        /// </summary>
        public NullableAttribute(byte[] value)
        {
            // One byte per type reference in declaration order. The array is stored without a
            // copy.
            NullableFlags = value;
        }
    }
}
