namespace Ixritec.BusinessLayer.Attachments
{
    internal enum AttachmentReference
    {
        /// <summary>
        /// This is the attachment reference value for Products.
        /// </summary>
        Product = 3,
        Task = 13
    }
}
