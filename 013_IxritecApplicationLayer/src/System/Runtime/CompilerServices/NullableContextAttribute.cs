namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates a particular byte value of nullable reference types to be used.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Delegate |
        AttributeTargets.Interface |
        AttributeTargets.Method |
        AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of <see cref="NullableContextAttribute"/>.
        /// </summary>
        /// <param name="value">The <see cref="Byte"/> flag value indicating nullability
        /// that should be used for members that do not have <see cref="NullableAttribute"/>.</param>
        public NullableContextAttribute(Byte value)
        {
            // Members without their own NullableAttribute use this flag.
            Flag = value;
        }
    }
}
