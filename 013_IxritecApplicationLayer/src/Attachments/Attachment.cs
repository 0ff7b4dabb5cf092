namespace Ixritec.ApplicationLayer.Attachments
{
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Infrastructure.Blobs;

    /// <summary>
    /// The attachment.
    /// </summary>
    public class Attachment : AttachmentBase
    {
        /// <summary>
        /// The _attachment.
        /// </summary>
        private readonly BusinessLayer.Attachments.Attachment _attachment;

        /// <summary>
        /// Initializes a new instance of the <see cref="Attachment"/> class.
        /// </summary>
        /// <param name="attachment">
        /// The attachment.
        /// </param>
        internal Attachment(BusinessLayer.Attachments.Attachment attachment)
        {
            // The business attachment is held, not copied, so name, id, keywords and note always
            // reflect its current values.
            this._attachment = attachment;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public override string Name => this._attachment.Name;

        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Id => this._attachment.Id;
        
        /// <summary>
        /// Key words
        /// </summary>
        public string Keywords => this._attachment.Keywords;

        /// <summary>
        /// Note to the attachment
        /// </summary>
        public string Note => this._attachment.Note;

        /// <summary>
        /// The get attachment file async.
        /// </summary>
        /// <param name="loadData">
        /// The load data.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public override async Task<BlobFile> GetAttachmentFileAsync(bool loadData = true)
        {
            // The stored file is located by FileName, not by Name; the type shown comes from Name,
            // so the two can disagree.
            return await BlobFile.LoadExistingFileAsync(this._attachment.FileName, loadData);
        }
    }
}
