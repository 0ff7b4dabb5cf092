/*
 * Loads one sales folder document row by its internal id when constructed and copies the columns
 * into properties that outside code can only read. Two lookups wait until first use: the user who
 * added the document and the label nodes collection for it. A missing row makes the constructor
 * throw. Whether the document is a web link or a file is derived from the loaded Url. Recording
 * that a user opened the document is handed to the repository.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesFolder.Repository;
using Ixritec.BusinessLayer.Users;
using System;


namespace Ixritec.BusinessLayer.SalesFolder
{
      public class SalesFolderDocument
      {
            private const string SalesFolderDocumentStatement = @"
         select SalesFolderDocument.SFD_ID as SalesFolderDocumentInternalId,
                SalesFolderDocument.SFD_Description as Description,
                SalesFolderDocument.SFD_FileName as FileName,
                SalesFolderDocument.SFD_FileUpdated as Updated,
                SalesFolderDocument.SFD_FileCreated as Created,
                SalesFolderDocument.SFD_Size as Size,
                SalesFolderDocument.SFD_Thumbnail_StorageFileName as Thumbnail,
                SalesFolderDocument.SFD_ValidFrom as ValidFrom,
                SalesFolderDocument.SFD_ValidTill as ValidTill,
                SalesFolderDocument.SFD_AddedByUser as AddedByUserInternalId,
                SalesFolderDocument.SFD_IntType as Type,
                SalesFolderDocument.SFD_Url as Url
           from SalesFolderDocument
          where SalesFolderDocument.SFD_ID = @SalesFolderId";


            /// <summary>
            /// Not readonly because it is assigned in FillFieldsFromDataReader rather than directly
            /// in the constructor, which readonly would not allow.
            /// </summary>
            private Lazy<User> _addedByUser;

            private readonly Lazy<SalesFolderLabelNodeCollection> _salesFolderLabelNodeCollection;
            private readonly SalesFolderDocumentTypeConverter _salesFolderDocumentTypeConverter;
            private readonly SalesFolderDocumentRepository _salesFolderDocumentRepository;

            internal SalesFolderDocument(int salesFolderDocumentInternalId)
            {
                  var database = DatabaseContext.Current.Database;
                  // The converter has to exist before FillFieldsFromDataReader runs, because that
                  // method uses it to turn the Type column into a SalesFolderDocumentType;
                  // creating it after the query would hit a null reference.
                  _salesFolderDocumentTypeConverter = new SalesFolderDocumentTypeConverter();
                  _salesFolderDocumentRepository = new SalesFolderDocumentRepository();

                  using (var dataReaderRow = database.ExecuteQueryTopOne(SalesFolderDocumentStatement, true,
                             new DbIntParameter("SalesFolderId", salesFolderDocumentInternalId)))
                  {
                        // No matching row means the id does not exist, so construction fails
                        // instead of producing an empty object.
                        if (dataReaderRow == null)
                        {
                              throw new RecordNotFoundException();
                        }
                        FillFieldsFromDataReader(dataReaderRow);
                  }

                  // Receives this object so the collection belongs to this document; it is built
                  // only when SalesFolderLabelNodes is first read, and the same instance is
                  // returned afterwards.
                  _salesFolderLabelNodeCollection =
                          new Lazy<SalesFolderLabelNodeCollection>(() => new SalesFolderLabelNodeCollection(this));
            }

            public Int32 SalesFolderDocumentInternalId { get; internal set; }
            public String Description { get; internal set; }
            public String FileName { get; internal set; }
            public DateTime Updated { get; internal set; }
            public DateTime? Created { get; private set; }
            public Int32 Size { get; internal set; }
            public String ThumbnailName { get; internal set; }
            public DateTime? ValidFrom { get; internal set; }
            public DateTime? ValidTill { get; internal set; }
            public User AddedBy
            {
                  // Null when the row had no AddedByUserInternalId; otherwise a User built on
                  // first access and reused.
                  get { return _addedByUser.Value; }
            }

            public SalesFolderLabelNodeCollection SalesFolderLabelNodes
            {
                  get { return _salesFolderLabelNodeCollection.Value; }
            }

            public SalesFolderDocumentType Type { get; private set; }

            public SalesFolderDocumentDataType DataType { get; private set; }
            public string Url { get; private set; }

            public void MarkAsOpenedByUser(User user)
            {
                  _salesFolderDocumentRepository.MarkSalesFolderDocumentAsOpened(this, user);
            }

            private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
            {
                  // A null id, date or size falls back to the type default: 0 for the id and Size,
                  // DateTime.MinValue for Updated, while Created and the validity dates keep null.
                  SalesFolderDocumentInternalId = dataReaderRow.GetIntValue("SalesFolderDocumentInternalId").GetValueOrDefault();
                  Description = dataReaderRow.GetStringValue("Description", true);
                  FileName = dataReaderRow.GetStringValue("FileName", true);
                  Updated = dataReaderRow.GetDateTimeValue("Updated").GetValueOrDefault();
                  Created = dataReaderRow.GetDateTimeValue("Created");
                  Size = dataReaderRow.GetIntValue("Size").GetValueOrDefault();
                  ThumbnailName = dataReaderRow.GetStringValue("Thumbnail", true);
                  ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
                  ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
                  Type = _salesFolderDocumentTypeConverter.FromString(dataReaderRow.GetStringValue("Type", true));
                  Url = dataReaderRow.GetStringValue("Url", true);

                  // Any Url with a non-whitespace character marks a web link; null, empty or
                  // whitespace such as "  " marks a file.
                  DataType = !string.IsNullOrWhiteSpace(Url) ? SalesFolderDocumentDataType.WebLink : SalesFolderDocumentDataType.File;

                  // Only the id is read now; the User is constructed inside the Lazy, so no user
                  // lookup happens unless AddedBy is read.
                  var addedByUserInternalId = dataReaderRow.GetIntValue("AddedByUserInternalId");
                  _addedByUser = new Lazy<User>(() =>
                  {
                        if (addedByUserInternalId == null)
                        {
                              return null;
                        }

                        return new User(addedByUserInternalId.Value);
                  });
            }
      }
}
