namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Enumerates all possible types of objects which can have related attachments.
    /// </summary>
    public enum RelatableObjectType
    {
        Customer,
        CustomerContact
    }

    /// <summary>
    /// Implementers report which attachment owner type they are.
    /// </summary>
    public interface IRelatableObject
    {
        RelatableObjectType RelatableObjectType { get; }
    }
}
