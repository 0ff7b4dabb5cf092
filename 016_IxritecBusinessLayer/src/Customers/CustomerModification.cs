/*
 * Serves as an abstract base for one changed customer field. An instance is either loaded from a
 * stored modification request row, or built in memory from a field and an approval flag. The
 * loading constructor reads the row by request id and row id, throwing RecordNotFoundException
 * when there is none. It then fills the approval flag, sales team, field and values. Subclasses
 * turn the stored old and new strings into typed values through InitValues and give them back as
 * database strings through OldDbValue and NewDbValue.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Customers
{
    public abstract class CustomerModification
    {
        #region Constants

        /// <summary>
        /// Selects a single row by both ids: the request id and that row's own id.
        /// </summary>
        private const string CustomerModificationStatement =
        @"
         select CustomerModificationRequestData.CMRD_OldValue as OldValue,
                CustomerModificationRequestData.CMRD_NewValue as NewValue,
                CustomerModificationRequestData.CMRD_ApprovalRequired as ApprovalRequired,
                CustomerModificationRequestData.ST_ID as SalesTeamId,
                CustomerModificationRequestData.CMRD_FieldID as FieldID
         from CustomerModificationRequestData 
         where CustomerModificationRequestData.CMR_ID = @cmrId
           and CustomerModificationRequestData.CMRD_ID = @cmrdId";

        #endregion

        #region Fields

        private readonly CustomerFieldToDbValueConverter _customerFieldToDbValueConverter;

        #endregion

        #region Constructors

        /// <summary>
        /// The abstract InitValues is called from this base constructor before the subclass
        /// constructor body runs. An override must therefore not depend on state that the
        /// subclass's own constructor sets.
        /// </summary>
        internal CustomerModification(int customerModificationRequestInternalId, int customerModificationInternalId)
        {
            // Must be created before the query so that FillFieldsFromDataReader can convert the
            // FieldID column.
            _customerFieldToDbValueConverter = new CustomerFieldToDbValueConverter();
            CustomerModificationInternalId = customerModificationInternalId;

            using DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.
                ExecuteQueryTopOne(CustomerModificationStatement, true, new DbIntParameter("cmrId", customerModificationRequestInternalId),
                                                               new DbIntParameter("cmrdId", customerModificationInternalId));
            
            if (dataReaderRow == null)
            {
                throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(dataReaderRow);
        }

        /// <summary>
        /// Builds an instance without the database, so SalesTeamId, SalesTeam and
        /// CustomerModificationInternalId stay null until they are set later.
        /// </summary>
        internal CustomerModification(CustomerField customerField, bool requiresApproval)
        {
            _customerFieldToDbValueConverter = new CustomerFieldToDbValueConverter();
            ModifiedField = customerField;
            RequiresApproval = requiresApproval;
        }

        #endregion

        #region Properties

        public abstract CustomerFieldType Type { get; }

        public CustomerField ModifiedField { get; internal set; }

        internal abstract string OldDbValue { get; }

        internal abstract string NewDbValue { get; }

        public bool RequiresApproval { get; internal set; }

        public int? SalesTeamId { get; internal set; }

        public SalesTeam SalesTeam { get; internal set; }

        internal int? CustomerModificationInternalId { get; set; }

        #endregion

        #region Methods

        internal abstract void InitValues(string oldValue, string newValue);

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Value on a null ApprovalRequired column throws InvalidOperationException, so loading
            // fails if that column is null.
            RequiresApproval = dataReaderRow.GetBoolValue("ApprovalRequired").Value;
            SalesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            if (SalesTeamId.HasValue)
            {
                // A SalesTeam object is built only when the row has a team id. Otherwise SalesTeam
                // stays null.
                SalesTeam = new SalesTeam(SalesTeamId.Value);
            }
            // The stored FieldID string is turned back into a CustomerField before InitValues
            // runs, so an override can read ModifiedField.
            ModifiedField = _customerFieldToDbValueConverter.Convert(dataReaderRow.GetStringValue("FieldID"));
            InitValues(dataReaderRow.GetStringValue("OldValue"),
                                                         dataReaderRow.GetStringValue("NewValue"));
        }

        #endregion
    }
}
