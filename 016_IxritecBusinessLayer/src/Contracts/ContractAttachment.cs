/*
 * Represents one file attached to a contract. It can be loaded from the ContractAttachment table
 * by contract id and attachment id, or built in memory from a display name and a stored blob file
 * name. The loading constructor runs a single-row query against the current DatabaseContext and
 * copies the three columns into the properties. A missing row throws RecordNotFoundException, so
 * the caller never gets an empty object.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Contracts
{
    public class ContractAttachment
    {
        private const string ContractAttachmentStatement = @"
         select ContractAttachment.CA_ID as ContractAttachmentInternalId,
                ContractAttachment.CA_FileName as FileName,
                ContractAttachment.CA_StorageFileName as BlobFileName
         from ContractAttachment
         where ContractAttachment.CNT_ID = @contractId
           and ContractAttachment.CA_ID = @caId";

        /// <summary>
        /// Both ids take part in the where clause, so an attachment id that belongs to a different
        /// contract is treated as not found.
        /// </summary>
        internal ContractAttachment(int contractInternalId, int contractAttachmentInternalId)
        {
            Infrastructure.Database.DbWrappers.Database database = DatabaseContext.Current.Database;
            // Assigned before the query; FillFieldsFromDataReader then overwrites it with the id
            // read from the row.
            ContractAttachmentInternalId = contractAttachmentInternalId;

            using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(ContractAttachmentStatement, true, 
                new []
                {
                    new DbIntParameter("contractId", contractInternalId),
                    new DbIntParameter("caId", contractAttachmentInternalId)
                }))
            {
                // A null row means no attachment matched both ids.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        internal ContractAttachment(string name, string blobFileName)
        {
            FileName = name;
            BlobFileName = blobFileName;
        }

        /// <summary>
        /// Null for attachments built from a name and blob name until code inside the assembly
        /// assigns it.
        /// </summary>
        public int? ContractAttachmentInternalId { get; internal set; }

        public string FileName { get; private set; }
        public string BlobFileName { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // GetValueOrDefault turns a null id column into 0, so after a database load this
            // property is never null.
            ContractAttachmentInternalId = dataReaderRow.GetIntValue("ContractAttachmentInternalId").GetValueOrDefault();
            FileName = dataReaderRow.GetStringValue("FileName");
            BlobFileName = dataReaderRow.GetStringValue("BlobFileName");
        }
    }
}
