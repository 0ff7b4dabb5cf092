/*
 * Loads one contract type by CT_ID, with its validity defaults and upload permissions. The sales
 * team and the language list are read only on first access. The type itself does not use the
 * customer and user passed in; it hands them to the language collection when that collection is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts
{
    /// <summary>
    /// Represents a contract type, which includes data fields like ValidityRequired and DefaultValidTill/DefaultValidFrom
    /// and whether contract documents and attachments may be uploaded.
    /// </summary>
    public class ContractType
    {
        /// <summary>
        /// Reads one ContractType row; the aliases are the names FillFieldsFromDataReader looks up.
        /// </summary>
        private const string ContractTypeStatement = @"
                select ContractType.CT_ID as ContractTypeInternalId,
                       ContractType.CT_RealID as Id,
                       ContractType.CT_Description as Description,
                       ContractType.ST_ID as SalesTeamId,
                       ContractType.CT_ValidityRequired as ValidityRequired,
                       ContractType.CT_DefaultValidFrom as DefaultValidFrom,
                       ContractType.CT_DefaultValidTill as DefaultValidTill,
                       ContractType.CT_AllowUploadContractDocumentOnFE as AllowUploadContractDocument,
                       ContractType.CT_AllowUploadAttachmentOnFE as AllowUploadAttachment
                from ContractType
                where ContractType.CT_ID = @ctId";

        /// <summary>
        /// Created once in the constructor, after the row has been read.
        /// </summary>
        private readonly Lazy<ContractTypeLanguageCollection> _languages;

        /// <summary>
        /// Assigned in FillFieldsFromDataReader; a null ST_ID gives a null SalesTeam without any
        /// query.
        /// </summary>
        private Lazy<SalesTeam> _salesTeam;

        /// <summary>
        /// Throws RecordNotFoundException when no row has the given CT_ID, before the language lazy
        /// is created.
        /// </summary>
        internal ContractType(int contractTypeInternalId, Customer customer, User user)
        {
            var database = DatabaseContext.Current.Database;
            ContractTypeInternalId = contractTypeInternalId;

            using (var dataReaderRow = database.ExecuteQueryTopOne(ContractTypeStatement, true,
                                                         new DbIntParameter("ctId", contractTypeInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }

            _languages = new Lazy<ContractTypeLanguageCollection>(() => new ContractTypeLanguageCollection(this, customer, user));
        }

        public int ContractTypeInternalId { get; private set; }
        public string Id { get; private set; }
        public string Description { get; private set; }
        public DateTime? DefaultValidFrom { get; private set; }
        public DateTime? DefaultValidTill { get; private set; }
        public bool ValidityRequired { get; private set; }
        public bool AllowUploadContractDocument { get; private set; }
        public bool AllowUploadAttachment { get; private set; }

        public SalesTeam SalesTeam { get { return _salesTeam.Value; } }
        public ContractTypeLanguageCollection Languages { get { return _languages.Value; } }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id column becomes 0 through GetValueOrDefault.
            ContractTypeInternalId = dataReaderRow.GetIntValue("ContractTypeInternalId").GetValueOrDefault();
            Id = dataReaderRow.GetStringValue("Id", true);
            Description = dataReaderRow.GetStringValue("Description", true);

            int? salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            _salesTeam = new Lazy<SalesTeam>(() => salesTeamId.HasValue ? new SalesTeam(salesTeamId.Value) : null);

            DefaultValidFrom = dataReaderRow.GetDateTimeValue("DefaultValidFrom");
            DefaultValidTill = dataReaderRow.GetDateTimeValue("DefaultValidTill");
            // These three flags read .Value on a nullable bool, so a null column throws
            // InvalidOperationException; the columns must be filled. ContractDraft reads
            // AllowUploadContractDocument to guard its document setters.
            ValidityRequired = dataReaderRow.GetBoolValue("ValidityRequired").Value;
            AllowUploadContractDocument = dataReaderRow.GetBoolValue("AllowUploadContractDocument").Value;
            AllowUploadAttachment = dataReaderRow.GetBoolValue("AllowUploadAttachment").Value;
        }
    }
}
