namespace Ixritec.BusinessLayer.Attachments
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Attachments;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
    using Ixritec.BusinessLayer.Products;
    using Ixritec.BusinessLayer.Tasks;
    using Ixritec.BusinessLayer.Users;

    /// <summary>
    /// Provides an access to acrossel properties of the attachment.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// The SQL statement.
        /// </summary>
        private const string SqlStatement =
        @"
         select DocLib.DL_ID as AttachmentInternalId,
                DocLib.DL_Name as Name,
                DocLib.DL_RealID as Id,
                DocLib.DL_Keywords as Keywords,
                DocLib.DL_Note as Note,
                DocLib.DL_StorageFileName as FileName
         from DocLib
         where DocLib.DL_ID = @attachmentInternalId";

        /// <summary>
        /// Initializes a new instance of the <see cref="Attachment"/> class.
        /// </summary>
        internal Attachment(int attachmentInternalId)
        {
            // The query filters on the primary key, so at most one row is expected; the boolean
            // argument's meaning is defined by ExecuteQueryTopOne and is passed as true here.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                SqlStatement,
                true,
                new DbIntParameter("@attachmentInternalId", attachmentInternalId)))
            {
                // A null row means no DocLib record has this internal id; the constructor throws
                // rather than returning a half-filled object, so callers never see an Attachment
                // without a backing row.
                if (dataReaderRow == null)
                {
                    // Callers loading by id must be ready for this exception when the record was
                    // removed or the id is wrong.
                    throw new RecordNotFoundException();
                }

                // Fields are read while the reader row is still open; moving this call outside the
                // using block would read from a disposed row.
                this.FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Gets attachment internal primarz key.
        /// </summary>
        public int AttachmentInternalId { get; internal set; }

        /// <summary>
        /// Gets attachment real name.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets attachment file name.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets attachment real ID.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets attachment keywords.
        /// </summary>
        public string Keywords { get; internal set; }

        /// <summary>
        /// Gets attachment note.
        /// </summary>
        public string Note { get; internal set; }

        /// <summary>
        /// Fills the acrossel properties from data reader.
        /// </summary>
        /// <param name="readerRow">The reader row.</param>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A null key falls back to 0 via GetValueOrDefault, although the where clause on DL_ID
            // makes a null key unlikely for a returned row.
            this.AttachmentInternalId = readerRow.GetIntValue("AttachmentInternalId").GetValueOrDefault();
            // Each string column is read by the alias given in SqlStatement; renaming an alias
            // there without changing it here breaks the mapping.
            this.Name = readerRow.GetStringValue("Name", true);
            this.Id = readerRow.GetStringValue("Id", true);
            this.Keywords = readerRow.GetStringValue("Keywords", true);
            this.Note = readerRow.GetStringValue("Note", true);
            // FileName comes from DL_StorageFileName and has a private setter, so unlike the other
            // properties it can only be set by this class.
            this.FileName = readerRow.GetStringValue("FileName", true);
        }
    }
}
