/*
 * Represents the attachments of a single booking sheet on top of BusinessObjectCollection, keyed
 * by BSA_ID in the BookingSheetAttachment table. The base receives a condition restricting rows to
 * this sheet's id. Lookups by id or by index go through the base methods, and the Load override
 * below builds each attachment.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class BookingSheetAttachmentCollection : BusinessObjectCollection<int, BookingSheetAttachment>
    {
        /// <summary>
        /// The fragment begins with "and", so it must follow an existing where condition in the
        /// statement it joins.
        /// </summary>
        private const string BookingSheetAttachmentStatement = @"
         and BookingSheetAttachment.BS_ID = @bookingSheetId";

        /// <summary>
        /// Kept so that Load can pass the same sheet to each attachment's constructor.
        /// </summary>
        private readonly BookingSheetDefinition _bookingSheet;

        internal BookingSheetAttachmentCollection(BookingSheetDefinition bookingSheet) : base("BSA_ID", "BookingSheetAttachment",  BookingSheetAttachmentStatement, new DbIntParameter("bookingSheetId", bookingSheet.BookingSheetDefinitionInternalId))
        {
            _bookingSheet = bookingSheet;
        }

        public BookingSheetAttachment GetBookingSheetAttachment(int bookingSheetAttachmentInternalId)
        {
            return GetObjectByInternalId(bookingSheetAttachmentInternalId);
        }

        public BookingSheetAttachment GetBookingSheetAttachmentAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override BookingSheetAttachment Load(int bookingSheetAttachmentInternalId)
        {
            // The constructor re-queries by sheet and id and throws RecordNotFoundException when
            // the id is not one of this sheet's attachments.
            return new BookingSheetAttachment(_bookingSheet,bookingSheetAttachmentInternalId);
        }
    }
}
