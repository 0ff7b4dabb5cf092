namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates a particular value of a nullable reference type.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of <see cref="NullableAttribute"/>.
        /// </summary>
        /// <param name="value">The value indicating which reference type nullability was used.</param>
        public NullableAttribute(Byte value)
        {
            // A single byte is wrapped in a one-element array, so readers always handle one shape.
            NullableFlags = new[] { value };
            // Use a byte array to always be compliant with the CLS.
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NullableAttribute"/>.
        /// </summary>
        /// <param name="value">The value for each nullable reference type of a member used to set metadata of it.</param>
        public NullableAttribute(Byte[] value)
        {
            // The array is stored as given; one byte per nullable position.
            NullableFlags = value;
        }
    }
}
