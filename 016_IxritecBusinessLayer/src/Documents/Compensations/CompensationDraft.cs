/*
 * Represents one compensation draft for a customer, pairing compensated rows with compensation
 * rows. A draft is either loaded from a saved order record by id or created new for a sales team,
 * an activity and a compensation type. Header values sit in Lazy fields, so stored ids become
 * objects only when first read. The repositories and item collections are also created lazily, and
 * most of them get a reference to this draft. Edit must run first: it opens edit mode, creates the
 * pricing repository and prepares a temporary record keyed by TemporaryCompensationInternalId.
 * Each header setter then writes through to that record and clears item validation results;
 * SaveAsDraft, SaveAsFinal and Print work from that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations.Repository;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
	/// <summary>
	/// Represents compensation draft document. 
	/// </summary>
	public class CompensationDraft
	{
		#region SQL statements

		/// <summary>
		/// Loads one draft header by ORD_TID. The left join to the extension table means the PO
		/// number, reserved fields and note come back null when no extension row exists. Signature
		/// and photo name come from the newest log row that is in draft status and has a non-null
		/// value. The four sums split the order rows by row type into compensation and compensated
		/// totals, each with and without tax. A sum over no matching rows is null, and the reader
		/// turns that into 0.
		/// </summary>
		private const string CompensationDraftStatement =
			@"
         select Order_tab.ORD_TID as CompensationInternalId,
                Order_tab.ORD_CompensationID as CompensationNumber,
                Order_tab.ORD_TotalWeight as TotalWeight,
                Order_tab.ORD_TotalVolume as TotalVolume,
                Order_tab.ORD_TotalD as TotalValue,
                Order_tab.ORD_Total as TotalValueWithoutVAT,
                Order_tab.ORD_DeliveryDate as OrdDeliveryDate,
                Order_tab.ORD_Delivery as OrdDelivery,
                Order_tab.ORD_Type as CompensationType,
                Order_tab.ORD_CL1 as Codelist1,
                Order_tab.ORD_CL2 as Codelist2,
                Order_tab.ORD_CL3 as Codelist3,
                Order_tab.ORD_CL4 as Codelist4,
                Order_tab.ORD_CL5 as Codelist5,
                Order_tab.ORD_CL6 as Codelist6,
                Order_tabExt.ORDE_PONumber as OrdCompensationPONumber,
                Order_tabExt.ORDE_TReserved as TReserved,
                Order_tabExt.ORDE_LReserved as LReserved,
                Order_tabExt.ORDE_NReserved as NReserved,
                Order_tabExt.ORDE_Note as Note,
                Order_tab.USR_ID as UserId,
                Order_tab.CUS_ID as CustomerId,
                Order_tab.ST_ID as SalesTeamId,
                Order_tab.APP_ID as ActivityId,            
                Order_tab.PT_ID as PaymentTermInternalId,
                (select Order_tabLog.ORDL_Signature
                   from Order_tabLog
                  where Order_tabLog.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog.ORDL_Status = @statusDraft
                    and Order_tabLog.ORDL_Signature is not null
                  order by Order_tabLog.ORDL_Date desc
                  limit 1
                ) as Signature,
                Order_tab.ORD_LastChange as LastChangedDate,
                (select Order_tabLog.ORDL_Photo_StorageFileName
                   from Order_tabLog
                  where Order_tabLog.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog.ORDL_Status = @statusDraft
                    and Order_tabLog.ORDL_Photo_StorageFileName is not null
               order by Order_tabLog.ORDL_Date desc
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
                    and OrderRow.ORDR_IntType = @compensatedIntType) as CompensatedTotalValueWithoutVAT                                                                  
         from Order_tab
             left outer join Order_tabExt
                on Order_tabExt.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @ordTid";

		/// <summary>
		/// Second query for a loaded draft: it reads the stored delivery date and the party ids,
		/// taking DST_ID as the wholesaler id. FillInitializationFields turns these into Lazy
		/// values.
		/// </summary>
		private const string InitCompensationStatement =
			@"
         select Order_tab.ORD_DeliveryDate as OrdDeliveryDate,
                Order_tab.ORD_BillTo_ID as OrdBillTo,
                Order_tab.ORD_ShipTo_ID as OrdShipTo,
                Order_tab.ORD_Payer_ID as OrdPayer,
                Order_tab.DST_ID as WholesalerId
         from Order_tab
         where Order_tab.ORD_TID = @ordTid";
		#endregion

		#region Private fields

		/// <summary>
		/// Repository used by SaveAsDraft, SaveAsFinal and Delete; its constructor runs on first
		/// use.
		/// </summary>
		private readonly Lazy<CompensationRepository>
			_compensationRepository;
		
		/// <summary>
		/// Repository that Print uses to store the draft and its activity before the print engine
		/// renders the template.
		/// </summary>
		private readonly Lazy<CompensationPrintingRepository>
			_compensationPrintingRepository;

		/// <summary>
		/// Supplies the default parties and the base prices; it is constructed with a reference to
		/// this draft.
		/// </summary>
		private readonly Lazy<CompensationInitializationRepository>
			_compensationInitializationRepository;

		/// <summary>
		/// Produces the draft and final validation results, the signature requirement, and the
		/// clearing of item custom and batch results after header changes.
		/// </summary>
		private readonly Lazy<ValidationRepository>
			_validationRepository;

		/// <summary>
		/// Warehouse helper; Edit calls its InitEditableUnload once the temporary record is ready.
		/// </summary>
		private readonly Lazy<CompensationWarehouseRepository>
			_compensationWarehouseRepository;

		/// <summary>
		/// Backing store for CompensatedItems; built once on first access in edit mode and bound to
		/// this draft.
		/// </summary>
		private readonly Lazy<EditableCompensatedItemCollection>
			_editableCompensatedItemCollection;

		/// <summary>
		/// Backing store for CompensationItems; built once on first access in edit mode and bound
		/// to this draft.
		/// </summary>
		private readonly Lazy<EditableCompensationItemCollection>
			_editableCompensationItemCollection;

		/// <summary>
		/// Target of every editable setter's write-through, keyed by
		/// TemporaryCompensationInternalId; Edit also uses it to insert or initialize the temporary
		/// record and to set totals.
		/// </summary>
		private readonly Lazy<CompensationTemporaryRepository>
			_compensationTemporaryRepository;

		/// <summary>
		/// Configuration source for the XML properties, the budget deduction type and the
		/// configuration checks; the Type setter initializes it.
		/// </summary>
		private readonly Lazy<CompensationConfigurationRepository>
			_compensationConfigurationRepository;

		/// <summary>
		/// Manual percentage per compensated item internal id, with at most one entry per id. It
		/// starts empty in both constructors and is used only through the three internal methods
		/// below.
		/// </summary>
		private readonly Dictionary<int, decimal>
			_percentageReasonManualyItems;

		/// <summary>
		/// Possible values for the six compensation codelists, each built for the draft's sales
		/// team on first read and reused afterwards.
		/// </summary>
		private readonly Lazy<CodelistItemCollection>
			_codelist1Collection;

		private readonly Lazy<CodelistItemCollection>
			_codelist2Collection;

		private readonly Lazy<CodelistItemCollection>
			_codelist3Collection;

		private readonly Lazy<CodelistItemCollection>
		   _codelist4Collection;

		private readonly Lazy<CodelistItemCollection>
		   _codelist5Collection;

		private readonly Lazy<CodelistItemCollection>
		   _codelist6Collection;

		/// <summary>
		/// Static, so the compensation type codelist is loaded at most once and shared by every
		/// draft; the default Lazy constructor makes that first load thread-safe.
		/// </summary>
		private static readonly Lazy<CodelistItemCollection>
			_availableCompensationType = new Lazy<CodelistItemCollection>(
				() => new CodelistItemCollection(CodelistItemId.CompensationType));

		/// <summary>
		/// The header values below are wrapped in Lazy so that a loaded draft resolves stored ids
		/// only when they are read. A setter replaces the whole Lazy with one that returns the new
		/// value.
		/// </summary>
		private Lazy<CustomerActivity>
			_activity;

		private Lazy<PaymentTerm>
			_paymentTerm;

		private Lazy<SalesTeam>
			_salesTeam;

		/// <summary>
		/// Type can be assigned only while this yields null; the Type setter throws otherwise.
		/// </summary>
		private Lazy<CodelistItem>
			_compensationType;

		/// <summary>
		/// The codelist values are assigned only when loading or by the setters; for a new draft
		/// they stay null, which is why the getters use ?.
		/// </summary>
		private Lazy<CodelistItem>
			_codelistItem1;

		private Lazy<CodelistItem>
			_codelistItem2;

		private Lazy<CodelistItem>
			_codelistItem3;

		private Lazy<CodelistItem>
			_codelistItem4;

		private Lazy<CodelistItem>
			_codelistItem5;

		private Lazy<CodelistItem>
			_codelistItem6;

		/// <summary>
		/// Always holds a date without time: both constructors and the DeliveryDate setter keep
		/// only the date part.
		/// </summary>
		private Lazy<DateTime>
			_deliveryDate;

		/// <summary>
		/// The party Lazies fall back to the initialization repository's defaults when no stored id
		/// exists.
		/// </summary>
		private Lazy<Customer>
			_wholesaler;

		private Lazy<Customer>
			_billTo;

		private Lazy<Customer>
			_shipTo;

		private Lazy<Customer>
			_payer;

		/// <summary>
		/// For new drafts and after Edit this is the activity's user. For a loaded draft it is null
		/// when the stored user id is null or when that user no longer exists.
		/// </summary>
		private Lazy<User>
			_user;

		/// <summary>
		/// Plain header values, copied straight from the loading query for saved drafts and left
		/// null for new ones.
		/// </summary>
		private string
			_deliveryNote;

		private string
			_compensationPoNumber;

		private string
			_tReserved;

		private int?
			_lReserved;

		private decimal?
			_nReserved;

		private string
			_note;

		/// <summary>
		/// Raw signature bytes: for a loaded draft the newest draft-status log signature, otherwise
		/// whatever the setter stored.
		/// </summary>
		private byte[]
			_signature;

		private string
			_photoName;

		/// <summary>
		/// Edit mode flag. It is false until Edit runs, and nothing here sets it back. The header
		/// setters other than Type, and the two item collection getters, throw
		/// InvalidOperationException while it is false.
		/// </summary>
		private bool
			_openEdit;

		/// <summary>
		/// Document customer supplied to both constructors, separate from the bill-to, ship-to and
		/// payer parties.
		/// </summary>
		private Customer
			_customer;

		#endregion //Private fields

		#region Construction / destruction

		/// <summary>
		/// Loads a saved draft by its order id. The id is assigned before the query because it is
		/// the ordTid parameter, and the same id as text becomes the temporary key. The draft
		/// starts outside edit mode, so reading is possible but changes need Edit.
		/// </summary>
		internal CompensationDraft(Customer customer, int compensationInternalId)
		{
			// Converts CompensationStatus.Draft into the stored log status value used by the
			// statusDraft parameter of the signature and photo sub-queries.
			CompensationStatusToDbValueConverter converter = new CompensationStatusToDbValueConverter();

			_customer = customer;

			CompensationDraftInternalId = compensationInternalId;

			TemporaryCompensationInternalId = compensationInternalId.ToString();

			VatTotals = new List<VatTotal>();

			// The two row type codes feed the total sub-queries; the reader row is disposed once
			// the header fields have been copied.
			using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
			                                       CompensationDraftStatement,
			                                       true,
			                                       new DbStringParameter("statusDraft",
			                                                             converter.Convert(CompensationStatus.Draft)),
			                                       new DbIntParameter("compensationIntType",
			                                                          (int)CompensationItemType.Compensation),
			                                       new DbIntParameter("compensatedIntType",
			                                                          (int)CompensationItemType.Compensated),
			                                       new DbIntParameter("ordTid", CompensationDraftInternalId)))
			
			{
				// A null row means no Order_tab record has this id; the constructor then fails
				// before any repository or collection field is set.
				if (dataReaderRow == null)
				{
					throw new RecordNotFoundException();
				}

				FillFieldsFromDataReader(dataReaderRow);
			}

			// Uses the SalesTeam property rather than a field, so the sales team is resolved from
			// the loaded id only when a codelist collection is first read.
			_codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist1,
			                                                                                  SalesTeam));
			_codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist2,
				                                                                                  SalesTeam));
			_codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist3,
				                                                                                  SalesTeam));
			_codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist4,
				                                                                                  SalesTeam));
			_codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist5,
				                                                                                  SalesTeam));
			_codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist6,
				                                                                                  SalesTeam));
			// These lambdas run on first access; the repositories that take this draft receive the
			// fully constructed instance at that point.
			_compensationRepository = new Lazy<CompensationRepository>(() => new CompensationRepository());

			_compensationPrintingRepository = new Lazy<CompensationPrintingRepository>(
				() => new CompensationPrintingRepository());

			_compensationInitializationRepository = new Lazy<CompensationInitializationRepository>(
				() => new CompensationInitializationRepository(this));

			_validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository(this));

			_compensationWarehouseRepository = new Lazy<CompensationWarehouseRepository>(
				() => new CompensationWarehouseRepository(this));

			_editableCompensatedItemCollection = new Lazy<EditableCompensatedItemCollection>(
				() => new EditableCompensatedItemCollection(this));

			_editableCompensationItemCollection = new Lazy<EditableCompensationItemCollection>(
				() => new EditableCompensationItemCollection(this));

			_compensationTemporaryRepository = new Lazy<CompensationTemporaryRepository>(
				() => new CompensationTemporaryRepository());

			_compensationConfigurationRepository = new Lazy<CompensationConfigurationRepository>(
				() => new CompensationConfigurationRepository(this));

			_percentageReasonManualyItems = new Dictionary<int, decimal>();
		}

		/// <summary>
		/// Creates a new, unsaved draft. It throws before assigning anything when the customer's
		/// data for this sales team has compensations blocked. CompensationDraftInternalId stays
		/// null, which later makes Edit insert a fresh temporary record instead of initializing one
		/// from stored data.
		/// </summary>
		internal CompensationDraft(Customer customer, SalesTeam salesTeam, CustomerActivity activity, CodelistItem compensationType)
		{
			if (customer.GetSTData(salesTeam).HasCompensationsBlocked)
			{
				throw new InvalidOperationException(
					"Can not add compensation because customer has blocking compensations!");
			}

			VatTotals = new List<VatTotal>();

			_customer = customer;

			// A fresh GUID string gives the unsaved draft a temporary key that cannot collide with
			// saved drafts, whose keys are their numeric ids.
			TemporaryCompensationInternalId = Guid.NewGuid().ToString();

			_activity = new Lazy<CustomerActivity>(() => activity);

			// User and payment term both derive from the activity passed here; Edit later replaces
			// the activity and user.
			_user = new Lazy<User>(() => activity.User);

			// The default payment term comes from the activity's customer, not from the customer
			// argument, looked up for this sales team.
			_paymentTerm = new Lazy<PaymentTerm>(() => GetDefaultPaymentTerm(activity, salesTeam));

			_salesTeam = new Lazy<SalesTeam>(() => salesTeam);

			_compensationType = new Lazy<CodelistItem>(() => compensationType);

			// Created before the party Lazies because they bind to its methods.
			_compensationInitializationRepository = new Lazy<CompensationInitializationRepository>(
				() => new CompensationInitializationRepository(this));

			// Reading .Value here constructs the initialization repository immediately; only the
			// default lookups are deferred until each party is first read.
			_wholesaler = new Lazy<Customer>(_compensationInitializationRepository.Value.GetDefaultWholesaler);

			_billTo = new Lazy<Customer>(_compensationInitializationRepository.Value.GetDefaultBillTo);

			_shipTo = new Lazy<Customer>(_compensationInitializationRepository.Value.GetDefaultShipTo);

			_payer = new Lazy<Customer>(_compensationInitializationRepository.Value.GetDefaultPayer);

			// Today's date without the time part until the setter changes it.
			_deliveryDate = new Lazy<DateTime>(() => CurrentDateTime.Instance.Get().Date);

			// Uses the salesTeam argument directly, whereas the loading constructor goes through
			// the SalesTeam property.
			_codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist1,
			                                                                                  salesTeam));
			_codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist2,
			                                                                                  salesTeam));
			_codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist3,
			                                                                                  salesTeam));
			_codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist4,
				                                                                                  salesTeam));
			_codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist5,
				                                                                                  salesTeam));
			_codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
			                                                                                  CodelistItemId
				                                                                                  .
				                                                                                  CompensationCodelist6,
				                                                                                  salesTeam));
			_compensationRepository = new Lazy<CompensationRepository>(() => new CompensationRepository());

			_compensationPrintingRepository = new Lazy<CompensationPrintingRepository>(
				() => new CompensationPrintingRepository());

			_validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository(this));

			_compensationWarehouseRepository = new Lazy<CompensationWarehouseRepository>(
				() => new CompensationWarehouseRepository(this));

			_editableCompensatedItemCollection = new Lazy<EditableCompensatedItemCollection>(
				() => new EditableCompensatedItemCollection(this));

			_editableCompensationItemCollection = new Lazy<EditableCompensationItemCollection>(
				() => new EditableCompensationItemCollection(this));

			_compensationTemporaryRepository = new Lazy<CompensationTemporaryRepository>(
				() => new CompensationTemporaryRepository());

			_compensationConfigurationRepository = new Lazy<CompensationConfigurationRepository>(
				() => new CompensationConfigurationRepository(this));

			_percentageReasonManualyItems = new Dictionary<int, decimal>();
		}

		#endregion //Construction / destruction

		#region Public agregated properties

		/// <summary>
		/// Gets the internal ID of the saved draft. 
		/// Empty if not saved yet. 
		/// </summary>
		public int? CompensationDraftInternalId { get; internal set; }

		/// <summary>
		/// Gets the compensation number.
		/// </summary>
		public string CompensationNumber { get; internal set; }

		/// <summary>
		/// Compensation total value.
		/// </summary>
		public decimal TotalValue { get; internal set; }

		/// <summary>
		/// Compensation total value without vat.
		/// </summary>
		public decimal TotalValueWithoutVAT { get; internal set; }

        /// <summary>
        /// Compensating total value.
        /// </summary>
        public decimal CompensatingTotalValue { get; internal set; }

        /// <summary>
        /// Compensating total value without vat.
        /// </summary>
        public decimal CompensatingTotalValueWithoutVAT { get; internal set; }

        /// <summary>
        /// Compensated total value.
        /// </summary>
        public decimal CompensatedTotalValue { get; internal set; }

        /// <summary>
        /// Compensated total value without vat.
        /// </summary>
        public decimal CompensatedTotalValueWithoutVAT { get; internal set;}

        /// <summary>
        /// Delivery note.
        /// </summary>
        public string DeliveryNote
		{
			get { return _deliveryNote; }
			set
			{
				// Header setters follow one pattern: they refuse changes outside edit mode, keep
				// the new value, write it to the temporary record, and then drop item custom and
				// batch validation results so that these are recomputed against the new header.
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_deliveryNote = value;

				CompensationTemporaryRepository.UpdateCompensationDeliveryRemark(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Delivery date.
		/// </summary>
		public DateTime DeliveryDate
		{
			get { return _deliveryDate.Value; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				// The getter keeps only the date part; the temporary repository receives the value
				// exactly as given.
				_deliveryDate = new Lazy<DateTime>(() => value.Date);

				CompensationTemporaryRepository.UpdateCompensationDeliveryDate(TemporaryCompensationInternalId, value);

				// Base prices are set again before all items are reinitialized. Edit assigns
				// CompensationPricingRepository right after opening edit mode, so it is available
				// on this path.
				_compensationInitializationRepository.Value.SetOfBasePrices();

				CompensationPricingRepository.ReinitializationAllItems();
				
				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Compensation payment term.
		/// </summary>
		public PaymentTerm PaymentTerm
		{
			get {
				return _paymentTerm.Value;
			}

			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				// PaymentTerm only writes through and clears validation; unlike Wholesaler and
				// DeliveryDate it causes no repricing.
				_paymentTerm = new Lazy<PaymentTerm>(() => value);

				CompensationTemporaryRepository.UpdateCompensationPaymentTerm(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Compensation wholesaler.
		/// </summary>
		[MandatoryField]
		public Customer Wholesaler
		{
			get {
				return _wholesaler.Value;
			}

			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_wholesaler = new Lazy<Customer>(() => value);

				CompensationTemporaryRepository.UpdateCompensationWholesaler(TemporaryCompensationInternalId, value);

				// Changing the wholesaler triggers the same base price reset and item
				// reinitialization as a delivery date change, in the same order.
				_compensationInitializationRepository.Value.SetOfBasePrices();

				CompensationPricingRepository.ReinitializationAllItems();

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Compensation billed to customer.
		/// </summary>
		public Customer BillTo
		{
			get {
				return _billTo.Value;
			}

			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_billTo = new Lazy<Customer>(() => value);

				CompensationTemporaryRepository.UpdateCompensationBillTo(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Compensation shipping customer.
		/// </summary>
		public Customer ShipTo
		{
			get {
				return _shipTo.Value;
			}

			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_shipTo = new Lazy<Customer>(() => value);

				CompensationTemporaryRepository.UpdateCompensationShipTo(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Compensation payer customer.
		/// </summary>
		public Customer Payer
		{
			get {
				return _payer.Value;
			}

			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_payer = new Lazy<Customer>(() => value);

				CompensationTemporaryRepository.UpdateCompensationPayer(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// User who created compensation.
		/// </summary>
		public User User
		{
			// Read-only here; the user changes only when Edit supplies a new activity.
			get { return _user.Value; }
		}

		/// <summary>
		/// Compensation purchase order number.
		/// </summary>
		public string CompensationPONumber
		{
			get { return _compensationPoNumber; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_compensationPoNumber = value;

				CompensationTemporaryRepository.UpdateCompensationPoNumber(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the signature.
		/// </summary>
		public byte[] Signature
		{
			get { return _signature; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}
				_signature = value;

				CompensationTemporaryRepository.UpdateCompensationSignature(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// The name of the photo related to the compensation
		/// stored in the Back Office file storage.
		/// </summary>
		public string PhotoName
		{
			get { return _photoName; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_photoName = value;

				CompensationTemporaryRepository.UpdateCompensationPhoto(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets products available to compensated item (product must have AllowCompensation flag set).
		/// </summary>
		public ProductCollection AvailableCompensationProducts
		{
			get
			{
				// Builds a new collection on every read, passing the usable-for-compensation flag;
				// the compensated list below passes null instead.
				return new ProductCollection(this, ProductSTData.FlagUsableForCompensation);
			}
		}

		/// <summary>
		/// Gets products allowed to be compensated.
		/// </summary>
		public ProductCollection AvailableCompensatedProducts
		{
			get { return new ProductCollection(this, null); }
		}

		/// <summary>
		/// Gets collection of compensated items. 
		/// Throws InvalidOperationException if the document is not in edit mode. 
		/// </summary>
		public EditableCompensatedItemCollection CompensatedItems
		{
			get
			{
				// Unlike the header getters, both item collections require edit mode, so they
				// cannot be reached before Edit has prepared the temporary record.
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				return _editableCompensatedItemCollection.Value;
			}
		}

		/// <summary>
		/// Gets collection of compensation items. 
		/// Throws InvalidOperationException if the document is not in edit mode. 
		/// </summary>
		public EditableCompensationItemCollection CompensationItems
		{
			get
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				return _editableCompensationItemCollection.Value;
			}
		}

		/// <summary>
		/// Gets the configuration XML used by the document.
		/// </summary>
		public string ActualConfigurationXml
		{
			// Delegates to the configuration repository, which creates it on first access.
			get { return CompensationConfigurationRepository.ConfigurationXml; }
		}

		/// <summary>
		/// Gets the default configuration XML.
		/// </summary>
		public string DefaultConfigurationXml
		{
			get { return CompensationConfigurationRepository.DefaultConfigurationXml; }
		}

		/// <summary>
		/// Gets the possible values for the first codelist.
		/// </summary>
		public CodelistItemCollection Codelist1PossibleValues
		{
			// Each possible-values collection is built on first read for the draft's sales team
			// and then reused.
			get { return _codelist1Collection.Value; }
		}

		/// <summary>
		/// Gets the possible values for the second codelist.
		/// </summary>
		public CodelistItemCollection Codelist2PossibleValues
		{
			get { return _codelist2Collection.Value; }
		}

		/// <summary>
		/// Gets the possible values for the third codelist.
		/// </summary>
		public CodelistItemCollection Codelist3PossibleValues
		{
			get { return _codelist3Collection.Value; }
		}

		/// <summary>
		/// Gets the possible values for the fourth codelist.
		/// </summary>
		public CodelistItemCollection Codelist4PossibleValues
		{
			get { return _codelist4Collection.Value; }
		}

		/// <summary>
		/// Gets the possible values for the fifth codelist.
		/// </summary>
		public CodelistItemCollection Codelist5PossibleValues
		{
			get { return _codelist5Collection.Value; }
		}

		/// <summary>
		/// Gets the possible values for the sixth codelist.
		/// </summary>
		public CodelistItemCollection Codelist6PossibleValues
		{
			get { return _codelist6Collection.Value; }
		}

		/// <summary>
		/// Gets the label of the first codelist.
		/// </summary>
		public static string Codelist1Label
		{
			// The labels are static and are read through CustomLabelLoader on every access,
			// without any draft instance.
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist1); }
		}

		/// <summary>
		/// Gets the label of the second codelist.
		/// </summary>
		public static string Codelist2Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist2); }
		}

		/// <summary>
		/// Gets the label of the third codelist.
		/// </summary>
		public static string Codelist3Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist3); }
		}

		/// <summary>
		/// Gets the label of the fourth codelist.
		/// </summary>
		public static string Codelist4Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist4); }
		}

		/// <summary>
		/// Gets the label of the fifth codelist.
		/// </summary>
		public static string Codelist5Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist5); }
		}

		/// <summary>
		/// Gets the label of the sixth codelist.
		/// </summary>
		public static string Codelist6Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCodelist6); }
		}

		/// <summary>
		/// Gets the label of the  text field.
		/// </summary>
		public static string TextFieldLabel
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCustomText); }
		}

		/// <summary>
		/// Gets the label of the custom integer field.
		/// </summary>
		public static string IntegerFieldLabel
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCustomInteger); }
		}

		/// <summary>
		/// Gets the label of the custom decimal field.
		/// </summary>
		public static string DecimalFieldLabel
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationCustomDecimal); }
		}

		/// <summary>
		/// Gets or sets the value of the first codelist.
		/// </summary>
		public CodelistItem Codelist1Value
		{
			// ?. returns null for a new draft where no value was set. For a loaded draft the Lazy
			// resolves the stored id and yields null when that id was null.
			get { return _codelistItem1?.Value; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_codelistItem1 = new Lazy<CodelistItem>(() => value);

				CompensationTemporaryRepository.UpdateCompensationCodelist1(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the value of the second codelist.
		/// </summary>
		public CodelistItem Codelist2Value
		{
			get { return _codelistItem2?.Value; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_codelistItem2 = new Lazy<CodelistItem>(() => value);

				CompensationTemporaryRepository.UpdateCompensationCodelist2(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the value of the third codelist.
		/// </summary>
		public CodelistItem Codelist3Value
		{
			get { return _codelistItem3?.Value; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_codelistItem3 = new Lazy<CodelistItem>(() => value);

				CompensationTemporaryRepository.UpdateCompensationCodelist3(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the value of the fourth codelist.
		/// </summary>
		public CodelistItem Codelist4Value
		{
			get { return _codelistItem4?.Value; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_codelistItem4 = new Lazy<CodelistItem>(() => value);

				CompensationTemporaryRepository.UpdateCompensationCodelist4(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the value of the fifth codelist.
		/// </summary>
		public CodelistItem Codelist5Value
		{
			get { return _codelistItem5?.Value; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_codelistItem5 = new Lazy<CodelistItem>(() => value);

				CompensationTemporaryRepository.UpdateCompensationCodelist5(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the value of the sixth codelist.
		/// </summary>
		public CodelistItem Codelist6Value
		{
			get { return _codelistItem6?.Value; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_codelistItem6 = new Lazy<CodelistItem>(() => value);

				CompensationTemporaryRepository.UpdateCompensationCodelist6(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the custom text field value.
		/// </summary>
		public string TReserved
		{
			get { return _tReserved; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_tReserved = value;

				// The text, integer and decimal custom fields go to the temporary record through
				// their own update methods; null is passed through as is.
				CompensationTemporaryRepository.UpdateCompensationTextField(TemporaryCompensationInternalId,
				                                                         value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the custom integer field value.
		/// </summary>
		public int? LReserved
		{
			get { return _lReserved; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_lReserved = value;

				CompensationTemporaryRepository.UpdateCompensationIntegerField(TemporaryCompensationInternalId,
				                                                                value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the custom decimal field value.
		/// </summary>
		public decimal? NReserved
		{
			get { return _nReserved; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_nReserved = value;

				CompensationTemporaryRepository.UpdateCompensationDecimalField(TemporaryCompensationInternalId,
                                                                                value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets or sets the note.
		/// </summary>
		public string Note
		{
			get { return _note; }
			set
			{
				if (!_openEdit)
				{
					throw new InvalidOperationException();
				}

				_note = value;

				CompensationTemporaryRepository.UpdateCompensationNote(TemporaryCompensationInternalId, value);

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets the timestamp of the last change. Empty if not saved yet.
		/// </summary>
		public DateTime? LastChangedDate { get; internal set; }

		/// <summary>
		/// Gets the compensation type. Values are returned from the compensation type codelist.
		/// </summary>
		public CodelistItem Type
		{
			// For a loaded draft this resolves the stored type id on first read; a null id yields
			// null.
			get { return _compensationType.Value; }
			set
			{
				// Type can be set only while it has no value, so a draft created or loaded with a
				// type throws here. Unlike the other setters it does not check edit mode.
				if (_compensationType.Value != null)
				{
					throw new InvalidOperationException();
				}

				_compensationType = new Lazy<CodelistItem>(() => value);

				// Configuration is initialized only after the new type is in place, then item
				// validation results are cleared.
				CompensationConfigurationRepository.InitConfiguration();

				_validationRepository.Value.ClearAllItemCustomAndBatchValidationResults();
			}
		}

		/// <summary>
		/// Gets the sales team the compensation belongs to.
		/// </summary>
		public SalesTeam SalesTeam
		{
			get { return _salesTeam.Value; }
		}

		/// <summary>
		/// Gets whether the customer signature is mandatory. Signature configuration set on sales team level.
		/// </summary>
		public bool IsSignatureMandatory
		{
		    // The signature requirement is worked out by the validation repository on each read.
		    get { return _validationRepository.Value.GetIsSignatureMandatory(); }
		}

		/// <summary>
		/// Gets the all available compensation type.
		/// </summary>
		public static CodelistItemCollection AllAvailableCompensationTypes
		{
			get { return _availableCompensationType.Value; }
		}

		#endregion //Public agregated properties

		#region Internal properties

		internal DateTime? PricingDate
		{
			get
			{
				// Returns DeliveryDate, a date at midnight, when the configured mode is
				// DeliveryDate; otherwise it returns the current CurrentDateTime value without
				// truncation.
				return Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate) ? DeliveryDate : CurrentDateTime.Instance.Get();
			}
		}

		internal CompensationConfigurationRepository CompensationConfigurationRepository
		{
			get { return _compensationConfigurationRepository.Value; }
		}

		/// <summary>
		/// Assigned by Edit and null before the first Edit call. The setters that reprice items
		/// reach it only after passing the edit mode check.
		/// </summary>
		internal CompensationPricingRepository CompensationPricingRepository { get; set; }

		internal static string StatusIdentifier
		{
			get { return "Draft"; }
		}

		internal static string IntTypeIdentifier
		{
			get { return "Compensation"; }
		}

		/// <summary>
		/// Filled from the loading query and nullable; the new-draft constructor leaves it null.
		/// </summary>
		internal decimal? GrossWeight { get; set; }

		internal decimal? TotalVolume { get; set; }

		/// <summary>
		/// Key of the temporary record: the saved id as text for loaded drafts, or a new GUID
		/// string for new ones.
		/// </summary>
		internal string TemporaryCompensationInternalId { get; private set; }

		/// <summary>
		/// For a loaded draft this is built lazily from the stored activity id, or null when that
		/// id is null; Edit replaces it with the activity it receives.
		/// </summary>
		internal CustomerActivity Activity
		{
			get { return _activity.Value; }
		}

		internal Customer Customer
		{
			get { return _customer; }
		}

		internal decimal CentRoundingValue { get; set; }

		/// <summary>
		/// Starts as an empty list in both constructors.
		/// </summary>
		internal List<VatTotal> VatTotals { get; set; }

		internal EditableUnload EditableUnload { get; set; }

		internal CompensationWarehouseRepository CompensationWarehouseRepository
		{
			get { return _compensationWarehouseRepository.Value; }
		}

		/// <summary>
		/// Public although grouped with internal members; read from the configuration repository on
		/// each access.
		/// </summary>
		public BudgetDeductionType BudgetDeductionType
		{
			get { return CompensationConfigurationRepository.GetBudgetDeduction(); }
		}

		internal CompensationTemporaryRepository CompensationTemporaryRepository
		{
			get { return _compensationTemporaryRepository.Value; }
		}

		internal CompensationInitializationRepository CompensationInitializationRepository
		{
			get { return _compensationInitializationRepository.Value; }
		}

		internal ValidationRepository ValidationRepository
		{
			get { return _validationRepository.Value; }
		}

		#endregion //Internal properties

		#region Public methods

		/// <summary>
		/// Saves the document in draft status.
		/// </summary>
		public void SaveAsDraft()
		{
			// Uses the draft validation rather than Validate(true); any failing result stops the
			// save with InvalidOperationException.
			if (!ValidateAsDraft().Result)
			{
				throw new InvalidOperationException();
			}

			_compensationRepository.Value.SaveCompensationDraft(this);
		}

		/// <summary>
		/// Print the document.
		/// </summary>
		public PrintFile Print(CompensationPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
		{
			// Edit mode is required. The printing repository saves the draft with its activity
			// first, and the print engine then receives the temporary key under the
			// CompensationInternalID parameter.
			if (!_openEdit)
			{
				throw new InvalidOperationException();
			}

			_compensationPrintingRepository.Value.Save(this, Activity);

			// The returned file carries the engine output together with the template, export type
			// and document customer.
			return new PrintFile(
				BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate,
				                                                      printEngineExportType,
				                                                      new PrintEngineParameter(
					                                                      "CompensationInternalID",
					                                                      TemporaryCompensationInternalId)),
				printTemplate,
				printEngineExportType,
				Customer);
		}

		/// <summary>
		/// Saves the document as final.
		/// Make sure all necessary fields are filled in before calling this method.
		/// Throws InvalidOperationException if there still are validation errors.
		/// </summary>
		public FinalCompensation SaveAsFinal()
		{
			// Reading Wholesaler may run its Lazy default or existence lookup. A null result stops
			// the save before validation runs.
			if (Wholesaler == null)
			{
				throw new InvalidOperationException("Wholesaler is empty !");
			}

			// Validation runs with the signature configuration included; any failing result throws
			// before the repository creates the final compensation.
			if (!Validate(true).Result)
			{
				throw new InvalidOperationException();
			}

			return _compensationRepository.Value.SaveFinalCompensation(this);
		}

		/// <summary>
		/// Validates the document.
		/// </summary>
		public CompensationValidation Validate(bool includeSignatureConfiguration)
		{
			return _validationRepository.Value.GetCompensationValidation(includeSignatureConfiguration);
		}

		/// <summary>
		/// Validates the document.
		/// </summary>
		public CompensationValidation ValidateAsDraft()
		{
			return _validationRepository.Value.GetCompensationDraftValidation();
		}

		/// <summary>
		/// Checks the used configuration and its customizations.
		/// </summary>
		public CompensationConfigurationAndCustomizationError ValidateConfigurationAndCustomization()
		{
			return CompensationConfigurationRepository.CheckConfigurationAndCustomizationValidation();
		}

		/// <summary>
		/// Application use this method in case that is impossible to load used configuration.
		/// </summary>
		public void SwitchActualConfigurationToDefaultConfiguration()
		{
			CompensationConfigurationRepository.SwitchUsedConfigurationToDefaultConfiguration();
		}

		/// <summary>
		/// Edits the document - sets it into a edit mode.
		/// </summary>
		public void Edit(CustomerActivity activity)
		{
			// Only the first call has any effect; later calls, even with another activity, are
			// ignored. It opens edit mode, switches activity and user to the given activity and
			// creates the pricing repository before preparing the temporary record.
			if (!_openEdit)
			{
				_openEdit = true;
				_activity = new Lazy<CustomerActivity>(() => activity);
				_user = new Lazy<User>(() => activity.User);

				CompensationPricingRepository = new CompensationPricingRepository(this);

				// A saved draft initializes the temporary table from its stored data, sets base
				// prices and reinitializes all items. A new draft inserts a fresh temporary record
				// and only sets base prices, because its item collections were unreachable before
				// edit mode.
				if (CompensationDraftInternalId.HasValue)
				{
					_compensationTemporaryRepository.Value.InitTemporaryTable(this);
					_compensationInitializationRepository.Value.SetOfBasePrices();
					CompensationPricingRepository.ReinitializationAllItems();
				}
				else
				{
					_compensationTemporaryRepository.Value.InsertNewCompensation(this);
					_compensationInitializationRepository.Value.SetOfBasePrices();
				}

				// Totals and the editable unload are set up on both paths, after the temporary
				// record exists.
				CompensationTemporaryRepository.SetTotalsCompensation(this);

				CompensationWarehouseRepository.InitEditableUnload();
			}
		}

		/// <summary>
		/// Deletes the compensation.
		/// </summary>
		public void Delete()
		{
			// There is no edit mode check; the whole draft is handed to the repository.
			_compensationRepository.Value.Delete(this);
		}

		/// <summary>
		/// Gets base price valid for the document.
		/// </summary>
		public decimal GetBasePrice(Product product)
		{
			// Looks up the base price by the product's internal id through the initialization
			// repository.
			return _compensationInitializationRepository.Value.InitializationBasePrice(product.ProductInternalId);
		}

		/// <summary>
		/// Gets the last final compensation created by current user wiht same type or returns null if not exists.
		/// </summary>
		public FinalCompensation GetLastFinalCompensationOfSameType()
		{
			// Filters by this draft's user and type, loads the collection returned by the
			// customer's FinalCompensations with that filter, and returns its first item or null
			// when nothing matches. Which item comes first depends on that collection's own
			// ordering.
			FinalCompensationCollectionFilterBuilder filterBuilder = new FinalCompensationCollectionFilterBuilder();
			filterBuilder.FilterFinalCompensationsCreatedByUser(_user.Value);
			filterBuilder.FilterFinalCompensationsWithTypes(new[] { _compensationType.Value });

			FinalCompensationCollection filterFinalCompensationCollection = _customer.FinalCompensations;

			filterFinalCompensationCollection.LoadItems(filterBuilder);

			return filterFinalCompensationCollection.FirstOrDefault();
		}

		#endregion //Public methods

		#region Internal methods

		/// <summary>
		/// Adds or overwrites: calling with id 5 and 10, then with id 5 and 12.5, leaves one entry,
		/// 12.5.
		/// </summary>
		internal void AddPercentageReasonManualyItem(int compensatedItemInternalId, decimal percentageValue)
		{
			if (!_percentageReasonManualyItems.Keys.Contains(compensatedItemInternalId))
			{
				_percentageReasonManualyItems.Add(compensatedItemInternalId, percentageValue);
				return;
			}

			_percentageReasonManualyItems[compensatedItemInternalId] = percentageValue;
		}

		/// <summary>
		/// Removing an id that has no entry does nothing.
		/// </summary>
		internal void RemovePercentageReasonManualyItem(int compensatedItemInternalId)
		{
			if (_percentageReasonManualyItems.Keys.Contains(compensatedItemInternalId))
			{
				_percentageReasonManualyItems.Remove(compensatedItemInternalId);
			}
		}

		/// <summary>
		/// Returns null, not zero, for ids without a manual percentage, so callers can tell that
		/// case apart from an entry of 0.
		/// </summary>
		internal decimal? GetPercentageReasonManualyItem(int compensatedItemInternalId)
		{
			decimal? percentageValue = default(decimal?);

			if (_percentageReasonManualyItems.Keys.Contains(compensatedItemInternalId))
			{
				percentageValue = _percentageReasonManualyItems[compensatedItemInternalId];
			}

			return percentageValue;
		}
		
		#endregion //Internal methods

		#region Private methods

		/// <summary>
		/// Returns null when the stored user no longer exists instead of building a User for a
		/// missing id.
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
		/// Copies the header from the loading query. Totals fall back to 0 when null, while weight,
		/// volume and the reserved fields stay nullable. Codelist, type, activity, user, sales team
		/// and payment term ids are captured in locals so their objects are built only on first
		/// read. It ends by running the second query for the parties and the delivery date.
		/// </summary>
		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			// Overwrites the id set by the constructor with the same value read back from the row.
			CompensationDraftInternalId = dataReaderRow.GetIntValue("CompensationInternalId");

			CompensationNumber = dataReaderRow.GetStringValue("CompensationNumber");

			TotalValue = dataReaderRow.GetDecimalValue("TotalValue") ?? 0.0M;

			LastChangedDate = dataReaderRow.GetDateTimeValue("LastChangedDate");

			TotalValueWithoutVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutVAT") ?? 0.0M;

			GrossWeight = dataReaderRow.GetDecimalValue("TotalWeight");

			TotalVolume = dataReaderRow.GetDecimalValue("TotalVolume");

			_deliveryNote = dataReaderRow.GetStringValue("OrdDelivery");

			_compensationPoNumber = dataReaderRow.GetStringValue("OrdCompensationPONumber");

			_tReserved = dataReaderRow.GetStringValue("TReserved");

			_lReserved = dataReaderRow.GetIntValue("LReserved");

			_nReserved = dataReaderRow.GetDecimalValue("NReserved");

			_note = dataReaderRow.GetStringValue("Note");

			_signature = dataReaderRow.GetBlobValue("Signature");

			_photoName = dataReaderRow.GetStringValue("PhotoName");

			// Ids are captured in locals so each Lazy below resolves its own value later, after
			// the reader row has been disposed.
			int? codelist1 = dataReaderRow.GetIntValue("Codelist1");

			int? codelist2 = dataReaderRow.GetIntValue("Codelist2");

			int? codelist3 = dataReaderRow.GetIntValue("Codelist3");

			int? codelist4 = dataReaderRow.GetIntValue("Codelist4");

			int? codelist5 = dataReaderRow.GetIntValue("Codelist5");

			int? codelist6 = dataReaderRow.GetIntValue("Codelist6");

			_codelistItem1 = new Lazy<CodelistItem>(() => codelist1 == null
			                                              ? null
			                                              : CodelistItemCollection
				                                              .GetCodelistItem(
					                                              CodelistItemId
						                                              .CompensationCodelist1,
					                                              codelist1.Value));

			_codelistItem2 = new Lazy<CodelistItem>(() => codelist2 == null
			                                              ? null
			                                              : CodelistItemCollection
				                                              .GetCodelistItem(
					                                              CodelistItemId
						                                              .CompensationCodelist2,
					                                              codelist2.Value));

			_codelistItem3 = new Lazy<CodelistItem>(() => codelist3 == null
			                                              ? null
			                                              : CodelistItemCollection
				                                              .GetCodelistItem(
					                                              CodelistItemId
						                                              .CompensationCodelist3,
					                                              codelist3.Value));

			_codelistItem4 = new Lazy<CodelistItem>(() => codelist4 == null
			                                              ? null
			                                              : CodelistItemCollection
				                                              .GetCodelistItem(
					                                              CodelistItemId
						                                              .CompensationCodelist4,
					                                              codelist4.Value));

			_codelistItem5 = new Lazy<CodelistItem>(() => codelist5 == null
			                                              ? null
			                                              : CodelistItemCollection
				                                              .GetCodelistItem(
					                                              CodelistItemId
						                                              .CompensationCodelist5,
					                                              codelist5.Value));

			_codelistItem6 = new Lazy<CodelistItem>(() => codelist6 == null
			                                              ? null
			                                              : CodelistItemCollection
				                                              .GetCodelistItem(
					                                              CodelistItemId
						                                              .CompensationCodelist6,
					                                              codelist6.Value));

			// These come from the sub-query sums. When a row type has no rows the sum is null and
			// the total becomes 0; for example, a draft with only compensated rows shows
			// CompensatingTotalValue 0.
			CompensatingTotalValue = dataReaderRow.GetDecimalValue("CompensationTotalValue") ?? 0.0M;

			CompensatingTotalValueWithoutVAT =
				dataReaderRow.GetDecimalValue("CompensationTotalValueWithoutVAT") ?? 0.0M;

			CompensatedTotalValue = dataReaderRow.GetDecimalValue("CompensatedTotalValue") ?? 0.0M;

			CompensatedTotalValueWithoutVAT =
				dataReaderRow.GetDecimalValue("CompensatedTotalValueWithoutVAT") ?? 0.0M;

			int? compensationTypeId = dataReaderRow.GetIntValue("CompensationType");

			_compensationType = new Lazy<CodelistItem>(() => compensationTypeId == null
			                                                 ? null
			                                                 : CodelistItemCollection
				                                                 .GetCodelistItem(
					                                                 CodelistItemId
						                                                 .CompensationType,
					                                                 compensationTypeId.Value));

			// The activity, user, sales team and payment term all follow the same rule: a null
			// stored id gives null, otherwise an object built from the id on first read.
			int? activityId = dataReaderRow.GetIntValue("ActivityId");

			_activity =
				new Lazy<CustomerActivity>(
					() => activityId == null ? null : new CustomerActivity(activityId.Value));

			int? userId = dataReaderRow.GetIntValue("UserId");

			_user =
				new Lazy<User>(
					() => userId == null ? null : GetUserIfExists(userId.Value));

			int? salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");

			_salesTeam =
				new Lazy<SalesTeam>(
					() => salesTeamId == null ? null : new SalesTeam(salesTeamId.Value));

			int? paymentTermInternalId = dataReaderRow.GetIntValue("PaymentTermInternalId");

			_paymentTerm =
				new Lazy<PaymentTerm>(
					() => paymentTermInternalId == null ? null : new PaymentTerm(paymentTermInternalId.Value));

			// Runs only after CompensationDraftInternalId has been set above, since the second
			// query uses it.
			FillInitializationFields();
		}

		/// <summary>
		/// Runs InitCompensationStatement for the same order id and turns each stored party id and
		/// the delivery date into a Lazy value.
		/// </summary>
		private void FillInitializationFields()
		{
			using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
				InitCompensationStatement,
				true,
				new DbIntParameter("ordTid", CompensationDraftInternalId)))
			{
				int? wholesalerId = dataReaderRow.GetIntValue("WholesalerId");

				// A null id falls back to the default wholesaler. An id whose wholesaler no longer
				// exists yields null, and any other id builds the customer. Wholesalers are
				// checked with CheckWholesalerIfExists, the other parties with CheckIfExists.
				_wholesaler = new Lazy<Customer>(() =>
				                                 wholesalerId == null
				                                 ? _compensationInitializationRepository.Value.GetDefaultWholesaler()
				                                 : !Customer.CheckWholesalerIfExists(wholesalerId.Value)
					                                   ? null
					                                   : new Customer(wholesalerId.Value));

				int? billToId = dataReaderRow.GetIntValue("OrdBillTo");

				// Bill-to, ship-to and payer follow the same rule: a null id gives the default, an
				// unknown id gives null.
				_billTo = new Lazy<Customer>(() =>
				                             billToId == null
					                             ? _compensationInitializationRepository.Value.GetDefaultBillTo()
					                             : !Customer.CheckIfExists(billToId.Value)
						                               ? null
						                               : new Customer(billToId.Value));

				int? shipToId = dataReaderRow.GetIntValue("OrdShipTo");

				_shipTo = new Lazy<Customer>(() =>
				                             shipToId == null
					                             ? _compensationInitializationRepository.Value.GetDefaultShipTo()
					                             : !Customer.CheckIfExists(shipToId.Value)
						                               ? null
						                               : new Customer(shipToId.Value));

				int? payerId = dataReaderRow.GetIntValue("OrdPayer");

				_payer = new Lazy<Customer>(() =>
				                            payerId == null
					                            ? _compensationInitializationRepository.Value.GetDefaultPayer()
					                            : !Customer.CheckIfExists(payerId.Value)
						                              ? null
						                              : new Customer(payerId.Value));

				DateTime? deliveryDate = dataReaderRow.GetDateTimeValue("OrdDeliveryDate");

				// A missing or past delivery date becomes today, and a future date is kept. For
				// example, a draft saved for yesterday reopens dated today, while one saved for
				// next week keeps that date. The check runs on first read, so today means the day
				// of that read.
				_deliveryDate = new Lazy<DateTime>(() =>
													deliveryDate == null
					                                   ? CurrentDateTime.Instance.Get().Date
					                                   : deliveryDate.Value.Date >= CurrentDateTime.Instance.Get().Date
							                                 ? deliveryDate.Value.Date
							                                 : CurrentDateTime.Instance.Get().Date);
			}
		}

		private static PaymentTerm GetDefaultPaymentTerm(CustomerActivity activity, SalesTeam salesTeam)
		{
			// Takes the default payment term from the activity's customer data for the given sales
			// team.
			return activity.Customer.GetSTData(salesTeam).DefaultPaymentTerm;
		}
		#endregion //Private methods
	}
}
