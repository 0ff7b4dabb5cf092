namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates that a type or member is read-only.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
