/*
 * Loads one customer row, with its default address and default contact, and exposes the customer's
 * data, related records and actions. The constructor runs one query, fills the properties, then
 * sets up Lazy wrappers so each related collection is built on first access and reused by this
 * instance. Some lookups are cached in fields instead: open items per user, listing state per
 * sales team, product-existence checks, and objectives per activity. Other methods run small
 * parameterised queries or pass this instance to the constructor of a collection or draft. Static
 * state is shared by all instances: the configuration repository (replaceable by a reset) and the
 * twelve code-list option collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Contracts;
using Ixritec.BusinessLayer.Customers.Repository;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Notices;
using Ixritec.BusinessLayer.Objectives;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Planograms;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Recommendations;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.SalesFolder;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Customers
{
   /// <summary>
   /// A customer loaded by internal id. Equality and hash code depend only on CustomerInternalId,
   /// so two instances loaded separately for the same row compare equal. Most properties have
   /// internal setters and are filled once, by FillFieldsFromDataReader during construction.
   /// SavePosition is the only member shown that writes a column of the Customer row back to the
   /// database.
   /// </summary>
   public class Customer : ICustomerInfo
   {
      private const string SqlStatement = @"
         select Customer.CUS_ID as InternalId,
                Customer.CUS_REALID as Id, 
                Customer.CUS_Name as Name, 
                Customer.CUS_Name2 as Name2, 
                Customer.CUS_Name3 as Name3, 
                Customer.CUS_Name4 as Name4, 
                Customer.CUS_Email as Email,
                Customer.CUS_WWW as Webpage,
                Customer.CUS_Account as Account,
                Customer.CUS_IBAN as IBAN,
                Customer.CUS_ILN as InternationalLocationNumber,
                CusAddress.CUSA_Addr1 as Address1,
                CusAddress.CUSA_Addr2 as Address2,
                CusAddress.CUSA_City as City, 
                CusAddress.CUSA_State as State, 
                CusAddress.CUSA_Zip as Zip, 
                Customer.CUS_Lat as CustomerLat, 
                Customer.CUS_Long as CustomerLong, 
                CusAddress.CUSA_District as District, 
                CusAddress.CUSA_Country as Country, 
                CusContact.CUSC_Phone as Phone, 
                CusContact.CUSC_Mobile as Mobile, 
                CusContact.CUSC_Fax as Fax,
                Customer.CUS_EuRegCode as EuRegistrationCode,
                Customer.CUS_RegCode as RegistrationCode,
                Customer.CUS_VatCode as VatCode,
                Customer.CUS_Credit as Credit,
                Customer.CUS_Crlimit as CreditLimit,
                Customer.CUS_TReserved as TReserved,
                Customer.CUS_TReserved2 as TReserved2,
                Customer.CUS_NReserved as NReserved,
                Customer.CUS_NReserved2 as NReserved2,
                Customer.CUS_LReserved as LReserved,
                Customer.CUS_LReserved2 as LReserved2,
                Customer.CUS_CL1 as CustomerCL1,
                Customer.CUS_CL2 as CustomerCL2,
                Customer.CUS_CL3 as CustomerCL3,
                Customer.CUS_CL4 as CustomerCL4,
                Customer.CUS_CL5 as CustomerCL5,
                Customer.CUS_CL6 as CustomerCL6,
                Customer.CUS_CL7 as CustomerCL7,
                Customer.CUS_CL8 as CustomerCL8,
                Customer.CUS_CL9 as CustomerCL9,
                Customer.CUS_CL10 as CustomerCL10,
                Customer.CUS_CL11 as CustomerCL11,
                Customer.CUS_CL12 as CustomerCL12,
                Customer.CUS_Note as Note,
                Customer.CUS_Flags as CusFlags,
                Customer.CUS_Distrib as IsWholesaler,
                Customer.CUS_TRESERVED As ReservedText,
                Customer.CUS_PaymentLimit as PaymentLimit,
                COALESCE(Customer.CUS_SafetyRadius, @defaultSafetyRadius) as SafetyRadiusInMeters
         from Customer as Customer
              left outer join CusAddress
                on CusAddress.CUS_ID = Customer.CUS_ID
               and CusAddress.CUSA_Default = 1
              left outer join CusContact
                on CusContact.CUS_ID = Customer.CUS_ID
               and CusContact.CUSC_Default = 1
         where Customer.CUS_ID = @cus_id limit 1";

      /// <summary>
      /// Returns the latest visit this user recorded for the customer. SQLite's
      /// datetime(...,'localtime') converts the stored value to a comparable text form, so the
      /// descending order runs newest first and LIMIT 1 keeps only that row.
      /// </summary>
      private const string LastVisitForUserSqlStatement = @"
         SELECT CUE_LastVisit 
         FROM CustomerExt 
         WHERE CUS_ID = @cus_id AND USR_ID = @usr_id ORDER BY datetime(CUE_LastVisit,'localtime') desc LIMIT 1";

      /// <summary>
      /// The {0} placeholder is filled by string.Format with a comma-separated list of sales-team
      /// ids, not bound as a parameter. A user who belongs to several of the listed teams produces
      /// duplicate joined rows; this does not change the result, because only the newest row is
      /// kept.
      /// </summary>
      private const string LastVisitAnyUserFromSameSTSqlStatement = @"
         SELECT CUE_LastVisit 
         FROM CustomerExt
              join User_tabST 
                on User_tabST.USR_ID = CustomerExt.USR_ID 
               and User_tabST.ST_ID in ({0}) 
         WHERE CUS_ID = @cus_id 
         ORDER BY datetime(CUE_LastVisit,'localtime') desc LIMIT 1";

      /// <summary>
      /// Same newest-visit query as the per-user one, without the user filter, so a visit by any
      /// user counts.
      /// </summary>
      private const string LastVisitAnyUserSqlStatement = @"
         SELECT CUE_LastVisit 
         FROM CustomerExt 
         WHERE CUS_ID = @cus_id ORDER BY datetime(CUE_LastVisit,'localtime') desc LIMIT 1";

      /// <summary>
      /// Existence probe: a row is returned only when a customer with this internal id exists.
      /// Callers test the reader for null and never read the selected value.
      /// </summary>
      private const string CheckCustomerStatement = @"
         select 1
         from Customer
         where cus_id = @cus_id";

      /// <summary>
      /// Like the existence probe, but it also requires the wholesaler flag (CUS_Distrib = 1). A
      /// customer that exists but is not a wholesaler therefore returns no row.
      /// </summary>
      private const string CheckWholesalerStatement = @"
         select 1
         from Customer
         where Customer.cus_id = @cus_id
           and Customer.CUS_Distrib = 1 ";

      private const string PendingModificationRequestStatement = @"
         select CustomerModificationRequest.CMR_ID as CustomerModificationRequestInternalId 
         from CustomerModificationRequest
         where CustomerModificationRequest.CMR_ModifiedCustomer = @customerId
           and CustomerModificationRequest.CMR_IssuedBy = @userID
           and CustomerModificationRequest.CMR_ProcessingStatus in (@created, @partlyProcessed) limit 1";
      /// <summary>
      /// Probe used by GetIsListed. It reads ListedProducts only after
      /// ListedProducts.InsertListedProducts has been called for the same customer and sales team.
      /// </summary>
      private const string CustomerListedStatement = @"
       select 1
         from ListedProducts
        where ListedProducts.CustomerId = @ListingCusId
          and ListedProducts.SalesTeamId = @ListingSalesTeamId limit 1";

      /// <summary>
      /// Probe for any listed product across sales teams. It is run only after
      /// InsertListedProductsAllSalesTeams has been called for this customer.
      /// </summary>
      private const string ExistsListedProductsStatement = @"
       select 1
         from ListedProducts
        where ListedProducts.CustomerId = @customer limit 1";

      /// <summary>
      /// Probe for any minimum-must-list product. It is run only after
      /// MinimumMustListProducts.InsertMinimumMustListProducts has been called for this customer.
      /// </summary>
      private const string ExistsMinimumMustListProductsStatement = @"
       select 1
         from MinimumMustListProductsInternal
        where MinimumMustListProductsInternal.CustomerId = @customer limit 1";

      /// <summary>
      /// True when the customer is assigned to at least one territory row in CusTerr.
      /// </summary>
      private const string ExistsTerritoryStatement = @"
       select 1
         from CusTerr 
        where CusTerr.CUS_ID = @customerId limit 1";

      /// <summary>
      /// The newest activity (by start) of this customer made by any user of the sales team.
      /// </summary>
      private const string LastActivityForSalesTeamStatement = @"
       select Appointment.APP_ID
         from Appointment
        where Appointment.CUS_ID = @customerId
          and exists (select 1
                        from User_tabST
                       where User_tabST.USR_ID = Appointment.USR_ID
                         and User_tabST.ST_ID = @salesTeamId)
        order by Appointment.APP_Start desc, Appointment.APP_ID desc limit 1";

      /// <summary>
      /// The customer's own activity type (a customer-specific AppointmentTypeDuration row) among
      /// the activity types of the sales team; the lowest sequence number wins.
      /// </summary>
      private const string CustomerActivityTypeForSalesTeamStatement = @"
       select AppointmentTypeDuration.APP_Type
         from AppointmentTypeDuration
              join Codelist
                on Codelist.CL_ID = @activityTypeCodelistId
               and Codelist.CL_KEY = AppointmentTypeDuration.APP_Type
        where AppointmentTypeDuration.CUS_ID = @customerId
          and exists (select 1
                        from CodelistST
                       where CodelistST.CL_ID = Codelist.CL_ID
                         and CodelistST.CL_KEY = Codelist.CL_KEY
                         and CodelistST.ST_ID = @salesTeamId)
        order by coalesce(Codelist.CL_SeqNo, 2147483647), Codelist.CL_KEY limit 1";
      /// <summary>
      /// Writes only the coordinates. The row is matched by internal id, so at most one customer is
      /// updated.
      /// </summary>
      private const string UpdatePositionStatement =
         @"
         update Customer
         set cus_lat = @latitude,
             cus_long = @longitude    
         where cus_id = @cus_id";

      /// <summary>
      /// Shared by every Customer instance and not readonly, so
      /// ResetCustomerConfigurationRepository can swap in a fresh repository. Instances created
      /// before or after a reset all read through this one static field.
      /// </summary>
      private static CustomerConfigurationRepository _customerConfigurationRepository = new CustomerConfigurationRepository();
      /// <summary>
      /// These Lazy fields are assigned in the constructor, after the row has been read. Each
      /// factory receives "this", so a collection is built only when its property is first read,
      /// and the same instance is returned afterwards.
      /// </summary>
      private readonly Lazy<HistoricalPaymentCollection> _historicalPaymentCollection;
      private readonly Lazy<FinalOrderCollection> _finalOrderCollection;
      private readonly Lazy<PosMaterialCollection> _posMaterialCollection;
      private readonly Lazy<PosMaterialMovementCollection> _posMaterialMovementCollection;
      private readonly Lazy<HistoricalMonitoringAnswerCollection> _historicalMonitoringAnswerCollection;
      private readonly Lazy<HistoricalReceivablePaymentCollection> _historicalReceivablePaymentCollection;
      /// <summary>
      /// Open-item collections keyed by user internal id. GetOpenItems adds an entry on the first
      /// request for a user and returns the stored entry on later requests for that user.
      /// </summary>
      private readonly Dictionary<int, OpenItemCollection> _usersOpenItemCollection;
      private readonly Lazy<FormAnswerCollection> _historicalFormAnswers;
      private readonly Lazy<FinalCompensationCollection> _finalcompensationCollection;
      private readonly Lazy<FinalContractCollection> _finalContractCollection;
      /// <summary>
      /// Cached result of GetIsListed, keyed by sales-team internal id. Once a team has an entry,
      /// the insert and the query are not repeated for that team.
      /// </summary>
      private readonly Dictionary<int, bool> _isListedForSalesTeam;
      private readonly Lazy<CustomerActivityTypeRepository> _customerActivityTypeRepository;

      /// <summary>
      /// Holds one objectives object at a time. GetObjectivesForCustomer replaces it whenever it is
      /// asked for a different activity than the one it was built for.
      /// </summary>
      private CustomerObjectives _customerObjectives;

      /// <summary>
      /// Per-customer code-list values. FillFieldsFromDataReader sets these up as Lazy wrappers
      /// around the keys it read from the row, so a value is looked up on first read only.
      /// </summary>
      private Lazy<CodelistItem> _codelist1Value;
      private Lazy<CodelistItem> _codelist2Value;
      private Lazy<CodelistItem> _codelist3Value;
      private Lazy<CodelistItem> _codelist4Value;
      private Lazy<CodelistItem> _codelist5Value;
      private Lazy<CodelistItem> _codelist6Value;
      private Lazy<CodelistItem> _codelist7Value;
      private Lazy<CodelistItem> _codelist8Value;
      private Lazy<CodelistItem> _codelist9Value;
      private Lazy<CodelistItem> _codelist10Value;
      private Lazy<CodelistItem> _codelist11Value;
      private Lazy<CodelistItem> _codelist12Value;
      /// <summary>
      /// Option lists for the twelve customer code lists. They are static, so every customer shares
      /// one collection per list. The default Lazy constructor uses thread-safe initialisation, so
      /// each factory runs at most once per process.
      /// </summary>
      private static readonly Lazy<CodelistItemCollection> _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist1));
      private static readonly Lazy<CodelistItemCollection> _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist2));
      private static readonly Lazy<CodelistItemCollection> _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist3));
      private static readonly Lazy<CodelistItemCollection> _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist4));
      private static readonly Lazy<CodelistItemCollection> _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist5));
      private static readonly Lazy<CodelistItemCollection> _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist6));
      private static readonly Lazy<CodelistItemCollection> _codelist7Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist7));
      private static readonly Lazy<CodelistItemCollection> _codelist8Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist8));
      private static readonly Lazy<CodelistItemCollection> _codelist9Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist9));
      private static readonly Lazy<CodelistItemCollection> _codelist10Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist10));
      private static readonly Lazy<CodelistItemCollection> _codelist11Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist11));
      private static readonly Lazy<CodelistItemCollection> _codelist12Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerCodelist12));
      private Lazy<ContactCollection> _contactCollection;
      private Lazy<FinalPosAuditCollection> _posAuditCollection;

      /// <summary>
      /// Null until the matching check runs, then true or false. The cached value is returned on
      /// every later call, even if the underlying tables change afterwards.
      /// </summary>
      private bool? _existAnyProductListedAtCustomer;
      private bool? _existAnyProductOnCustomerMinimumMustList;

      /// <summary>
      /// Throws RecordNotFoundException when no Customer row has this internal id. In that case
      /// none of the Lazy fields are assigned, because the exception leaves the constructor before
      /// they are set.
      /// </summary>
      public Customer(int customerId)
      {
         // Binds the configured default safety radius so that the query's COALESCE can return it
         // for customers without their own value.
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement,
                                                                                         true,
                                                                                         new DbIntParameter("cus_id", customerId),
                                                                                         new DbIntParameter("defaultSafetyRadius", Configuration.DefaultSafetyRadius)))
         {
            // A null row means no customer matched the id. Only the first row is read, so the
            // query's limit and this check together decide whether loading succeeds.
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(dataReaderRow);
         }

         // The factories below only capture "this"; none of them runs here. Each collection is
         // built on first access of its property, after construction has finished.
         _historicalMonitoringAnswerCollection = new Lazy<HistoricalMonitoringAnswerCollection>(() => new HistoricalMonitoringAnswerCollection(this));

         _historicalReceivablePaymentCollection = new Lazy<HistoricalReceivablePaymentCollection>(() => new HistoricalReceivablePaymentCollection(this));

         _usersOpenItemCollection = new Dictionary<int, OpenItemCollection>();

         _historicalFormAnswers = new Lazy<FormAnswerCollection>(() => new FormAnswerCollection(this));

         _finalcompensationCollection = new Lazy<FinalCompensationCollection>(() => new FinalCompensationCollection(this));

         _finalContractCollection = new Lazy<FinalContractCollection>(() => new FinalContractCollection(this));

         _historicalPaymentCollection = new Lazy<HistoricalPaymentCollection>(() => new HistoricalPaymentCollection(this));

         _finalOrderCollection = new Lazy<FinalOrderCollection>(() => new FinalOrderCollection(this));

         _posMaterialCollection = new Lazy<PosMaterialCollection>(() => new PosMaterialCollection(this));

         _posMaterialMovementCollection = new Lazy<PosMaterialMovementCollection>(() => new PosMaterialMovementCollection(this));

         _isListedForSalesTeam = new Dictionary<int, bool>();
         
         _posAuditCollection = new Lazy<FinalPosAuditCollection>(() => new FinalPosAuditCollection(this));

         // The contact collection takes only the internal id. The lambda reads CustomerInternalId
         // when Value is first requested, which is after FillFieldsFromDataReader has set it.
         _contactCollection = new Lazy<ContactCollection>(() => new ContactCollection(CustomerInternalId));

         _customerActivityTypeRepository = new Lazy<CustomerActivityTypeRepository>(() => new CustomerActivityTypeRepository(this));
      }

      public string Id { get; internal set; }

      public int? InternationalLocationNumber { get; internal set; }

      public string Name { get; internal set; }

      public string Name2 { get; internal set; }

      public string Name3 { get; internal set; }

      public string Name4 { get; internal set; }

      public string Address1 { get; internal set; }

      public string Address2 { get; internal set; }

      public string City { get; internal set; }

      public string Zip { get; internal set; }

      public string District { get; internal set; }

      public string Country { get; internal set; }

      public string State { get; internal set; }

      public string Phone { get; internal set; }

      public string Mobile { get; internal set; }

      public string Fax { get; internal set; }

      public string Email { get; internal set; }

      public string Webpage { get; internal set; }

      public string Note { get; internal set; }

      public string VatCode { get; internal set; }

      public string EuRegistrationCode { get; internal set; }

      public string RegistrationCode { get; internal set; }

      public string Account { get; internal set; }

      public string IBAN { get; internal set; }

      public decimal? Credit { get; internal set; }

      public decimal? CreditLimit { get; internal set; }

      public decimal? PaymentLimit { get; internal set; }

      /// <summary>
      /// Null unless the row had both latitude and longitude. SavePosition replaces it with the
      /// newly saved coordinates.
      /// </summary>
      public GeographicCoordinates Position { get; internal set; }

      /// <summary>
      /// After the COALESCE in the load query, this is the customer's own radius or, when that is
      /// missing, Configuration.DefaultSafetyRadius. It is null only if both are null.
      /// </summary>
      public int? SafetyRadiusInMeters { get; internal set; }

      /// <summary>
      /// Taken with .Value from a nullable read, so loading requires a non-null CUS_Distrib. A null
      /// value would throw InvalidOperationException in FillFieldsFromDataReader.
      /// </summary>
      public bool IsWholesaler { get; internal set; }

      /// <summary>
      /// A constant for this class, returned for every instance; it tells ICustomerInfo consumers
      /// which kind of object they hold.
      /// </summary>
      public CustomerInfoType Type
      {
         get { return CustomerInfoType.Customer; }
      }

      /// <summary>
      /// Built from the internal id on first access, then reused. Later changes to contacts are not
      /// seen through this instance after that first access.
      /// </summary>
      public ContactCollection ContactInformation
      {
         get { return _contactCollection.Value; }
      }

      public FinalOrderCollection FinalOrders
      {
         get { return _finalOrderCollection.Value; }
      }

      public PosMaterialCollection PosMaterials
      {
         get { return _posMaterialCollection.Value; }
      }

      public PosMaterialMovementCollection PosMaterialMovements
      {
         get { return _posMaterialMovementCollection.Value; }
      }

      public FinalPosAuditCollection PosAudits
      {
         get { return _posAuditCollection.Value; }
      }
      
      public IEnumerable<CustomerInfoItem> GetCustomerInfoItems()
      {
         // Delegates to the static repository, so the result depends on whichever repository is
         // current, not on this customer's data.
         return _customerConfigurationRepository.GetCustomerInfoItems();
      }

      /// <summary>
      /// onlyDefaultSt is passed straight to the collection. When the caller omits it, the value
      /// true is used.
      /// </summary>
      public RelationsFromCustomerCollection GetRelationsFromCustomer(User user, bool onlyDefaultSt = true)
      {
         return new RelationsFromCustomerCollection(this, user, onlyDefaultSt);
      }

      public ListingCollection GetListings(IEnumerable<SalesTeam> salesTeams)
      {
         return new ListingCollection(this, salesTeams);
      }

      public MinimumMustListCollection GetMinimumMustLists(IEnumerable<SalesTeam> salesTeams)
      {
         return new MinimumMustListCollection(this, salesTeams);
      }

      /// <summary>
      /// Evaluates the Lazy on first read: null when the row had no key for code list 1; otherwise
      /// the item returned by CodelistItemCollection.GetCodelistItem for that key. The same applies
      /// to the next eleven properties.
      /// </summary>
      public CodelistItem Codelist1Value
      {
         get { return _codelist1Value.Value; }
      }

      public CodelistItem Codelist2Value
      {
         get { return _codelist2Value.Value; }
      }

      public CodelistItem Codelist3Value
      {
         get { return _codelist3Value.Value; }
      }

      public CodelistItem Codelist4Value
      {
         get { return _codelist4Value.Value; }
      }

      public CodelistItem Codelist5Value
      {
         get { return _codelist5Value.Value; }
      }

      public CodelistItem Codelist6Value
      {
         get { return _codelist6Value.Value; }
      }

      public CodelistItem Codelist7Value
      {
         get { return _codelist7Value.Value; }
      }

      public CodelistItem Codelist8Value
      {
         get { return _codelist8Value.Value; }
      }

      public CodelistItem Codelist9Value
      {
         get { return _codelist9Value.Value; }
      }

      public CodelistItem Codelist10Value
      {
         get { return _codelist10Value.Value; }
      }

      public CodelistItem Codelist11Value
      {
         get { return _codelist11Value.Value; }
      }

      public CodelistItem Codelist12Value
      {
         get { return _codelist12Value.Value; }
      }

      /// <summary>
      /// Static: reading any of these builds the shared option list for that code list once. Every
      /// instance then reuses it, until the process ends.
      /// </summary>
      public static CodelistItemCollection Codelist1PossibleValues
      {
         get { return _codelist1Collection.Value; }
      }

      public static CodelistItemCollection Codelist2PossibleValues
      {
         get { return _codelist2Collection.Value; }
      }

      public static CodelistItemCollection Codelist3PossibleValues
      {
         get { return _codelist3Collection.Value; }
      }

      public static CodelistItemCollection Codelist4PossibleValues
      {
         get { return _codelist4Collection.Value; }
      }

      public static CodelistItemCollection Codelist5PossibleValues
      {
         get { return _codelist5Collection.Value; }
      }

      public static CodelistItemCollection Codelist6PossibleValues
      {
         get { return _codelist6Collection.Value; }
      }

      public static CodelistItemCollection Codelist7PossibleValues
      {
         get { return _codelist7Collection.Value; }
      }

      public static CodelistItemCollection Codelist8PossibleValues
      {
         get { return _codelist8Collection.Value; }
      }

      public static CodelistItemCollection Codelist9PossibleValues
      {
         get { return _codelist9Collection.Value; }
      }

      public static CodelistItemCollection Codelist10PossibleValues
      {
         get { return _codelist10Collection.Value; }
      }

      public static CodelistItemCollection Codelist11PossibleValues
      {
         get { return _codelist11Collection.Value; }
      }

      public static CodelistItemCollection Codelist12PossibleValues
      {
         get { return _codelist12Collection.Value; }
      }

      /// <summary>
      /// Each label is fetched from CustomLabelLoader on every read; nothing is cached in this
      /// class.
      /// </summary>
      public static string Codelist1Label
      {
         get {  return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist1); }
      }

      public static string Codelist2Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist2); }
      }

      public static string Codelist3Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist3); }
      }

      public static string Codelist4Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist4); }
      }

      public static string Codelist5Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist5); }
      }

      public static string Codelist6Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist6); }
      }

      public static string Codelist7Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist7); }
      }

      public static string Codelist8Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist8); }
      }

      public static string Codelist9Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist9); }
      }

      public static string Codelist10Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist10); }
      }

      public static string Codelist11Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist11); }
      }

      public static string Codelist12Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCodelist12); }
      }

      /// <summary>
      /// Labels for the six generic fields below. The load reads these fields from the reserved
      /// columns: TReserved and TReserved2 for text, LReserved and LReserved2 for integers,
      /// NReserved and NReserved2 for decimals.
      /// </summary>
      public static string TextField1Label 
      { 
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCustomText); }
      }

      public static string TextField2Label 
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCustomText2); }
      }

      public static string DecimalField1Label 
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCustomDecimal); } 
      }

      public static string DecimalField2Label 
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCustomDecimal2); } 
      }

      public static string IntegerField1Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCustomInteger); } 
      }

      public static string IntegerField2Label
      {
         get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerCustomInteger2); } 
      }

      public string TextField1 { get; internal set; }

      public string TextField2 { get; internal set; }

      public int? IntegerField1 { get; internal set; }

      public int? IntegerField2 { get; internal set; }

      public decimal? DecimalField1 { get; internal set; }

      public decimal? DecimalField2 { get; internal set; }

      /// <summary>
      /// Uses the 0x1 mask from FlagCreditBlocked against the flags read from CUS_Flags at load
      /// time. The result does not reflect later database changes.
      /// </summary>
      public bool IsCreditBlocked
      {
         get { return Flags.IsSet(FlagCreditBlocked); }
      }

      /// <summary>
      /// Uses the 0x40 mask from FlagActivityBlocked. That mask is a separate bit from the credit
      /// mask, so a stored flags value such as 0x41 carries both bits.
      /// </summary>
      public bool IsActivityBlocked
      {
         get { return Flags.IsSet(FlagActivityBlocked); }
      }

      /// <summary>
      /// Unlike the Lazy-backed properties, each read creates a new collection instance.
      /// </summary>
      public CustomerExternalIdCollection ExternalIds
      {
         get { return new CustomerExternalIdCollection(this); }
      }

      public HistoricalPaymentCollection HistoricalPayments
      {
         get { return _historicalPaymentCollection.Value; }
      }

      /// <summary>
      /// Built from CUS_Flags with .Value, so the column must be non-null when the customer is
      /// loaded.
      /// </summary>
      internal Flags Flags { get; set; }

      /// <summary>
      /// Set once from the loaded row. Equality, hashing and every per-customer query in this class
      /// use it, directly or through CustomerInternalId.
      /// </summary>
      protected int InternalId { get; set; }

      /// <summary>
      /// Requires a non-null position and a user whose configuration allows editing customer GPS;
      /// each failed check throws before anything changes. The in-memory Position is replaced first
      /// and the database update follows, and only the latitude and longitude columns are written.
      /// </summary>
      public void SavePosition(GeographicCoordinates position, User user)
      {
         // Throws NullReferenceException explicitly, before any use of position, rather than
         // letting a later member access fail.
         if (position == null)
         {
            throw new NullReferenceException();
         }

         // InvalidOperationException signals the missing permission; the position is left
         // unchanged.
         if (!user.Configuration.IsEditCustomerGPSAllowed)
         {
            throw new InvalidOperationException();
         }

         // Assigned before the update runs, so if ExecuteNonQuery throws, this instance already
         // holds the new value.
         Position = position;
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdatePositionStatement,
                                                          true,
                                                          new DbIntParameter("cus_id", CustomerInternalId),
                                                          new DbDoubleParameter("latitude", position.Latitude),
                                                          new DbDoubleParameter("longitude", position.Longitude));
      }

      public OrderTemplateCollection GetOrderTemplates(User user)
      {
         return new OrderTemplateCollection(this, user);
      }

      public OrderDraftCollection GetOrderDrafts(User user)
      {
         return new OrderDraftCollection(this, user);
      }

      /// <summary>
      /// Allowed when either the with-serial-number permission or the without-serial-number
      /// permission is Movement. For example, with-serial = Movement and without-serial =
      /// MovementRequest passes. If neither permission is Movement, InvalidOperationException is
      /// thrown.
      /// </summary>
      public EditablePosMaterialDeliveryMovement AddPosMaterialDeliveryMovement(CustomerActivity activity)
      {
         PosMaterialMovementPermission withSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialDeliveryMovementWithSerialNumberAllowed;
         PosMaterialMovementPermission withoutSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialDeliveryMovementWithoutSerialNumberAllowed;

         // Both permissions must differ from Movement for the throw. One matching permission is
         // enough to continue.
         if ((withSerialNumberPermission != PosMaterialMovementPermission.Movement) &&
             (withoutSerialNumberPermission != PosMaterialMovementPermission.Movement))
         {
            throw new InvalidOperationException();
         }

         return new EditablePosMaterialDeliveryMovement(this, activity, PosMaterialMovementType.Delivery);
      }

      /// <summary>
      /// Same two-permission rule as the delivery movement, using the pickup permissions. The
      /// movement type is Pickup.
      /// </summary>
      public EditablePosMaterialPickupMovement AddPosMaterialPickupMovement(CustomerActivity activity)
      {
         PosMaterialMovementPermission withSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialPickupMovementWithSerialNumberAllowed;
         PosMaterialMovementPermission withoutSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialPickupMovementWithoutSerialNumberAllowed;
         
         if ((withSerialNumberPermission != PosMaterialMovementPermission.Movement) &&
             (withoutSerialNumberPermission != PosMaterialMovementPermission.Movement))
         {
            throw new InvalidOperationException();
         }

         return new EditablePosMaterialPickupMovement(this, activity, PosMaterialMovementType.Pickup);
      }

      /// <summary>
      /// The request variant: the same pattern as the movement methods, but at least one permission
      /// must equal MovementRequest. A user holding only Movement permissions is rejected here,
      /// even though AddPosMaterialDeliveryMovement would accept them.
      /// </summary>
      public EditablePosMaterialDeliveryMovement AddPosMaterialDeliveryMovementRequest(CustomerActivity activity)
	  {
         PosMaterialMovementPermission withSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialDeliveryMovementWithSerialNumberAllowed;
         PosMaterialMovementPermission withoutSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialDeliveryMovementWithoutSerialNumberAllowed;

         if ((withSerialNumberPermission != PosMaterialMovementPermission.MovementRequest) &&
             (withoutSerialNumberPermission != PosMaterialMovementPermission.MovementRequest))
         {
            throw new InvalidOperationException();
         }

         return new EditablePosMaterialDeliveryMovement(this, activity, PosMaterialMovementType.DeliveryRequest);
      }

      /// <summary>
      /// Pickup counterpart of the delivery request. It needs MovementRequest on at least one
      /// pickup permission and creates a PickupRequest movement.
      /// </summary>
      public EditablePosMaterialPickupMovement AddPosMaterialPickupMovementRequest(CustomerActivity activity)
      {
         PosMaterialMovementPermission withSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialPickupMovementWithSerialNumberAllowed;
         PosMaterialMovementPermission withoutSerialNumberPermission = activity.User.Configuration.IsCreatePosMaterialPickupMovementWithoutSerialNumberAllowed;

         if ((withSerialNumberPermission != PosMaterialMovementPermission.MovementRequest) &&
             (withoutSerialNumberPermission != PosMaterialMovementPermission.MovementRequest))
         {
            throw new InvalidOperationException();
         }

         return new EditablePosMaterialPickupMovement(this, activity, PosMaterialMovementType.PickupRequest);
      }

      public BookingSheetOrderCollection GetBookingSheetOrders(User user)
      {
         return new BookingSheetOrderCollection(this, user);
      }

      public BookingSheetLogCollection GetBookingSheetLogs(User user)
      {
         return new BookingSheetLogCollection(this, user);
      }

      /// <summary>
      /// Returns null when this user has no CustomerExt row for the customer. Otherwise it returns
      /// the newest CUE_LastVisit of that user.
      /// </summary>
      public DateTime? GetLastVisitForUser(User user)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<DateTime?>(LastVisitForUserSqlStatement,
                                                                          true,
                                                                          new DbIntParameter("cus_id", InternalId),
                                                                          new DbIntParameter("usr_id", user.UserInternalId));
      }

      /// <summary>
      /// Builds an id list from the user's sales teams and inserts it into the SQL text. It then
      /// returns the newest visit by any user belonging to one of those teams, or null when none
      /// exists.
      /// </summary>
      public DateTime? GetLastVisitForAnyUserFromSameSalesTeam(User user)
      {
         var salesTeamIds = GetUserSalesTeamIds(user);

         // For example, teams 3 and 7 give "ST_ID in (3, 7)". The ids are integers formatted by
         // GetUserSalesTeamIds, so only digits and separators enter the text.
         var sqlStatement = string.Format(LastVisitAnyUserFromSameSTSqlStatement, salesTeamIds);
         return DatabaseContext.Current.Database.ExecuteScalar<DateTime?>(sqlStatement,
                                                                          true,
                                                                          new DbIntParameter("cus_id", InternalId));
      }

      /// <summary>
      /// Returns null when the customer has no CustomerExt rows at all.
      /// </summary>
      public DateTime? GetLastVisitForAnyUser()
      {
         return DatabaseContext.Current.Database.ExecuteScalar<DateTime?>(LastVisitAnyUserSqlStatement,
                                                                          true,
                                                                          new DbIntParameter("cus_id", InternalId));
      }

      /// <summary>
      /// Static, and read from the shared repository, so it is the same for every customer.
      /// </summary>
      public static CustomerVisitPriorityData GetVisitPriorityData()
      {
         return _customerConfigurationRepository.GetCustomerVisitPriorityData();
      }

      public int CustomerInternalId
      {
         get { return InternalId; }
      }

      public CampaignCollection GetCampaigns(User user)
      {
         return new CampaignCollection(this, user);
      }

      public HistoricalReceivablePaymentCollection HistoricalReceivablePayments
      {
         get { return _historicalReceivablePaymentCollection.Value; }
      }

      public FinalCompensationCollection FinalCompensations
      {
         get { return _finalcompensationCollection.Value; }
      }

      public FinalContractCollection FinalContracts
      {
         get { return _finalContractCollection.Value; }
      }

      public SalesFolderDocumentCollection GetSalesFolderDocuments(User user)
      {
         return new SalesFolderDocumentCollection(user, this);
      }

      public SalesFolderLabelNodeCollection GetSalesFolderLabelNodes(User user)
      {
         return new SalesFolderLabelNodeCollection(user, this);
      }

      /// <summary>
      /// Caches one collection per user id for the lifetime of this customer instance. A second
      /// call for the same user returns the first collection, even if a different User object with
      /// the same id is passed.
      /// </summary>
      public OpenItemCollection GetOpenItems(User user)
      {
         var userID = user.UserInternalId;
         if (!_usersOpenItemCollection.ContainsKey(userID))
         {
            _usersOpenItemCollection.Add(userID, new OpenItemCollection(this, user));
         }
         return _usersOpenItemCollection[userID];
      }

      public CompensationDraftCollection GetCompensationDrafts(User user)
      {
         return new CompensationDraftCollection(this, user);
      }

      public ContractDraftCollection GetContractDrafts(User user)
      {
         return new ContractDraftCollection(this, user);
      }

      /// <summary>
      /// Returns null when the user has no open request for this customer. Otherwise it loads the
      /// request by the id that GetPendingModificationRequestInternalId found.
      /// </summary>
      public CustomerModificationRequest GetPendingModificationRequest(User user)
      {
         CustomerModificationRequest result = null;

         var customerModificationRequestInternalId = GetPendingModificationRequestInternalId(user);

         if (customerModificationRequestInternalId.HasValue)
         {
            result = new CustomerModificationRequest(customerModificationRequestInternalId.Value);
         }

         return result;
      }

      public BookingSheetDefinitionCollection GetBookingSheetDefinitions(User user)
      {
         return new BookingSheetDefinitionCollection(this, user, false);
      }

      /// <summary>
      /// Passes the activity and true. GetAllTasks passes null and false instead; the collection
      /// constructor decides what these values mean.
      /// </summary>
      public TaskCollection GetTasks(User user, CustomerActivity customerActivity)
      {
         return new TaskCollection(user, this, customerActivity, true);

      }

      public TaskCollection GetAllTasks(User user)
      {
         return new TaskCollection(user, this, null, false);
      }

      /// <summary>
      /// Each of the three monitoring lookups first checks that the activity belongs to this
      /// customer, comparing internal ids, and throws ArgumentException otherwise. The three differ
      /// only in the two booleans passed: here false and true; in the next method false and false;
      /// in the one after, true and false.
      /// </summary>
      public MonitoringDefinitionCollection GetAvailableMonitorings(CustomerActivity activity)
      {
         if (InternalId != activity.Customer.InternalId)
         {
            throw new ArgumentException("Customer is different than customer activity !");
         }

         return new MonitoringDefinitionCollection(activity, false, true);
      }
      public MonitoringDefinitionCollection GetAvailableMonitoringsWithIgnoreHiddenList(CustomerActivity activity)
      {
         if (InternalId != activity.Customer.InternalId)
         {
            throw new ArgumentException("Customer is different than customer activity !");
         }

         return new MonitoringDefinitionCollection(activity, false, false);
      }

      public MonitoringDefinitionCollection GetAllAvailableMonitorings(CustomerActivity activity)
      {
         if (InternalId != activity.Customer.InternalId)
         {
            throw new ArgumentException("Customer is different than customer activity !");
         }

         return new MonitoringDefinitionCollection(activity, true, false);
      }

      /// <summary>
      /// Needs no activity: it builds the collection from the customer, the user, the Visit
      /// availability, and an optional activity type and validity date, for previewing definitions.
      /// </summary>
      public MonitoringDefinitionCollection GetAllMonitoringDefinitionsForPreview(User user, DateTime? validAt = null, CodelistItem activityType = null)
      {
         return new MonitoringDefinitionCollection(this, user, MonitoringAvailableAt.Visit, activityType, validAt);
      }

      public HistoricalMonitoringAnswerCollection GetHistoricalMonitorings()
      {
         return _historicalMonitoringAnswerCollection.Value;
      }

      public FormAnswerCollection HistoricalFormAnswers
      {
         get { return _historicalFormAnswers.Value; }
      }

      public LocationCollection GetLocations(CustomerActivity activity)
      {
         return new LocationCollection(this, activity);
      }
      public NoticeCollection GetNotices(User user)
      {
         return new NoticeCollection(this, user);
      }

      public ContractDraft CreateContract(User user)
      {
         return new ContractDraft(this, user);
      }

      public PlanogramCollection GetPlanograms(CustomerActivity activity)
      {
         return new PlanogramCollection(activity);
      }

      /// <summary>
      /// A null salesTeam throws NullReferenceException with the message "SalesTeam". Callers
      /// without a sales team use the overload below, which passes null explicitly.
      /// </summary>
      public EditablePayment AddPayment(User user, SalesTeam salesTeam)
      {
         if (salesTeam == null)
         {
            throw new NullReferenceException("SalesTeam");
         }

         return new EditablePayment(this, user, salesTeam);
      }

      public EditablePayment AddPayment(User user)
      {
         return new EditablePayment(this, user, null);
      }

      public CodelistItemCollection GetAvailableOrderTypes(User user)
      {
         return new CodelistItemCollection(CodelistItemId.OrderType, user, this);
      }

      public PaymentMethodTypeCollection GetAvailablePaymentTypes()
      {
         return new PaymentMethodTypeCollection(this);
      }

      /// <summary>
      /// Two ways to start an order: from an activity, with no user passed (null), or from a trip
      /// with an explicit user.
      /// </summary>
      public OrderDraft AddOrder(SalesTeam salesTeam, CodelistItem orderType, CustomerActivity activity)
      {
         return new OrderDraft(this, salesTeam, orderType, activity, null);
      }

      public OrderDraft AddOrder(SalesTeam salesTeam, CodelistItem orderType, Trip trip, User user)
      {
         return new OrderDraft(this, salesTeam, orderType, trip, user);
      }

      /// <summary>
      /// A full audit passes null as the material type. The partial audit passes the chosen POS
      /// material type in that position.
      /// </summary>
      public EditablePosAudit AddFullPosAudit(CustomerActivity activity)
      {
         return new EditablePosAudit(activity, this, null);
      }

      public EditablePosAudit AddPartialPosAudit(CustomerActivity activity, CodelistItem posMaterialType)
      {
         return new EditablePosAudit(activity, this, posMaterialType);
      }

      /// <summary>
      /// The first call fills ListedProducts for all sales teams of this customer, then probes for
      /// any row. Later calls return the cached flag without touching the database. If the insert
      /// or the query throws, the flag stays null and the next call tries again.
      /// </summary>
      public bool CheckExistAnyProductListedAtCustomer()
      {
         if (!_existAnyProductListedAtCustomer.HasValue)
         {
            // Must run before the probe, because the probe reads ListedProducts, which this insert
            // populates for the customer.
            ListedProducts.InsertListedProductsAllSalesTeams(CustomerInternalId);

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsListedProductsStatement,
                                                                                            true,
                                                                                            new DbIntParameter("customer", CustomerInternalId)))
            {
               _existAnyProductListedAtCustomer = dataReaderRow != null;
            }
         }

         return _existAnyProductListedAtCustomer.Value;
      }
      /// <summary>
      /// Runs the same cached check, then marks the answer as using listed products. The cast
      /// throws InvalidCastException if monitoringAnswer does not implement
      /// IMonitoringAnswerInternal. The mark is set after the check, so a failing check leaves the
      /// answer unmarked.
      /// </summary>
      public bool CheckExistAnyProductListedAtCustomer(IMonitoringAnswer monitoringAnswer)
      {
         var result = CheckExistAnyProductListedAtCustomer();

         ((IMonitoringAnswerInternal)monitoringAnswer).SetListedProductsForMonitorings(true);

         return result;
      }

      /// <summary>
      /// Same compute-once pattern as the listing check: it populates the minimum-must-list rows
      /// for this customer, probes for one, and caches true or false in a nullable field.
      /// </summary>
      public bool CheckExistAnyProductOnCustomerMinimumMustList()
      {
         if (!_existAnyProductOnCustomerMinimumMustList.HasValue)
         {
            MinimumMustListProducts.InsertMinimumMustListProducts(CustomerInternalId);

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsMinimumMustListProductsStatement,
                                                                                            true,
                                                                                            new DbIntParameter("customer", CustomerInternalId)))
            {
               _existAnyProductOnCustomerMinimumMustList = dataReaderRow != null;
            }
         }

         return _existAnyProductOnCustomerMinimumMustList.Value;
      }

      /// <summary>
      /// The repository is created on the first call and reused by later calls.
      /// </summary>
      public CustomerActivityType GetCustomerActivityType(CodelistItem type)
      {
         return _customerActivityTypeRepository.Value.GetActivityType(type);
      }

      /// <summary>
      /// Picks the activity with the latest APP_Start among activities by any user of the sales
      /// team. Equal start times are broken by the higher APP_ID, so the choice is stable. Returns
      /// null when there is none.
      /// </summary>
      public CustomerActivity GetLastActivity(SalesTeam salesTeam)
      {
         var activityId = DatabaseContext.Current.Database.ExecuteScalar<int?>(LastActivityForSalesTeamStatement,
                                                                               true,
                                                                               new DbIntParameter("customerId", CustomerInternalId),
                                                                               new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId));
         // Loads the full activity only when an id was found.
         return activityId.HasValue ? new CustomerActivity(activityId.Value) : null;
      }

      /// <summary>
      /// Finds this customer's own activity type among the sales team's activity types, then
      /// resolves it through the repository. Returns null when no customer-specific type matches.
      /// </summary>
      public CustomerActivityType GetCustomerActivityType(SalesTeam salesTeam)
      {
         // Binds the activity-type code-list id as an int. A code-list item with no sequence
         // number sorts after all numbered ones, because 2147483647 is int.MaxValue; ties are
         // broken by CL_KEY.
         var type = DatabaseContext.Current.Database.ExecuteScalar<int?>(CustomerActivityTypeForSalesTeamStatement,
                                                                         true,
                                                                         new DbIntParameter("activityTypeCodelistId", (int)CodelistItemId.ActivityType),
                                                                         new DbIntParameter("customerId", CustomerInternalId),
                                                                         new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId));
         // Wraps the found key in an activity-type code-list item and reuses the repository-based
         // overload, so both overloads resolve types the same way.
         return type.HasValue ? GetCustomerActivityType(new CodelistItem(CodelistItemId.ActivityType, type.Value)) : null;
      }

      /// <summary>
      /// Two customers are equal only when both are Customer instances and their internal ids
      /// match. null and other types give false.
      /// </summary>
      public override bool Equals(object obj)
      {
         var result = false;

         var other = obj as Customer;
         if (other != null)
         {
            result = (other.CustomerInternalId == CustomerInternalId);
         }

         return result;
      }

      /// <summary>
      /// Kept consistent with Equals by hashing the same id, so equal customers share a hash bucket
      /// in dictionaries and sets.
      /// </summary>
      public override int GetHashCode()
      {
         return CustomerInternalId.GetHashCode();
      }

      /// <summary>
      /// The print engine receives the customer's internal id as the CustomerInternalID parameter.
      /// Its output is wrapped in a PrintFile together with the template, the export type and this
      /// customer.
      /// </summary>
      public PrintFile Print(CustomerExtendedSummaryPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
      {
         return new PrintFile(BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType, new PrintEngineParameter("CustomerInternalID", CustomerInternalId)), printTemplate, printEngineExportType, this);
      }

      public RecommendationCollection GetRecommendations(User user)
      {
         return new RecommendationCollection(this, user);
      }

      /// <summary>
      /// The first call for a sales team fills ListedProducts for this customer and team, then
      /// probes; the boolean result is stored per team id. Later calls for that team read the
      /// dictionary only.
      /// </summary>
      internal bool GetIsListed(SalesTeam salesTeam)
      {
         if (!_isListedForSalesTeam.ContainsKey(salesTeam.SalesTeamInternalId))
         {
            ListedProducts.InsertListedProducts(CustomerInternalId, salesTeam.SalesTeamInternalId);

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CustomerListedStatement,
                                                                                            true,
                                                                                            new DbIntParameter("ListingCusId", CustomerInternalId),
                                                                                            new DbIntParameter("ListingSalesTeamId", salesTeam.SalesTeamInternalId)))
            {
               _isListedForSalesTeam.Add(salesTeam.SalesTeamInternalId, dataReaderRow != null);
            }
         }

         return _isListedForSalesTeam[salesTeam.SalesTeamInternalId];
      }

      /// <summary>
      /// Bit mask for the credit-blocked state in the customer's flags. It is also internal static,
      /// so other business-layer code can reuse the same mask.
      /// </summary>
      internal static int FlagCreditBlocked
      {
         get { return 0x1; }
      }

      internal static int FlagActivityBlocked
      {
         get { return 0x40; }
      }

      /// <summary>
      /// Both form lookups require the activity to belong to this customer, as the monitoring
      /// lookups do, and differ only in the boolean passed: true here, false in
      /// GetAllFormDefinitions.
      /// </summary>
      public FormDefinitionCollection GetFormDefinitions(CustomerActivity activity)
      {
         if (InternalId != activity.Customer.InternalId)
         {
            throw new ArgumentException("Customer is different than customer activity !");
         }

         return new FormDefinitionCollection(this, activity, true);
      }

      public FormDefinitionCollection GetAllFormDefinitions(CustomerActivity activity)
      {
         if (InternalId != activity.Customer.InternalId)
         {
            throw new ArgumentException("Customer is different than customer activity !");
         }

         return new FormDefinitionCollection(this, activity, false);
      }

      /// <summary>
      /// Parameter order differs from the monitoring preview: activityType comes before validAt
      /// here. Both are optional and default to null.
      /// </summary>
      public FormDefinitionCollection GetAllFormDefinitionForPreview(User user, CodelistItem activityType = null, DateTime? validAt = null)
      {
         return new FormDefinitionCollection(user, this, FormAvailableAt.Visit, activityType, validAt);
      }

      /// <summary>
      /// Creates the payment, loads this user's open items, and copies them into the payment's
      /// temporary repository. It reuses the per-user cached open-item collection from
      /// GetOpenItems.
      /// </summary>
      public EditableReceivablePayment AddReceivablePayment(User user)
      {
         var editableReceivablePayment = new EditableReceivablePayment(user, this);

         // LoadItems must run before the insert so that the temporary repository receives the
         // current items rather than an empty collection.
         var collection = GetOpenItems(user);
         collection.LoadItems();
         
         editableReceivablePayment.ReceivablePaymentTemporaryRepository.InsertOpenItems(editableReceivablePayment, collection);
         
         return editableReceivablePayment;
      }

      /// <summary>
      /// Checks that the activity belongs to this customer, then returns the cached objectives if
      /// they were built for the same activity id; otherwise it rebuilds them. Alternating between
      /// two activities therefore rebuilds them on each switch.
      /// </summary>
      public CustomerObjectives GetObjectivesForCustomer(CustomerActivity activity)
      {
         if (InternalId != activity.Customer.InternalId)
         {
            throw new ArgumentException("Customer is different than customer activity !");
         }

         // The null test covers the first call. The id comparison detects a change of activity.
         if (_customerObjectives == null || _customerObjectives.CurrentActivityInternalId != activity.GetActivityInternalId())
         {
            _customerObjectives = new CustomerObjectives(this, activity);
         }

         return _customerObjectives;
      }

      /// <summary>
      /// Loads only Closed activities of this user at this customer, then sorts them by planned
      /// end, newest first, before returning.
      /// </summary>
      public ActivityCollection GetHistoricalActivitiesForUser(User user)
      {
         var result =  new ActivityCollection(user,
                                              this,
                                              new List<ActivityStatus>
                                              {
                                                 ActivityStatus.Closed
                                              });
         result.OrderByPlannedEndDesc();

         return result;
      }

      /// <summary>
      /// Throws InvalidOperationException if this user already has a request in Created or
      /// PartlyProcessed status for this customer. Otherwise it returns a new, unsaved draft.
      /// </summary>
      public CustomerModificationRequestDraft RequestEdit(User user)
      {
         var customerModificationRequestInternalId = GetPendingModificationRequestInternalId(user);

         if (customerModificationRequestInternalId.HasValue)
         {
            throw new InvalidOperationException();
         }

         return new CustomerModificationRequestDraft(user, this, false);
      }

      public ReadOnlyCommitmentCollection GetReadOnlyCommitments(User user)
      {
         return new ReadOnlyCommitmentCollection(this, user);
      }

      public SettledCommitmentCollection GetSettledCommitments(User user)
      {
         return new SettledCommitmentCollection(this, user);
      }

      /// <summary>
      /// A new object is built on each call; nothing is cached per sales team here.
      /// </summary>
      public CustomerSTData GetSTData(SalesTeam salesTeam)
      {
         return new CustomerSTData(this, salesTeam);
      }

      /// <summary>
      /// Static: the definitions depend only on the sales team and the Customer reference kind, not
      /// on any customer instance.
      /// </summary>
      public static GenInfoDefinitionCollection GetGenInfoDefinitions(SalesTeam salesTeam)
      {
         return new GenInfoDefinitionCollection(GeneralInfo.GenInfoReference.Customer, salesTeam.SalesTeamInternalId);
      }

      public CodelistItemCollection GetAvailableCompensationTypes(User user)
      {
         return new CodelistItemCollection(CodelistItemId.CompensationType, user, this);
      }

      public CompensationDraft AddCompensation(SalesTeam salesTeam, CodelistItem compensationType, CustomerActivity activity)
      {
         return new CompensationDraft(this, salesTeam, activity, compensationType);
      }

      /// <summary>
      /// Lets callers test an id before constructing a Customer, whose constructor throws
      /// RecordNotFoundException for unknown ids.
      /// </summary>
      internal static bool CheckIfExists(int customerInternalId)
      {
         bool result;
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckCustomerStatement,
                                                                                         true,
                                                                                         new DbIntParameter("cus_id", customerInternalId)))
         {
            result = dataReaderRow != null;
         }
         return result;
      }

      /// <summary>
      /// True only for an existing customer that is also a wholesaler. An unknown id and a
      /// non-wholesaler both give false.
      /// </summary>
      internal static bool CheckWholesalerIfExists(int customerInternalId)
      {
         bool result;

         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckWholesalerStatement,
                                                                                         true,
                                                                                         new DbIntParameter("cus_id", customerInternalId)))
         {
            result = dataReaderRow != null;
         }

         return result;
      }

      /// <summary>
      /// Not cached: each call queries CusTerr again.
      /// </summary>
      internal bool CheckExistsAnyTerritory()
      {
         bool result;
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsTerritoryStatement,
                                                                                         true,
                                                                                         new DbIntParameter("customerId", CustomerInternalId)))
         {
            result = dataReaderRow != null;
         }

         return result;
      }

      /// <summary>
      /// Converts the two enum statuses with the converter so that the query compares against the
      /// same string values stored in CMR_ProcessingStatus. Returns null when no open request by
      /// this user exists.
      /// </summary>
      internal int? GetPendingModificationRequestInternalId(User user)
      {
         int? result = null;
         var convertor = new CustomerApprovalProcessingStatusToDbValueConverter();

         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(PendingModificationRequestStatement,
                                                                                         true,
                                                                                         new DbIntParameter("customerId", InternalId),
                                                                                         new DbIntParameter("userID", user.UserInternalId),
                                                                                         new DbStringParameter("created", convertor.Convert(CustomerApprovalProcessingStatus.Created)),
                                                                                         new DbStringParameter("partlyProcessed", convertor.Convert(CustomerApprovalProcessingStatus.PartlyProcessed))))
         {
            if (dataReaderRow != null)
            {
               result = dataReaderRow.GetIntValue("CustomerModificationRequestInternalId");
            }
         }

         return result;
      }

      /// <summary>
      /// Replaces the shared repository for all instances. Later calls to GetCustomerInfoItems and
      /// GetVisitPriorityData read from the new one.
      /// </summary>
      internal static void ResetCustomerConfigurationRepository()
      {
         _customerConfigurationRepository = new CustomerConfigurationRepository();
      }

      /// <summary>
      /// Copies the row into properties. Nullable string reads pass true as the second argument;
      /// the code-list keys are captured into closures instead of being resolved immediately.
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         // GetValueOrDefault turns a null into 0. The row was selected by this id, so the value
         // read equals the id requested.
         InternalId = dataReaderRow.GetIntValue("InternalId").GetValueOrDefault();
         // A null location number becomes 0 here, so the property holds 0, not null, whenever the
         // column is empty.
         InternationalLocationNumber = dataReaderRow.GetIntValue("InternationalLocationNumber").GetValueOrDefault();
         Id = dataReaderRow.GetStringValue("Id", true);
         Name = dataReaderRow.GetStringValue("Name", true);
         Name2 = dataReaderRow.GetStringValue("Name2", true);
         Name3 = dataReaderRow.GetStringValue("Name3", true);
         Name4 = dataReaderRow.GetStringValue("Name4", true);
         Address1 = dataReaderRow.GetStringValue("Address1", true);
         Address2 = dataReaderRow.GetStringValue("Address2", true);
         City = dataReaderRow.GetStringValue("City", true);
         State = dataReaderRow.GetStringValue("State", true);
         Zip = dataReaderRow.GetStringValue("Zip", true);
         District = dataReaderRow.GetStringValue("District", true);
         Country = dataReaderRow.GetStringValue("Country", true);
         Phone = dataReaderRow.GetStringValue("Phone", true);
         Mobile = dataReaderRow.GetStringValue("Mobile", true);
         Email = dataReaderRow.GetStringValue("Email", true);
         Fax = dataReaderRow.GetStringValue("Fax", true);
         EuRegistrationCode = dataReaderRow.GetStringValue("EuRegistrationCode", true);
         RegistrationCode = dataReaderRow.GetStringValue("RegistrationCode", true);
         Note = dataReaderRow.GetStringValue("Note", true);
         VatCode = dataReaderRow.GetStringValue("VatCode", true);
         Account = dataReaderRow.GetStringValue("Account", true);
         IBAN = dataReaderRow.GetStringValue("IBAN", true);
         Webpage = dataReaderRow.GetStringValue("Webpage", true);
         Credit = dataReaderRow.GetDecimalValue("Credit");
         CreditLimit = dataReaderRow.GetDecimalValue("CreditLimit");
         // .Value on a nullable bool: if the column were null this would throw
         // InvalidOperationException and the constructor would fail.
         IsWholesaler = dataReaderRow.GetBoolValue("IsWholesaler").Value;
         PaymentLimit = dataReaderRow.GetDecimalValue("PaymentLimit");
         // The flags are captured once. IsCreditBlocked and IsActivityBlocked read this snapshot.
         Flags = new Flags(dataReaderRow.GetIntValue("CusFlags").Value);

         // Keys are read now, while the reader row is still open inside the constructor's using
         // block. The lambdas below capture these locals, not the reader, so they can run later.
         var codelist1Key = dataReaderRow.GetIntValue("CustomerCL1");
         var codelist2Key = dataReaderRow.GetIntValue("CustomerCL2");
         var codelist3Key = dataReaderRow.GetIntValue("CustomerCL3");
         var codelist4Key = dataReaderRow.GetIntValue("CustomerCL4");
         var codelist5Key = dataReaderRow.GetIntValue("CustomerCL5");
         var codelist6Key = dataReaderRow.GetIntValue("CustomerCL6");
         var codelist7Key = dataReaderRow.GetIntValue("CustomerCL7");
         var codelist8Key = dataReaderRow.GetIntValue("CustomerCL8");
         var codelist9Key = dataReaderRow.GetIntValue("CustomerCL9");
         var codelist10Key = dataReaderRow.GetIntValue("CustomerCL10");
         var codelist11Key = dataReaderRow.GetIntValue("CustomerCL11");
         var codelist12Key = dataReaderRow.GetIntValue("CustomerCL12");

         // A missing key yields a null item without calling GetCodelistItem. The lookup runs at
         // most once, on the first read of Codelist1Value. The next eleven wrappers follow the
         // same pattern.
         _codelist1Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist1Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist1, codelist1Key.Value);
                                                       });

         _codelist2Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist2Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist2, codelist2Key.Value);
                                                       });

         _codelist3Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist3Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist3, codelist3Key.Value);
                                                       });

         _codelist4Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist4Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist4, codelist4Key.Value);
                                                       });

         _codelist5Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist5Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist5, codelist5Key.Value);
                                                       });

         _codelist6Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist6Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist6, codelist6Key.Value);
                                                       });

         _codelist7Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist7Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist7, codelist7Key.Value);
                                                       });

         _codelist8Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist8Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist8, codelist8Key.Value);
                                                       });

         _codelist9Value = new Lazy<CodelistItem>(() =>
                                                       {
                                                          if (!codelist9Key.HasValue)
                                                          {
                                                             return null;
                                                          }
                                                          return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist9, codelist9Key.Value);
                                                       });

         _codelist10Value = new Lazy<CodelistItem>(() =>
                                                        {
                                                           if (!codelist10Key.HasValue)
                                                           {
                                                              return null;
                                                           }
                                                           return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist10, codelist10Key.Value);
                                                        });

         _codelist11Value = new Lazy<CodelistItem>(() =>
                                                        {
                                                           if (!codelist11Key.HasValue)
                                                           {
                                                              return null;
                                                           }
                                                           return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist11, codelist11Key.Value);
                                                        });

         _codelist12Value = new Lazy<CodelistItem>(() =>
                                                        {
                                                           if (!codelist12Key.HasValue)
                                                           {
                                                              return null;
                                                           }
                                                           return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerCodelist12, codelist12Key.Value);
                                                        });

         // The generic decimal, integer and text fields come from the reserved columns aliased in
         // the load query, in order: NReserved and NReserved2, LReserved and LReserved2, TReserved
         // and TReserved2.
         DecimalField1 = dataReaderRow.GetDecimalValue("NReserved");
         DecimalField2 = dataReaderRow.GetDecimalValue("NReserved2");
         IntegerField1 = dataReaderRow.GetIntValue("LReserved");
         IntegerField2 = dataReaderRow.GetIntValue("LReserved2");
         TextField1 = dataReaderRow.GetStringValue("TReserved", true);
         TextField2 = dataReaderRow.GetStringValue("TReserved2", true);
         // Latitude and longitude are read separately and combined only if both are present.
         var latitude = dataReaderRow.GetDoubleValue("CustomerLat");
         var longitude = dataReaderRow.GetDoubleValue("CustomerLong");
         // With only one coordinate present, Position stays null rather than holding a half-filled
         // value.
         if (latitude.HasValue && longitude.HasValue)
         {
            Position = new GeographicCoordinates(latitude.Value, longitude.Value);
         }

         // Nullable read, so a missing value stays null.
         SafetyRadiusInMeters = dataReaderRow.GetIntValue("SafetyRadiusInMeters");
      }

      /// <summary>
      /// Loads the sales teams filtered to this user and returns their internal ids as SQL-ready
      /// text for the IN clause of the same-team visit query.
      /// </summary>
      private string GetUserSalesTeamIds(User user)
      {
         var salesTeamCollectionFilterBuilder = new SalesTeamCollectionFilterBuilder();
         salesTeamCollectionFilterBuilder.FilterSalesTeamForUserOnly(user);
         var salesTeamCollection = new SalesTeamCollection();
         salesTeamCollection.LoadItems(salesTeamCollectionFilterBuilder);
         // Joins with ", ". For example, teams 3 and 7 give "3, 7", and a single team 5 gives "5".
         // An empty collection gives an empty string.
         return string.Join(", ", salesTeamCollection.Select(x => x.SalesTeamInternalId));
      }
   }
}
