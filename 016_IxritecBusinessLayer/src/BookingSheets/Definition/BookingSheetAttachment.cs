/*
 * Loads one attachment of a booking sheet from the BookingSheetAttachment table and exposes its
 * id, name and stored file name. The internal constructor runs a single-row query keyed on both
 * the sheet and the attachment id, then copies the row's columns into the properties.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class BookingSheetAttachment
    {
        /// <summary>
        /// The column aliases must match the names FillFieldsFromDataReader reads. Filtering on
        /// both ids means an attachment id that belongs to a different booking sheet returns no
        /// row.
        /// </summary>
        private const string BookingSheetAttachmentStatement = @"
         select BookingSheetAttachment.BSA_ID as BookingSheetAttachmentInternalId,
                BookingSheetAttachment.BSA_Name as Name,
                BookingSheetAttachment.BSA_StorageFileName as FileName
           from BookingSheetAttachment
         where  BookingSheetAttachment.BS_ID = @bookingSheetId
            and BookingSheetAttachment.BSA_ID = @bookingSheetAttachmentId";
        internal BookingSheetAttachment(BookingSheetDefinition bookingSheetDefinition , int bookingSheetAttachmentId)
        {
            using(var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetAttachmentStatement,true,
               new DbIntParameter("bookingSheetId", bookingSheetDefinition.BookingSheetDefinitionInternalId),
               new DbIntParameter("bookingSheetAttachmentId", bookingSheetAttachmentId)))
            {
                // A missing row ends construction with an exception, so no half-filled attachment
                // is ever returned.
                if (row == null)
                    throw new RecordNotFoundException();

                // Fields are copied while the row is still inside the using block, before it is
                // disposed.
                FillFieldsFromDataReader(row);
            }
        }

        public int BookingSheetAttachmentInternalId { get; internal set; }

        public string Name { get; internal set; }

        public string FileName { get; internal set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id from the reader becomes 0 through GetValueOrDefault.
            BookingSheetAttachmentInternalId = dataReaderRow.GetIntValue("BookingSheetAttachmentInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            FileName = dataReaderRow.GetStringValue("FileName", true);

        }
    }
}
