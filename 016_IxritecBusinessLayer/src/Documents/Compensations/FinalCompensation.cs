/*
 * Loads one compensation document by its internal id with a single query over the order tables.
 * Scalar columns are copied into properties. Referenced records (customers, user, payment term,
 * codelist items and sales team) are wrapped in Lazy objects that load on first access, as are the
 * item collections and helper repositories. The constructor runs the query, throws when no row
 * comes back, fills the fields, and only then creates the collection and repository wrappers,
 * which receive either this instance or the id. Status strings pass through one converter both
 * ways: into the query's parameters and back into Status. Beyond reading, the class prints the
 * document after saving it through the printing repository, decides on and performs cancellation,
 * runs a second query to find unpaid budget-funded rows the user cannot reach, and hands
 * configuration checks to its configuration repository.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using System;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class FinalCompensation
    {
        private const string FinalCompensationStatement = @"
         select Order_tab.ORD_TID as CompensationInternalId,
                Order_tab.ORD_CompensationID as CompensationNumber,
                Order_tab.ORD_StornoID as CancelationNumber,
                Order_tab.ORD_MarkedForSettlement as MarkedForSettlement,
                Order_tabExt.ORDE_PONumber as CompenstionPONumber,
                Order_tabExt.ORDE_TReserved as TReserved,
                Order_tabExt.ORDE_LReserved as LReserved,
                Order_tabExt.ORDE_NReserved as NReserved,
                Order_tabExt.ORDE_Note as Note,
                (select Order_tabLog_C.ORDL_Date
                   from Order_tabLog as Order_tabLog_C
                  where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_C.ORDL_Status = @statusCreated
                  order by Order_tabLog_C.ORDL_Date desc
                ) as CreatedDate,
                (select Order_tabLog_S.ORDL_Date
                   from Order_tabLog as Order_tabLog_S
                  where Order_tabLog_S.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_S.ORDL_Status = @statusCancelled
                  order by Order_tabLog_S.ORDL_Date desc
                ) as CanceledDate,
                (select Order_tabLog_X.ORDL_Signature
                   from Order_tabLog as Order_tabLog_X
                  where Order_tabLog_X.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_X.ORDL_Signature is not null
                    and Order_tabLog_X.ORDL_Date >= (select Order_tabLog_Y.ORDL_Date 
                                                        from Order_tabLog as Order_tabLog_Y
                                                       where Order_tabLog_Y.ORDL_Status = @statusCreated
                                                         and Order_tabLog_Y.ORD_TID = Order_tab.ORD_TID
                                                       order by Order_tabLog_Y.ORDL_Date desc
                                                       limit 1)
                  order by Order_tabLog_X.ORDL_Date desc
                  limit 1
                ) as Signature,
                Order_tab.ORD_DeliveryDate as DeliveryDate,
                Order_tab.ORD_Type as CompensationType,
                Order_tab.ORD_CL1 as Codelist1,
                Order_tab.ORD_CL2 as Codelist2,
                Order_tab.ORD_CL3 as Codelist3,
                Order_tab.ORD_CL4 as Codelist4,
                Order_tab.ORD_CL5 as Codelist5,
                Order_tab.ORD_CL6 as Codelist6,
                Order_tab.ORD_Delivery as DeliveryNote,
                Order_tab.ORD_Status as OrdStatus,
                Order_tab.ORD_TotalD as TotalValue,
                Order_tab.ORD_Total as TotalValueWithoutVAT,
                Order_tab.USR_ID as UserId,
                Order_tab.CUS_ID as CustomerId,
                Order_tab.ORD_BillTo_ID as OrdBillTo,
                Order_tab.ORD_ShipTo_ID as OrdShipTo,
                Order_tab.ORD_Payer_ID as OrdPayer,
                Order_tab.DST_ID as WholesalerId,
                Order_tab.ST_ID as SalesTeamId,
                Order_tabPaymentTerm.ORD_TID as CompensationPaymentTermInternalId,
                Order_tab.ORD_LastChange as LastChangedDate,
                (select Order_tabLog_P.ORDL_Photo_StorageFileName
                   from Order_tabLog as Order_tabLog_P
                  where Order_tabLog_P.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_P.ORDL_Photo_StorageFileName is not null
                    and Order_tabLog_P.ORDL_Date >= (select InnerOrderTabLog.ORDL_Date 
                                                      from Order_tabLog as InnerOrderTabLog
                                                     where InnerOrderTabLog.ORDL_Status = @statusCreated
                                                       and InnerOrderTabLog.ORD_TID = Order_tab.ORD_TID
                                                     order by InnerOrderTabLog.ORDL_Date desc
                                                     limit 1)
                  order by Order_tabLog_P.ORDL_Date desc
                  limit 1
                ) as PhotoName,
                (select sum(OrderRow.ORDR_Total + OrderRow.ORDR_TaxS) 
                   from OrderRow
                  where OrderRow.ORD_TID = Order_tab.ORD_TID
                    and OrderRow.ORDR_IntType = @compensationIntType) as CompensationTotalValue,     
                (select sum(OrderRow.ORDR_Total)
                   from OrderRow
                  where OrderRow.ORD_TID = Order_tab.ORD_TID
                    and OrderRow.ORDR_IntType = @compensationIntType) as CompensationTotalValueWithoutVAT,
                (select sum(OrderRow.ORDR_Total + OrderRow.ORDR_TaxS)
                   from OrderRow
                  where OrderRow.ORD_TID = Order_tab.ORD_TID
                    and OrderRow.ORDR_IntType = @compensatedIntType) as CompensatedTotalValue,     
                (select sum(OrderRow.ORDR_Total) 
                   from OrderRow
                  where OrderRow.ORD_TID = Order_tab.ORD_TID
                    and OrderRow.ORDR_IntType = @compensatedIntType) as CompensatedTotalValueWithoutVAT,
                ApprovalItem.AI_ApprovalStatus as ApprovalStatus,
                ApprovalItem.AI_RejectionReason as RejectionReason
         from Order_tab
              left outer join Order_tabExt
                on Order_tabExt.ORD_TID = Order_tab.ORD_TID
             left outer join Order_tabPaymentTerm
                on Order_tabPaymentTerm.ORD_TID = Order_tab.ORD_TID
             left outer join ApprovalItem
                on ApprovalItem.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @ordTid";

        private const string ItemsWithInaccessibleBudgetStatement = @"
         select 1
              from Order_tab
                  join OrderRow as OrderRowWithBudget
                    on OrderRowWithBudget.ORD_TID = Order_tab.ORD_TID
                   and OrderRowWithBudget.BudgetTerritory_BUD_ID is not null
                   and exists (select 1
                                 from Budget
                                where Budget.BUD_ID = OrderRowWithBudget.BudgetTerritory_BUD_ID)
                  left outer join Budget
                    on Budget.BUD_ID = OrderRowWithBudget.BudgetTerritory_BUD_ID
                   and Budget.ST_ID = @salesTeamId
                  left outer join BudgetTerritoryAssignment 
                    on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
                   and BudgetTerritoryAssignment.TER_ID = OrderRowWithBudget.BudgetTerritory_TER_ID
                   
             and ((BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                             from UserPrimaryTerritoriesView
                                                            where UserPrimaryTerritoriesView.USR_ID = @userId))
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                                 from TerritoryUserSecondary
                                                                where TerritoryUserSecondary.USR_ID = @userId
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime)))
                 ))
                 or
                 (BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                              from UserPrimaryTerritoriesView                                                                                                                                          
                                                                   join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                     on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                              where UserPrimaryTerritoriesView.USR_ID = @userId)
                     )
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select SecondaryTerritoryParents.TER_ID
                                                                 from TerritoryUserSecondary                                                                 
                                                                   join Territory as SecondaryTerritory                                                                             
                                                                     on SecondaryTerritory.TER_ID = TerritoryUserSecondary.TER_ID
                                                                   join Territory as SecondaryTerritoryParents                                                                    
                                                                     on SecondaryTerritory.TER_IDPath like SecondaryTerritoryParents.TER_IDPath || '%'
                                                              where TerritoryUserSecondary.USR_ID = @userId
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime))

                      )
                 )))
                   
         and (   (not exists(select 1
                               from CusTerr 
                              where CusTerr.CUS_ID = @customerId))
              or ((    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                   and BudgetTerritoryAssignment.TER_ID in (select CusTerr.TER_ID
                                                              from CusTerr
                                                             where CusTerr.CUS_ID = @customerId)
                  )
                  or
                  (    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                   and BudgetTerritoryAssignment.TER_ID in (select CustomerTerritoryParents.TER_ID
                                                              from CusTerr                                                                 
                                                                   join Territory as CustomerTerritory                                                                             
                                                                     on CustomerTerritory.TER_ID = CusTerr.TER_ID                                                                             
                                                                   join Territory as CustomerTerritoryParents                                                                    
                                                                     on CustomerTerritory.TER_IDPath like CustomerTerritoryParents.TER_IDPath || '%'
                                                              where CusTerr.CUS_ID = @customerId)
                  )
                 )
             )
                   and BudgetTerritoryAssignment.BTA_TerritoryAmount > 0
            where Order_tab.ORD_TID = @compensationId
              and not exists (select PaymentItemORD.ORDR_ID
                                from PaymentItemORD
                                             join Payment
                                               on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                              and Payment.PMT_DateCancelled is null
                               where PaymentItemORD.ORD_TID = OrderRowWithBudget.ORD_TID
                                 and PaymentItemORD.ORDR_ID = OrderRowWithBudget.ORDR_ID)
              and not exists (select BudgetSpending.Compensation_ORDR_ID
                                from BudgetSpending
                               where BudgetSpending.Compensation_ORD_TID = OrderRowWithBudget.ORD_TID
                                 and BudgetSpending.Compensation_ORDR_ID = OrderRowWithBudget.ORDR_ID)
              and BudgetTerritoryAssignment.BUD_ID is null";

        /// <summary>
        /// Related records referenced by id in the compensation row. FillFieldsFromDataReader
        /// assigns these wrappers; each resolves its record on the first Value read and yields null
        /// when the id column was null.
        /// </summary>
        private Lazy<PaymentTerm> _paymentTerm;
        private Lazy<Customer> _customer;
        private Lazy<Customer> _wholesaler;
        private Lazy<Customer> _billTo;
        private Lazy<Customer> _shipTo;
        private Lazy<Customer> _payer;
        private Lazy<User> _user;
        private Lazy<CodelistItem> _compensationType;
        private Lazy<CodelistItem> _rejectionReason;
        private Lazy<CodelistItem> _codelistItem1;
        private Lazy<CodelistItem> _codelistItem2;
        private Lazy<CodelistItem> _codelistItem3;
        private Lazy<CodelistItem> _codelistItem4;
        private Lazy<CodelistItem> _codelistItem5;
        private Lazy<CodelistItem> _codelistItem6;
        private Lazy<SalesTeam> _salesTeam;
        /// <summary>
        /// Created in the constructor after the row has been read. The item collections and the
        /// configuration repository receive this instance, while the VAT rates and approval users
        /// receive the id.
        /// </summary>
        private readonly Lazy<CompensationPrintingRepository> _compensationPrintingRepository;
        private readonly Lazy<ReadOnlyCompensatedItemCollection> _readOnlyCompensatedItemCollection;
        private readonly Lazy<ReadOnlyCompensationItemCollection> _readOnlyCompensationItemCollection;
        private readonly Lazy<VatRateCollection> _vatRates;
        private readonly Lazy<CompensationConfigurationRepository> _compensationConfigurationRepository;
        private readonly Lazy<CompensationCancelRepository> _compensationCancelRepository;
        private readonly Lazy<CompensationApprovalUserCollection> _approvalUserCollection;
        /// <summary>
        /// Maps CompensationStatus to and from the stored status strings. It is created before the
        /// query runs because the query's status parameters already need it.
        /// </summary>
        private readonly CompensationStatusToDbValueConverter _compensationStatusToDbValueConverter;

        /// <summary>
        /// Throws RecordNotFoundException when no row matches. The reader row is disposed when the
        /// using block ends, so FillFieldsFromDataReader copies every column inside it. Its Lazy
        /// factories capture only those copied values, never the reader.
        /// </summary>
        internal FinalCompensation(int compensationInternalId)
        {
            var database = DatabaseContext.Current.Database;
            _compensationStatusToDbValueConverter = new CompensationStatusToDbValueConverter();
            // The two status values are converted to their stored strings so the log subqueries
            // can compare them with ORDL_Status. The two item types are the enum values cast to
            // int for ORDR_IntType.
            using (var dataReaderRow = database.ExecuteQueryTopOne(FinalCompensationStatement, true, 
                new DbIntParameter("compensationIntType", (int)CompensationItemType.Compensation), 
                new DbIntParameter("compensatedIntType", (int)CompensationItemType.Compensated),
                new DbStringParameter("statusCreated", _compensationStatusToDbValueConverter.Convert(CompensationStatus.Created)),
                new DbStringParameter("statusCancelled", _compensationStatusToDbValueConverter.Convert(CompensationStatus.Cancelled)),
                new DbIntParameter("ordTid", compensationInternalId)))
            {
                // A null row from ExecuteQueryTopOne is the no-match case; nothing is filled
                // before the exception.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
            // A Lazy<T> built from a factory defaults to thread-safe execution and publication.
            // Each collection or repository is therefore created at most once, on first access,
            // and later reads get the same instance.
            _readOnlyCompensatedItemCollection =
                new Lazy<ReadOnlyCompensatedItemCollection>(
                    () =>
                        {
                            return new ReadOnlyCompensatedItemCollection(this);
                        });
            _readOnlyCompensationItemCollection =
                new Lazy<ReadOnlyCompensationItemCollection>(
                    () =>
                        {
                            return new ReadOnlyCompensationItemCollection(this);
                        });
            _compensationPrintingRepository = new Lazy<CompensationPrintingRepository>(
                () =>
                {
                    return new CompensationPrintingRepository();
                });
            _vatRates = new Lazy<VatRateCollection>(
                () =>
                {
                    // Captures the id passed to the constructor. CompensationInternalId is the
                    // value read back from the row, which is set to 0 if that column is null.
                    return new VatRateCollection(compensationInternalId);
                });
            _compensationConfigurationRepository
                = new Lazy<CompensationConfigurationRepository>(
                    () =>
                    {
                        return new CompensationConfigurationRepository(this);
                    });
            _compensationCancelRepository
                = new Lazy<CompensationCancelRepository>(
                    () =>
                    {
                        return new CompensationCancelRepository();
                    });
            _approvalUserCollection
                = new Lazy<CompensationApprovalUserCollection>(
                    () =>
                    {
                        return new CompensationApprovalUserCollection(compensationInternalId);
                    });
        }
        /// <summary>
        /// All label properties are static and call CustomLabelLoader on every get; this class
        /// caches none of them.
        /// </summary>
        public static string Codelist1Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist1);
            }
        }
        public static string Codelist2Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist2);
            }
        }
        public static string Codelist3Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist3);
            }
        }
        public static string Codelist4Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist4);
            }
        }
        public static string Codelist5Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist5);
            }
        }
        public static string Codelist6Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist6);
            }
        }
        public static string TextFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCustomText);
            }
        }
        public static string IntegerFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCustomInteger);
            }
        }
        public static string DecimalFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationCustomDecimal);
            }
        }

        /// <summary>
        /// Each CodelistNValue forces its lazy lookup in the matching compensation codelist. It is
        /// null when the corresponding ORD_CL column was null.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelistItem1.Value;
            }
        }
        public CodelistItem Codelist2Value
        {
            get
            {
                return _codelistItem2.Value;
            }
        }
        public CodelistItem Codelist3Value
        {
            get
            {
                return _codelistItem3.Value;
            }
        }
        public CodelistItem Codelist4Value
        {
            get
            {
                return _codelistItem4.Value;
            }
        }
        public CodelistItem Codelist5Value
        {
            get
            {
                return _codelistItem5.Value;
            }
        }
        public CodelistItem Codelist6Value
        {
            get
            {
                return _codelistItem6.Value;
            }
        }

        /// <summary>
        /// Null when the joined approval record has no rejection reason, including when there is no
        /// approval record at all.
        /// </summary>
        public CodelistItem RejectionReason { get { return _rejectionReason.Value; } }

        public CompensationApprovalStatus ApprovalStatus { get; internal set; }

        /// <summary>
        /// Loaded on first access from the id given to the constructor, not from the row.
        /// </summary>
        public CompensationApprovalUserCollection ApprovalUsers
        {
            get
            {
                return _approvalUserCollection.Value;
            }
        }

        public int CompensationInternalId
        {
            get;
            internal set;
        }
        public string CompensationNumber
        {
            get;
            internal set;
        }
        /// <summary>
        /// Read straight from ORD_TotalD and ORD_Total on the order row, independent of the
        /// per-type item sums below. Defaults to 0 when null.
        /// </summary>
        public decimal TotalValue
        {
            get;
            internal set;
        }
        public decimal TotalValueWithoutVAT
        {
            get;
            internal set;
        }
        /// <summary>
        /// Sum over rows of the Compensation item type, with tax included. It is 0 when the
        /// compensation has no such rows, because the null sum is mapped to 0. The WithoutVAT
        /// variant sums ORDR_Total alone.
        /// </summary>
        public decimal CompensatingTotalValue
        {
            get;
            internal set;
        }
        public decimal CompensatingTotalValueWithoutVAT
        {
            get;
            internal set;
        }
        /// <summary>
        /// Same sums as above, but over rows of the Compensated item type.
        /// </summary>
        public decimal CompensatedTotalValue
        {
            get;
            internal set;
        }
        public decimal CompensatedTotalValueWithoutVAT
        {
            get;
            internal set;
        }
        /// <summary>
        /// Holds new DateTime(), which is DateTime.MinValue, when ORD_DeliveryDate is null.
        /// </summary>
        public DateTime DeliveryDate
        {
            get;
            internal set;
        }
        public string DeliveryNote
        {
            get;
            internal set;
        }

        /// <summary>
        /// Comes from Order_tabExt; null when that extension row is missing or its column is null.
        /// </summary>
        public string Note { get; private set; }

        /// <summary>
        /// Null when ORD_MarkedForSettlement is null, so callers must tell unset apart from false.
        /// </summary>
        public bool? MarkedForSettlement { get; private set; }

        /// <summary>
        /// These three values come from the extension table and are all null when no Order_tabExt
        /// row exists.
        /// </summary>
        public string TReserved { get; private set; }
        public int? LReserved { get; private set; }
        public decimal? NReserved { get; private set; }

        /// <summary>
        /// Null when no Order_tabPaymentTerm row was joined for this compensation.
        /// </summary>
        public PaymentTerm PaymentTerm { get { return _paymentTerm.Value; } }

        /// <summary>
        /// Each returns null when its id column was null or when Customer.CheckIfExists reports the
        /// record missing, so a deleted partner record does not throw here.
        /// </summary>
        public Customer Wholesaler { get { return _wholesaler.Value; } }
        public Customer BillTo { get { return _billTo.Value; } }
        public Customer ShipTo { get { return _shipTo.Value; } }
        public Customer Payer { get { return _payer.Value; } }
        public string CompensationPONumber
        {
            get;
            internal set;
        }
        /// <summary>
        /// Bytes of the newest non-null signature logged since the latest Created entry; null when
        /// none exists.
        /// </summary>
        public byte[] Signature
        {
            get;
            internal set;
        }
        /// <summary>
        /// Storage file name of the newest photo logged since the latest Created entry; null when
        /// none exists.
        /// </summary>
        public string PhotoName
        {
            get;
            internal set;
        }
        public string CancellationNumber
        {
            get;
            internal set;
        }
        /// <summary>
        /// Date of the newest log entry with the Cancelled status; null when there is no such
        /// entry.
        /// </summary>
        public DateTime? CanceledDate
        {
            get;
            internal set;
        }
        /// <summary>
        /// Date of the newest log entry with the Created status; DateTime.MinValue when there is
        /// none.
        /// </summary>
        public DateTime CreatedDate
        {
            get;
            internal set;
        }
        /// <summary>
        /// Null when UserId was null or when User.CheckIfExists fails for it. CheckIfIsCancelable
        /// treats both cases as not cancelable.
        /// </summary>
        public User User
        {
            get
            {
                return _user.Value;
            }
        }
        /// <summary>
        /// Looked up in the CompensationType codelist on first access; null when ORD_Type was null.
        /// </summary>
        public CodelistItem Type
        {
            get
            {
                return _compensationType.Value;
            }
        }
        /// <summary>
        /// Built from ST_ID on first access. ContainsSomeUnPaidProductsWithInaccessibleBudget reads
        /// its SalesTeamInternalId, which forces this load.
        /// </summary>
        public SalesTeam SalesTeam
        {
            get
            {
                return _salesTeam.Value;
            }
        }
        public ReadOnlyCompensationItemCollection CompensationItems
        {
            get
            {
                return
                    _readOnlyCompensationItemCollection
                        .Value;
            }
        }
        public ReadOnlyCompensatedItemCollection CompensatedItems
        {
            get
            {
                return
                    _readOnlyCompensatedItemCollection
                        .Value;
            }
        }
        public VatRateCollection VatRates
        {
            get
            {
                return _vatRates.Value;
            }
        }
        /// <summary>
        /// Unlike the other customer properties, this one constructs Customer without an existence
        /// check; it is null only when CUS_ID was null.
        /// </summary>
        public Customer Customer
        {
            get
            {
                return _customer.Value;
            }
        }

        /// <summary>
        /// Converted from ORD_Status by the same converter that produced the query's status
        /// parameters.
        /// </summary>
        public CompensationStatus Status { get; internal set; }

        /// <summary>
        /// Created lazily with this instance. ValidateConfigurationAndCustomization and
        /// SwitchActualConfigurationToDefaultConfiguration both go through this property.
        /// </summary>
        internal CompensationConfigurationRepository CompensationConfigurationRepository
        {
            get
            {
                return _compensationConfigurationRepository.Value;
            }
        }

        /// <summary>
        /// Save runs first, so by the time the print engine is invoked the repository has finished
        /// with this instance. The engine receives only the internal id, passed as a string
        /// parameter. The returned PrintFile pairs the engine output with the template, export type
        /// and the lazily loaded Customer.
        /// </summary>
        public PrintFile Print(CompensationPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            _compensationPrintingRepository.Value.Save(this);
            var printedDocument = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate,
                printEngineExportType,
                new PrintEngineParameter("CompensationInternalID", CompensationInternalId.ToString()));
            return new PrintFile(printedDocument, printTemplate, printEngineExportType, this.Customer);
        }

        /// <summary>
        /// The cheap checks come first and short-circuit: the status must not be Cancelled, both
        /// users must resolve, and the activity's user must be the compensation's own user. Only
        /// when all of these pass is the cancel repository consulted. Example: an activity by user
        /// 7 on a compensation created by user 12 returns false without touching the repository.
        /// </summary>
        public bool CheckIfIsCancelable(CustomerActivity activity)
        {
            var isCancelable = Status != CompensationStatus.Cancelled && User != null && activity.User != null && activity.User.UserInternalId == User.UserInternalId;
            if (isCancelable)
            {
                isCancelable = _compensationCancelRepository.Value.CanCancel(this);
            }
            return isCancelable;
        }

        /// <summary>
        /// The same check is repeated here, so calling Cancel directly cannot skip the rules; a
        /// failing check throws InvalidOperationException before the repository runs.
        /// </summary>
        public void Cancel(CustomerActivity activity)
        {
            if (!CheckIfIsCancelable(activity))
            {
                throw new InvalidOperationException();
            }
            _compensationCancelRepository.Value.Cancel(this, activity);
        }

        /// <summary>
        /// Returns true when at least one unpaid, not yet spent row draws on a budget that the
        /// given user cannot reach. Calling it forces SalesTeam and Customer to load, because their
        /// ids are query parameters.
        /// </summary>
        public bool ContainsSomeUnPaidProductsWithInaccessibleBudget(User user)
        {
            bool result;
            // With BTA_SpendableOnSubterritories = 0, the assignment territory must be one of the
            // user's primary territories. It may also be an active secondary territory when
            // BUD_AllowSecodaryUser = 1. With 1, any territory whose TER_IDPath is a prefix of
            // such a territory's path also qualifies, including the territory itself. Secondary
            // windows treat a null TUS_From or TUS_Till as open. Example: TUS_From null with
            // TUS_Till yesterday fails, because Coalesce keeps yesterday and yesterday >= today is
            // false.
            using (var items = DatabaseContext.Current.Database.ExecuteQuery(ItemsWithInaccessibleBudgetStatement, false,
                new DbIntParameter("salesTeamId", SalesTeam.SalesTeamInternalId),
                new DbIntParameter("userId", user.UserInternalId),
                new DbIntParameter("customerId", Customer.CustomerInternalId),
                new DbIntParameter("compensationId", CompensationInternalId),
                new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())))
            {
                // The customer rule: a customer with no CusTerr rows imposes no limit. Otherwise
                // the territory must be one of the customer's territories, or one of their path
                // ancestors when the assignment is spendable on subterritories.
                // BTA_TerritoryAmount must also be above zero. Only whether a row exists is
                // tested, and the reader is disposed before the result is returned.
                result = items.Any();
            }
            return result;
        }

        /// <summary>
        /// Delegates to the configuration repository, which receives this compensation when it is
        /// created.
        /// </summary>
        public CompensationConfigurationAndCustomizationError ValidateConfigurationAndCustomization()
        {
            return CompensationConfigurationRepository.CheckConfigurationAndCustomizationValidation();
        }

        /// <summary>
        /// Delegates to the same lazily created configuration repository as the validation call.
        /// </summary>
        public void SwitchActualConfigurationToDefaultConfiguration()
        {
            CompensationConfigurationRepository.SwitchUsedConfigurationToDefaultConfiguration();
        }

        /// <summary>
        /// Returns null instead of constructing a User for an id that User.CheckIfExists rejects,
        /// so the User property can be null even when UserId was set.
        /// </summary>
        private User GetUserIfExists(int userId)
        {
            User user = null;
            if (User.CheckIfExists(userId))
            {
                user = new User(userId);
            }
            return user;
        }
        /// <summary>
        /// Copies every column out of the reader row and sets up the lazy lookups. Nullable numeric
        /// and date columns fall back to 0 or DateTime.MinValue for the non-nullable properties.
        /// Nullable ones such as CanceledDate, MarkedForSettlement and the reserved fields stay
        /// null.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // The four item-sum columns are null whenever the compensation has no row of that item
            // type, so the 0 fallback is a common case, not only a data error.
            CompensationInternalId = dataReaderRow.GetIntValue("CompensationInternalId") ?? 0;
            CompensationNumber = dataReaderRow.GetStringValue("CompensationNumber");
            // The alias is spelled CompenstionPONumber in the statement, and the lookup must match
            // that spelling exactly.
            CompensationPONumber = dataReaderRow.GetStringValue("CompenstionPONumber");
            MarkedForSettlement = dataReaderRow.GetBoolValue("MarkedForSettlement");
            DeliveryDate = dataReaderRow.GetDateTimeValue("DeliveryDate") ?? new DateTime();
            DeliveryNote = dataReaderRow.GetStringValue("DeliveryNote");
            Note = dataReaderRow.GetStringValue("Note");
            Signature = dataReaderRow.GetBlobValue("Signature");
            PhotoName = dataReaderRow.GetStringValue("PhotoName");
            CancellationNumber = dataReaderRow.GetStringValue("CancelationNumber");
            CanceledDate = dataReaderRow.GetDateTimeValue("CanceledDate");
            TotalValue = dataReaderRow.GetDecimalValue("TotalValue") ?? 0;
            TotalValueWithoutVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutVAT") ?? 0;
            // Status is decoded with the converter that also encoded the statusCreated and
            // statusCancelled parameters.
            Status = _compensationStatusToDbValueConverter.Convert(dataReaderRow.GetStringValue("OrdStatus"));
            CreatedDate = dataReaderRow.GetDateTimeValue("CreatedDate") ?? new DateTime();
            CompensatingTotalValue = dataReaderRow.GetDecimalValue("CompensationTotalValue") ?? 0;
            CompensatingTotalValueWithoutVAT = dataReaderRow.GetDecimalValue("CompensationTotalValueWithoutVAT") ?? 0;
            CompensatedTotalValue = dataReaderRow.GetDecimalValue("CompensatedTotalValue") ?? 0;
            CompensatedTotalValueWithoutVAT = dataReaderRow.GetDecimalValue("CompensatedTotalValueWithoutVAT") ?? 0;
            // Ids are copied into locals so that each factory closes over a plain value, which
            // remains valid after the reader row is disposed.
            var compensationTypeId = dataReaderRow.GetIntValue("CompensationType");
            _compensationType =
                new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!compensationTypeId.HasValue)
                        {
                            return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationType,
                                                                      compensationTypeId.Value);
                    });

            var wholesalerId = dataReaderRow.GetIntValue("WholesalerId");
            _wholesaler =
                new Lazy<Customer>(
                    () =>
                    {
                        if (!wholesalerId.HasValue)
                        {
                            return null;
                        }
                        return GetCustomerIfExist(wholesalerId.Value);
                    });
            var billToId = dataReaderRow.GetIntValue("OrdBillTo");
            _billTo =
                new Lazy<Customer>(
                    () =>
                    {
                        if (!billToId.HasValue)
                        {
                            return null;
                        }
                        return GetCustomerIfExist(billToId.Value);
                    });
            var shipToId = dataReaderRow.GetIntValue("OrdShipTo");
            _shipTo =
                new Lazy<Customer>(
                    () =>
                    {
                        if (!shipToId.HasValue)
                        {
                            return null;
                        }
                        return GetCustomerIfExist(shipToId.Value);
                    });
            var payerId = dataReaderRow.GetIntValue("OrdPayer");
            _payer =
                new Lazy<Customer>(
                    () =>
                    {
                        if (!payerId.HasValue)
                        {
                            return null;
                        }
                        return GetCustomerIfExist(payerId.Value);
                    });

            // This column is Order_tabPaymentTerm.ORD_TID. It holds the compensation's own id when
            // a payment-term row is joined and null otherwise, so the PaymentTerm is built from
            // the compensation id.
            var paymentTermInternalId = dataReaderRow.GetIntValue("CompensationPaymentTermInternalId");
            _paymentTerm = new Lazy<PaymentTerm>(
                () =>
                {
                    if (!paymentTermInternalId.HasValue)
                    {
                        return null;
                    }
                    return new PaymentTerm(paymentTermInternalId);
                });

            // The user lookup goes through GetUserIfExists, so a missing user record yields null
            // instead of failing at first access.
            var userId = dataReaderRow.GetIntValue("UserId");
            _user = new Lazy<User>(
                () =>
                    {
                        if (!userId.HasValue)
                        {
                            return null;
                        }
                        return GetUserIfExists(userId.Value);
                    });

            // Both ids are read here; each wrapper returns null for a null id. The sales team is
            // built without an existence check.
            var customerId = dataReaderRow.GetIntValue("CustomerId");
            var salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            _customer =
                new Lazy<Customer>(() =>
                    {
                        if (!customerId.HasValue)
                        {
                            return null;
                        }
                        return new Customer(customerId.Value);
                    });
            _salesTeam = new Lazy<SalesTeam>(
                () =>
                {
                    if (!salesTeamId.HasValue)
                    {
                        return null;
                    }
                    return new SalesTeam(salesTeamId.Value);
                });

            // The six codelist ids are read up front. Each factory below looks its value up in its
            // own compensation codelist.
            var codelist1 = dataReaderRow.GetIntValue("Codelist1");
            var codelist2 = dataReaderRow.GetIntValue("Codelist2");
            var codelist3 = dataReaderRow.GetIntValue("Codelist3");
            var codelist4 = dataReaderRow.GetIntValue("Codelist4");
            var codelist5 = dataReaderRow.GetIntValue("Codelist5");
            var codelist6 = dataReaderRow.GetIntValue("Codelist6");
            _codelistItem1 = new Lazy<CodelistItem>(
                () =>
                {
                    if (!codelist1.HasValue)
                    {
                        return null;
                    }
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationCodelist1, codelist1.Value);
                });

            _codelistItem2 = new Lazy<CodelistItem>(
                () =>
                {
                    if (!codelist2.HasValue)
                    {
                        return null;
                    }
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationCodelist2, codelist2.Value);
                });

            _codelistItem3 = new Lazy<CodelistItem>(
                () =>
                {
                    if (!codelist3.HasValue)
                    {
                        return null;
                    }
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationCodelist3, codelist3.Value);
                });

            _codelistItem4 = new Lazy<CodelistItem>(
                () =>
                {
                    if (!codelist4.HasValue)
                    {
                        return null;
                    }
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationCodelist4, codelist4.Value);
                });

            _codelistItem5 = new Lazy<CodelistItem>(
                () =>
                {
                    if (!codelist5.HasValue)
                    {
                        return null;
                    }
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationCodelist5, codelist5.Value);
                });

            _codelistItem6 = new Lazy<CodelistItem>(
                () =>
                {
                    if (!codelist6.HasValue)
                    {
                        return null;
                    }
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationCodelist6, codelist6.Value);
                });

            // Reserved fields are copied as nullable values without defaults.
            TReserved = dataReaderRow.GetStringValue("TReserved");
            LReserved = dataReaderRow.GetIntValue("LReserved");
            NReserved = dataReaderRow.GetDecimalValue("NReserved");

            // A fresh converter decodes the approval status string from the ApprovalItem join.
            var converter = new CompensationApprovalStatusToDbValueConverter();
            var approvalStatus = dataReaderRow.GetStringValue("ApprovalStatus");
            // No approval record means the left join returned null. That case maps to NotApplicable
            // instead of going through the converter.
            ApprovalStatus = approvalStatus != null ? converter.Convert(approvalStatus) : CompensationApprovalStatus.NotApplicable;

            // Rejection reason id from the approval join; it is resolved in the rejection reason
            // codelist only when the property is read.
            var rejectionReason = dataReaderRow.GetIntValue("RejectionReason");
            _rejectionReason = new Lazy<CodelistItem>(() =>
            {
                if (!rejectionReason.HasValue)
                {
                    return null;
                }
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationRejectionReason, rejectionReason.Value);
            });
        }
        /// <summary>
        /// Mirrors GetUserIfExists: checks existence first and returns null instead of constructing
        /// a Customer for an unknown id.
        /// </summary>
        private Customer GetCustomerIfExist(int customerId)
        {
            Customer customer = null;
            if (Customer.CheckIfExists(customerId))
            {
                customer = new Customer(customerId);
            }
            return customer;
        }
    }
}
