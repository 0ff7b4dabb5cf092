namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    /// <summary>
    /// Names of the root elements of the order configuration and customization documents.
    /// </summary>
    internal enum EConfigurationAndCustomization
    {
        Configuration,
        Customization
    }
}
