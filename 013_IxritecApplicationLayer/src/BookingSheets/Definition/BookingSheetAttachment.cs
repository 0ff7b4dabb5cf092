/*
 * Adapts a business-layer booking sheet attachment to the application layer's AttachmentBase. The
 * name is read straight from the wrapped object, and the file is fetched by passing the wrapped
 * object's file name and the loadData flag to BlobFile.LoadExistingFileAsync.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class BookingSheetAttachment : AttachmentBase
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetAttachment _bookingSheetAttachment;

        internal BookingSheetAttachment(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetAttachment bookingSheetAttachment)
        {
            _bookingSheetAttachment = bookingSheetAttachment;
        }

        public override async Task<BlobFile> GetAttachmentFileAsync(bool loadData = true)
        {
            return await BlobFile.LoadExistingFileAsync(_bookingSheetAttachment.FileName, loadData);
        }

        public override string Name => _bookingSheetAttachment.Name;
    }
}
