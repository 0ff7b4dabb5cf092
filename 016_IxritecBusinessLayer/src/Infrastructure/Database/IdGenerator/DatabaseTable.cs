/*
 * Lists each table that DatabaseIdGenerator can create keys for, each with its physical table
 * name, the IdGenerationType that selects the generator method, and its key column names in order.
 * The constructor is private, so the static properties are the only source of instances, and each
 * access builds a new object. Several entries share one physical table (Order_tab, ProdMove,
 * ReceivablePayment, Payment) but name different columns. TABID and TabIDConfig are keyed by
 * column name, so each of those columns has its own counter and prefix.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator
{
    internal class DatabaseTable
    {
        #region Constructors

        /// <summary>
        /// Key order matters. For MaxPlusOne the last column is the one generated and the earlier
        /// ones are parent filters. TabId and TabIdWithPrefix require exactly one column.
        /// </summary>
        private DatabaseTable(string tableName, IdGenerationType idGenerationType, params string[] primaryKeys)
        {
            TableName = tableName;
            IdGenerationType = idGenerationType;
            PrimaryKeys = primaryKeys;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Used in the FROM clause of MaxPlusOne queries and in error messages; TabId lookups
        /// ignore it.
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// Must match the generator method called. A mismatch makes GetNextTabId return -1,
        /// GetNextTabIdWithPrefix return null, and the Generate methods throw.
        /// </summary>
        public IdGenerationType IdGenerationType { get; private set; }

        /// <summary>
        /// For TabId kinds, element 0 doubles as the TB_NAME key in TABID and TabIDConfig.
        /// </summary>
        public string[] PrimaryKeys { get; private set; }

        #endregion

        #region List of Supported Tables

        /// <summary>
        /// A TabId entry only works on a device whose TABID has an in-range row for its column;
        /// otherwise GenerateTabId throws.
        /// </summary>
        public static DatabaseTable Absence { get { return new DatabaseTable("Absence", IdGenerationType.TabId, "ABS_ID"); } }
        public static DatabaseTable Activity { get { return new DatabaseTable("Appointment", IdGenerationType.TabId, "APP_ID"); } }
        public static DatabaseTable ActivityContact { get { return new DatabaseTable("AppointmentContact", IdGenerationType.TabId, "ACO_ID"); } }
        /// <summary>
        /// Two columns, so GenerateMaxPlusOneId needs one parent value (APP_ID), and APPI_ID is
        /// numbered within that parent.
        /// </summary>
        public static DatabaseTable ActivityItem { get { return new DatabaseTable("AppointmentItem", IdGenerationType.MaxPlusOne, "APP_ID", "APPI_ID"); } }
        public static DatabaseTable ActivityStepFulfillment { get { return new DatabaseTable("AppointmentStepFulfillment", IdGenerationType.TabId, "ASF_ID"); } }
        public static DatabaseTable FormAnswer { get { return new DatabaseTable("Answer", IdGenerationType.TabId, "FA_ID"); } }
        public static DatabaseTable AssortmentToCustomerChangeRequest { get { return new DatabaseTable("AssortmentToCustomerChangeRequest", IdGenerationType.TabId, "ACCH_ID"); } }
        /// <summary>
        /// A single MaxPlusOne column takes the maximum over the whole table, with no parent
        /// filter.
        /// </summary>
        public static DatabaseTable FormAnswerRowAttachment { get { return new DatabaseTable("FormAnswerRowAttachment", IdGenerationType.MaxPlusOne, "FARA_ID"); } }
        public static DatabaseTable TemporaryFormAnswerItemAttachment { get { return new DatabaseTable("TemporaryFormAnswerItemAttachment", IdGenerationType.MaxPlusOne, "AttachmentInternalId"); } }
        public static DatabaseTable Contract { get { return new DatabaseTable("Contract", IdGenerationType.TabId, "CNT_ID"); } }
        public static DatabaseTable Config { get { return new DatabaseTable("Config", IdGenerationType.TabId, "CFG_ID"); } }
        public static DatabaseTable Customer { get { return new DatabaseTable("Customer", IdGenerationType.TabId, "CUS_ID"); } }
        public static DatabaseTable CustomerAddress { get { return new DatabaseTable("CusAddress", IdGenerationType.TabId, "CUSA_ID"); } }
        public static DatabaseTable CustomerContact { get { return new DatabaseTable("CusContact", IdGenerationType.TabId, "CUSC_ID"); } }
        public static DatabaseTable CustomerModificationRequest { get { return new DatabaseTable("CustomerModificationRequest", IdGenerationType.TabId, "CMR_ID"); } }
        public static DatabaseTable CustomerModificationRequestData { get { return new DatabaseTable("CustomerModificationRequestData", IdGenerationType.MaxPlusOne, "CMR_ID", "CMRD_ID"); } }
        /// <summary>
        /// Has the same key column name as CustomerModificationRequest, and TABID lookups go by
        /// that name, so the two entries read the same counter rows.
        /// </summary>
        public static DatabaseTable CustomerModificationRequestSTAssignment { get { return new DatabaseTable("CustomerModificationRequestSTAssignment", IdGenerationType.TabId, "CMR_ID"); } }
        public static DatabaseTable CustomerRelationship { get { return new DatabaseTable("CusRelationship", IdGenerationType.TabId, "CUSR_ID"); } }
        public static DatabaseTable DistributionList { get { return new DatabaseTable("DistributionList", IdGenerationType.TabId, "DISTL_ID"); } }
        public static DatabaseTable DocLib { get { return new DatabaseTable("DocLib", IdGenerationType.TabId, "DL_ID"); } }
        public static DatabaseTable GenInfo { get { return new DatabaseTable("GenInfo", IdGenerationType.TabId, "GI_ID"); } }
        public static DatabaseTable Location { get { return new DatabaseTable("Location", IdGenerationType.TabId, "LD_ID"); } }
        public static DatabaseTable LocationElement { get { return new DatabaseTable("LocationDataElement", IdGenerationType.MaxPlusOne, "LD_ID", "LDE_ID"); } }
        /// <summary>
        /// Three columns, so two parent values (LD_ID, LDE_ID) are needed, and LDPA_ID is numbered
        /// within each pair.
        /// </summary>
        public static DatabaseTable LocationProductAnswer { get { return new DatabaseTable("LocationDataProductAnswer", IdGenerationType.MaxPlusOne, "LD_ID", "LDE_ID", "LDPA_ID"); } }
        public static DatabaseTable Message { get { return new DatabaseTable("Message", IdGenerationType.TabId, "MSG_ID"); } }
        public static DatabaseTable MonitoringAnswer { get { return new DatabaseTable("MonitoringAns", IdGenerationType.TabId, "MTA_ID"); } }
        public static DatabaseTable OperationCodes { get { return new DatabaseTable("OperationCodes", IdGenerationType.TabId, "OC_ID"); } }
        public static DatabaseTable OperationLog { get { return new DatabaseTable("OperationLog", IdGenerationType.TabId, "OL_ID"); } }
        /// <summary>
        /// Numeric internal key of Order_tab. The prefixed document numbers below are separate
        /// columns with their own counters.
        /// </summary>
        public static DatabaseTable OrderInternalId { get { return new DatabaseTable("Order_tab", IdGenerationType.TabId, "ORD_TID"); } }
        /// <summary>
        /// TabIdWithPrefix produces a string such as prefix plus counter, which is drawn from the
        /// ORD_OrderID counter rows.
        /// </summary>
        public static DatabaseTable OrderId { get { return new DatabaseTable("Order_tab", IdGenerationType.TabIdWithPrefix, "ORD_OrderID"); } }
        public static DatabaseTable OrderStornoId { get { return new DatabaseTable("Order_tab", IdGenerationType.TabIdWithPrefix, "ORD_OrderStornoID"); } }
        public static DatabaseTable CompensationId { get { return new DatabaseTable("Order_tab", IdGenerationType.TabIdWithPrefix, "ORD_CompensationID"); } }
        public static DatabaseTable CompensationStornoId { get { return new DatabaseTable("Order_tab", IdGenerationType.TabIdWithPrefix, "ORD_CompensationStornoID"); } }
        /// <summary>
        /// Row numbers restart under each ORD_TID, which is passed as the single parent value.
        /// </summary>
        public static DatabaseTable OrderRow { get { return new DatabaseTable("OrderRow", IdGenerationType.MaxPlusOne, "ORD_TID", "ORDR_ID"); } }
        public static DatabaseTable PlanogramFulfillment { get { return new DatabaseTable("PlanogramFulfillment", IdGenerationType.TabId, "PLGF_ID"); } }
        public static DatabaseTable ProductMoveInternalId { get { return new DatabaseTable("ProdMove", IdGenerationType.TabId, "PM_TID"); } }
        /// <summary>
        /// Prefixed document number alongside the TabId internal key PM_TID; the two columns have
        /// independent counters.
        /// </summary>
        public static DatabaseTable ProductMoveId { get { return new DatabaseTable("ProdMove", IdGenerationType.TabIdWithPrefix, "PM_ID"); } }
        public static DatabaseTable ReceivablePaymentInternalId { get { return new DatabaseTable("ReceivablePayment", IdGenerationType.TabId, "RP_TID"); } }
        public static DatabaseTable ReceivablePaymentId { get { return new DatabaseTable("ReceivablePayment", IdGenerationType.TabIdWithPrefix, "RP_ID"); } }
        /// <summary>
        /// Third column of ReceivablePayment with its own counter and prefix, separate from RP_TID
        /// and RP_ID.
        /// </summary>
        public static DatabaseTable ReceivablePaymentStornoId { get { return new DatabaseTable("ReceivablePayment", IdGenerationType.TabIdWithPrefix, "RP_StornoID"); } }
        public static DatabaseTable Receivables { get { return new DatabaseTable("Receivables", IdGenerationType.TabId, "RCV_ID"); } }
        public static DatabaseTable TaskDefinition { get { return new DatabaseTable("TaskDefinition", IdGenerationType.TabId, "TD_ID"); } }
        public static DatabaseTable TaskLog { get { return new DatabaseTable("TaskLog", IdGenerationType.TabId, "TL_ID"); } }
        public static DatabaseTable Expense { get { return new DatabaseTable("UserCosts", IdGenerationType.TabId, "UC_ID"); } }
        public static DatabaseTable BudgetSpending { get { return new DatabaseTable("BudgetSpending", IdGenerationType.TabId, "BS_ID"); } }
        public static DatabaseTable Commitment { get { return new DatabaseTable("Commitment", IdGenerationType.TabId, "COM_ID"); } }
        public static DatabaseTable BookingSheetOrder { get { return new DatabaseTable("BookingSheetOrderHeader", IdGenerationType.TabId, "BSOH_ID"); } }
        public static DatabaseTable PaymentInternalId { get { return new DatabaseTable("Payment", IdGenerationType.TabId, "PMT_ID"); } }
        /// <summary>
        /// Prefixed payment number for the same table whose internal key PMT_ID comes from
        /// PaymentInternalId.
        /// </summary>
        public static DatabaseTable PaymentId { get { return new DatabaseTable("Payment", IdGenerationType.TabIdWithPrefix, "PMT_PaymentNumber"); } }
        public static DatabaseTable RouteTemplate { get { return new DatabaseTable("RouteTemplate", IdGenerationType.TabId, "RT_ID"); } }
        public static DatabaseTable POSDetailInternalId { get { return new DatabaseTable("POSDetail", IdGenerationType.TabId, "PD_ID"); } }
        public static DatabaseTable POSAuditInternalId { get { return new DatabaseTable("POSAudit", IdGenerationType.TabId, "PA_ID"); } }
        public static DatabaseTable Trip { get { return new DatabaseTable("Trip", IdGenerationType.TabId, "TRIP_ID"); } }
        public static DatabaseTable DriversLog { get { return new DatabaseTable("CarBook", IdGenerationType.TabId, "CB_ID"); } }
        public static DatabaseTable Notice { get { return new DatabaseTable("Notice", IdGenerationType.TabId, "NTC_ID"); } }
        /// <summary>
        /// NoticeAttachment ids are numbered within each NTC_ID, whose value comes from Notice's
        /// TabId counter.
        /// </summary>
        public static DatabaseTable NoticeAttachment { get { return new DatabaseTable("NoticeAttachment", IdGenerationType.MaxPlusOne, "NTC_ID", "NA_ID"); } }
        public static DatabaseTable BookingSheetUsage { get { return new DatabaseTable("BookingSheetUsage", IdGenerationType.TabId, "BSU_ID"); } }
        public static DatabaseTable BookingSheetLog { get { return new DatabaseTable("BookingSheetLog", IdGenerationType.TabId, "BSL_ID"); } }
        public static DatabaseTable CustomerInventory { get { return new DatabaseTable("CustomerInventory", IdGenerationType.TabId, "CI_ID"); } }
        public static DatabaseTable PrivacyPolicyConfirmation { get { return new DatabaseTable("PrivacyPolicyConfirmation", IdGenerationType.TabId, "PPC_ID"); } }
        public static DatabaseTable ProductQuotaSpending { get { return new DatabaseTable("ProductQuotaSpending", IdGenerationType.TabId, "PQS_ID"); } }
        /// <summary>
        /// A TabId entry draws from the ContractAttachment's CA_ID counter rows, which must exist
        /// per device.
        /// </summary>
        public static DatabaseTable ContractAttachment { get { return new DatabaseTable("ContractAttachment", IdGenerationType.TabId, "CA_ID"); } }

        #endregion
    }
}
