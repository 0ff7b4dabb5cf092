namespace Ixritec.ApplicationLayer.Attachments
{
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Attachments.Data;
    using Ixritec.ApplicationLayer.Infrastructure.Blobs;

    /// <summary>
    /// The attachment base.
    /// </summary>
    public abstract class AttachmentBase
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public AttachmentType Type
        {
            // Returns Unknown when Name is null or has no recognised extension, so callers need no
            // null check.
            get
            {
                var fileNameToAttachmentTypeConverter = new FileNameToAttachmentTypeConverter();
                // A new converter is built on every read; the type is recomputed from Name each
                // time and is never cached.
                return fileNameToAttachmentTypeConverter.GetAttachmentType(this.Name);
            }
        }

        /// <summary>
        /// The get attachment file async.
        /// </summary>
        /// <param name="loadData">
        /// The load data.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public abstract Task<BlobFile> GetAttachmentFileAsync(bool loadData = true);
    }
}
