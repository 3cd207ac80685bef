namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Records the default nullable context (specified by the <c>#nullable</c> directive or
    /// by compiler settings) for a method or type.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Struct |
        AttributeTargets.Class |
        AttributeTargets.Delegate |
        AttributeTargets.Method |
        AttributeTargets.Interface,
        AllowMultiple = false,
        Inherited = false
    )]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        /// <summary>
        /// The default nullable state for members that carry no NullableAttribute of their own.
        /// </summary>
        public NullableContextAttribute(byte value)
        {
            Flag = value;
        }
    }
}
