/*
 * Loads one customer's settings for one sales team from the CustomerST table and exposes them as
 * typed properties, turning stored ids into objects only when they are first read. The constructor
 * runs one query keyed by customer and sales team and copies the row into private ids, a flag word
 * and custom fields through FillFieldsFromDataReader. It then wraps each id in a Lazy that builds
 * the matching Customer, PaymentTerm, CodelistItem or AssortmentBanner on first access. The Flag*
 * bit masks decode the flag word into boolean properties, and static members share codelist value
 * lists and custom labels across all instances. The remaining methods run their own queries or
 * build general-info and store-rating objects for the same customer and sales team.
 */
namespace Ixritec.BusinessLayer.Customers
{
    using System;
    using System.Linq;
    using BusinessLayer.Activities;
    using BusinessLayer.Codelists;
    using BusinessLayer.Customers.Assortment;
    using BusinessLayer.Customers.Classifications;
    using BusinessLayer.GeneralInfo;
    using BusinessLayer.GeneralInfo.Repository;
    using BusinessLayer.Infrastructure;
    using BusinessLayer.Infrastructure.Database;
    using BusinessLayer.Infrastructure.Database.DbWrappers;
    using BusinessLayer.Payments;
    using BusinessLayer.PaymentTerms;
    using BusinessLayer.SalesTeams;
    using BusinessLayer.StoreRatings;
    using BusinessLayer.Users;
    using BusinessLayer.WorkingDay;

    /// <summary>
    /// CustomerSTData holds and retrieves Information related to the Customer that reside in CustomerST.
    /// CustomerST has connection to Customer and SalesTeam tables.
    /// </summary>
    public class CustomerSTData : ICustomerSTData
    {
        /// <summary>
        /// Reads the customer's CustomerST row together with its default partners. Each partner
        /// role (distributor, bill-to, ship-to, payer) is left-joined twice: first to the link
        /// table row marked as default (CD_Default, CBT_Default, CSH_Default or CP_Default = 1),
        /// then to the partner's own CustomerST row in the same sales team. A partner id therefore
        /// comes back only if that partner also has a CustomerST row for this sales team, and
        /// otherwise it is NULL. The distributor must also have CUS_Distrib = 1. Column aliases
        /// must match the names read in FillFieldsFromDataReader.
        /// </summary>
        private const string SqlStatement = @"
       SELECT CustomerST.ST_ID as SalesTeamId, 
             CustomerST.CST_FLAGS as StFlags, 
             CustomerST.CST_CL1 as Codelist1, 
             CustomerST.CST_CL2 as Codelist2, 
             CustomerST.CST_CL3 as Codelist3, 
             CustomerST.CST_CL4 as Codelist4, 
             CustomerST.CST_CL5 as Codelist5, 
             CustomerST.CST_CL6 as Codelist6,
             CustomerST.CST_CL7 as Codelist7, 
             CustomerST.CST_CL8 as Codelist8, 
             CustomerST.CST_CL9 as Codelist9, 
             CustomerST.CST_CL10 as Codelist10, 
             CustomerST.CST_CL11 as Codelist11, 
             CustomerST.CST_CL12 as Codelist12,
             CustomerST.CST_Frequency as ExpectedVisitFrequency,
             CustomerST.CST_Note as Note, 
             CustomerST.CST_NoteRO as ReadOnlyNote, 
             CustomerST.CST_TReserved as TextField, 
             CustomerST.CST_TReserved2 as TextField2, 
             CustomerST.CST_NReserved as DecimalField, 
             CustomerST.CST_NReserved2 as DecimalField2, 
             CustomerST.CST_LReserved as IntegerField, 
             CustomerST.CST_LReserved2 as IntegerField2,
             CustomerST.CST_CustomerHQ as HeadquartersId,
             CustomerST.CST_IDPath as CusIdPath,
             CustomerST.CST_MinOrdSum as MinOrderSum,
             CustomerST.CST_LimOrdSum as LimitOrderSum,
             CustomerST.CST_HardListing as HardListingFlag,
             CustomerST.HIE_ID_AssortmentBanner as AssortmentBannerHierarchyId, 
             CustomerST.HIN_ID_AssortmentBanner as AssortmentBannerId, 
             CustomerBillToST.CUS_ID as BillToId,
             CustomerShipToST.CUS_ID as ShipToId,
             CustomerPayerST.CUS_ID as PayerId, 
             CustomerDistributorST.CUS_ID as WholesalerId,                       
             CustomerST.PT_ID as PaymentTermInternalId,
             CustomerST.CST_DocumentSignatureIsMandatory as DocumentSignatureIsMandatory,
             CustomerST.CST_DocumentPONumberIsMandatory as DocumentPONumberIsMandatory
      FROM CustomerST
           left outer join CustomerDistributor as CustomerDistributor
                on CustomerDistributor.CUS_ID = CustomerST.CUS_ID
               and CustomerDistributor.ST_ID = CustomerST.ST_ID
               and CustomerDistributor.CD_Default=1
           left outer join Customer as Distributor
                on Distributor.CUS_ID = CustomerDistributor.CD_Distributor
               and Distributor.CUS_Distrib = 1 
           left outer join CustomerST as CustomerDistributorST
                on CustomerDistributorST.CUS_ID = Distributor.CUS_ID
               and CustomerDistributorST.ST_ID = CustomerDistributor.ST_ID
           left outer join CustomerBillTo as CustomerBillTo
                on CustomerBillTo.CUS_ID = CustomerST.CUS_ID
                and CustomerBillTo.ST_ID = CustomerST.ST_ID
                and CustomerBillTo.CBT_Default=1
           left outer join CustomerST as CustomerBillToST
                on CustomerBillToST.CUS_ID = CustomerBillTo.CBT_BillTo
               and CustomerBillToST.ST_ID = CustomerBillTo.ST_ID
           left outer join CustomerShipTo as CustomerShipTo
                on CustomerShipTo.CUS_ID = CustomerST.CUS_ID
               and CustomerShipTo.ST_ID = CustomerST.ST_ID
               and CustomerShipTo.CSH_Default=1
           left outer join CustomerST as CustomerShipToST
                on CustomerShipToST.CUS_ID = CustomerShipTo.CSH_ShipTo
               and CustomerShipToST.ST_ID = CustomerShipTo.ST_ID
           left outer join CustomerPayer as CustomerPayer
                on CustomerPayer.CUS_ID = CustomerST.CUS_ID
               and CustomerPayer.ST_ID = CustomerST.ST_ID
               and CustomerPayer.CP_Default=1
           left outer join CustomerST as CustomerPayerST
                on CustomerPayerST.CUS_ID = CustomerPayer.CP_Payer
               and CustomerPayerST.ST_ID = CustomerPayer.ST_ID
      WHERE CustomerST.CUS_ID = @cus_id 
        AND CustomerST.ST_ID = @st_id";

        /// <summary>
        /// Static, so all instances share one value list per codelist. The Lazy builds each
        /// collection on first read of the matching STCodelistNPossibleValues property and then
        /// keeps it for the rest of the process. The other eleven fields follow the same pattern
        /// with their own CodelistItemId.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> Codelist1Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist1));

        private static readonly Lazy<CodelistItemCollection> Codelist2Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist2));

        private static readonly Lazy<CodelistItemCollection> Codelist3Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist3));

        private static readonly Lazy<CodelistItemCollection> Codelist4Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist4));

        private static readonly Lazy<CodelistItemCollection> Codelist5Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist5));

        private static readonly Lazy<CodelistItemCollection> Codelist6Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist6));

        private static readonly Lazy<CodelistItemCollection> Codelist7Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist7));

        private static readonly Lazy<CodelistItemCollection> Codelist8Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist8));

        private static readonly Lazy<CodelistItemCollection> Codelist9Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist9));

        private static readonly Lazy<CodelistItemCollection> Codelist10Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist10));

        private static readonly Lazy<CodelistItemCollection> Codelist11Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist11));

        private static readonly Lazy<CodelistItemCollection> Codelist12Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CustomerSTCodelist12));

        /// <summary>
        /// Customer and sales team given to the constructor; both key the CustomerST query and are
        /// passed on to every collection and rating built here.
        /// </summary>
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;
        /// <summary>
        /// Each of these Lazy fields turns a stored id into an object on first read and keeps the
        /// result, including a null result when the id was missing.
        /// </summary>
        private readonly Lazy<PaymentTerm> _paymentTerm;
        private readonly Lazy<Customer> _preferredWholesaler;
        private readonly Lazy<Customer> _preferredBillTo;
        private readonly Lazy<Customer> _preferredShipTo;
        private readonly Lazy<Customer> _preferredPayer;

        /// <summary>
        /// One lazily resolved CodelistItem per custom codelist slot, built from the matching
        /// _codelistN id.
        /// </summary>
        private readonly Lazy<CodelistItem> _codelistItem1;
        private readonly Lazy<CodelistItem> _codelistItem2;
        private readonly Lazy<CodelistItem> _codelistItem3;
        private readonly Lazy<CodelistItem> _codelistItem4;
        private readonly Lazy<CodelistItem> _codelistItem5;
        private readonly Lazy<CodelistItem> _codelistItem6;
        private readonly Lazy<CodelistItem> _codelistItem7;
        private readonly Lazy<CodelistItem> _codelistItem8;
        private readonly Lazy<CodelistItem> _codelistItem9;
        private readonly Lazy<CodelistItem> _codelistItem10;
        private readonly Lazy<CodelistItem> _codelistItem11;
        private readonly Lazy<CodelistItem> _codelistItem12;

        /// <summary>
        /// Partner lists for this customer in the sales team, each loaded by its own
        /// CustomerCollection call only when its property is first read.
        /// </summary>
        private readonly Lazy<CustomerCollection> _billToCollection;
        private readonly Lazy<CustomerCollection> _shipToCollection;
        private readonly Lazy<CustomerCollection> _payerCollection;
        private readonly Lazy<CustomerCollection> _wholesalersColletion;

        private readonly Lazy<PaymentMethodTypeCollection> _paymentTypes;

        /// <summary>
        /// Repositories are created on first use by CreateGenInfo and SaveGenInfo and are not
        /// shared between instances.
        /// </summary>
        private readonly Lazy<GenInfoTemporaryRepository> _genInfoTemporaryRepository;
        private readonly Lazy<GenInfoRepository> _genInfoRepository;

        private readonly Lazy<AssortmentBanner> _assortmentBanner;

        /// <summary>
        /// Raw ids copied from the query row. They stay null when the column is NULL or when no
        /// CustomerST row exists, and every Lazy built on them then yields null.
        /// </summary>
        private int? _codelist1;
        private int? _codelist2;
        private int? _codelist3;
        private int? _codelist4;
        private int? _codelist5;
        private int? _codelist6;
        private int? _codelist7;
        private int? _codelist8;
        private int? _codelist9;
        private int? _codelist10;
        private int? _codelist11;
        private int? _codelist12;
        private int? _preferredBillToId;
        private int? _preferredShipToId;
        private int? _preferredPayerId;
        private int? _paymentTermInternalId;
        private int? _preferredWholesalerId;
        private int? _assortmentBannerHierarchyInternalId;
        private int? _assortmentBannerNodeInternalId;

        private readonly Lazy<CustomerClassificationCollection> _customerClassificationCollection;
        /// <summary>
        /// Set only by CreateGenInfo. It is null until CreateGenInfo has been called, and
        /// SaveGenInfo passes whatever it holds to the repository.
        /// </summary>
        private GenInfoCollection _currentGenInfo;

        /// <summary>
        /// Runs the CustomerST query at once, so construction costs one database round trip. All
        /// other lookups wait until their property is first read. The lambdas created here read the
        /// private id fields when they run, not when they are created, so they see the values
        /// FillFieldsFromDataReader stored.
        /// </summary>
        public CustomerSTData(Customer customer, SalesTeam salesTeam)
        {
            _customer = customer;
            _salesTeam = salesTeam;

            // Gives the flag word a zero value before the query, so every flag property reads
            // false if no row is loaded.
            SalesTeamFlags = new Flags(0);
            // The using block disposes the row reader when the block ends. Nothing created inside
            // keeps a reference to customerData, so the Lazy factories stay valid after disposal.
            using (var customerData = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true,
                new DbIntParameter("cus_id", _customer.CustomerInternalId),
                new DbIntParameter("st_id", salesTeam.SalesTeamInternalId)))
            {
                // The factory reads the Customer property, which returns the _customer set at the
                // top of the constructor. Each of the four partner collections is loaded by a
                // separate call on a fresh CustomerCollection for the same sales team.
                _billToCollection = new Lazy<CustomerCollection>(
                    () =>
                    {
                        var collection =
                            new CustomerCollection(salesTeam);
                        collection.SetBillToPartnersForCustomerOnly(Customer);

                        return collection;
                    });

                _shipToCollection = new Lazy<CustomerCollection>(
                    () =>
                    {
                        var collection =
                            new CustomerCollection(salesTeam);
                        collection.SetShipToPartnersForCustomerOnly(Customer);

                        return collection;
                    });

                _payerCollection = new Lazy<CustomerCollection>(
                    () =>
                    {
                        var collection =
                            new CustomerCollection(salesTeam);
                        collection.SetPayerPartnersForCustomerOnly(Customer);

                        return collection;
                    });

                _wholesalersColletion = new Lazy<CustomerCollection>(
                    () =>
                    {
                        var collection =
                            new CustomerCollection(salesTeam);
                        collection.SetWholeSalerPartnersForCustomerOnly(Customer);

                        return collection;
                    });

                // With no CustomerST row for this customer and sales team, none of the fields are
                // filled. Ids stay null, numbers and text stay null, and the boolean properties
                // stay false.
                if (customerData != null)
                {
                    FillFieldsFromDataReader(customerData);
                }
                else
                {
                    SalesTeamFlags = new Flags(0); // no data
                }

                // Built from the constructor arguments, so payment method types do not depend on
                // whether a CustomerST row was found.
                _paymentTypes = new Lazy<PaymentMethodTypeCollection>(() => new PaymentMethodTypeCollection(customer, SalesTeam));

                // Returns null when the slot has no stored id, and otherwise asks
                // CodelistItemCollection for the item with that id in codelist 1. Slots 2 to 12
                // repeat this with their own field and CodelistItemId.
                _codelistItem1 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist1.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist1, _codelist1.Value);
                    });

                _codelistItem2 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist2.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist2, _codelist2.Value);
                    });

                _codelistItem3 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist3.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist3, _codelist3.Value);
                    });

                _codelistItem4 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist4.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist4, _codelist4.Value);
                    });

                _codelistItem5 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist5.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist5, _codelist5.Value);
                    });

                _codelistItem6 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist6.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist6, _codelist6.Value);
                    });

                _codelistItem7 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist7.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist7, _codelist7.Value);
                    });

                _codelistItem8 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist8.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist8, _codelist8.Value);
                    });

                _codelistItem9 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist9.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist9, _codelist9.Value);
                    });

                _codelistItem10 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist10.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist10, _codelist10.Value);
                    });

                _codelistItem11 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist11.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist11, _codelist11.Value);
                    });

                _codelistItem12 = new Lazy<CodelistItem>(
                    () =>
                    {
                        if (!_codelist12.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CustomerSTCodelist12, _codelist12.Value);
                    });

                // Builds a new Customer from the default payer id. The bill-to, ship-to and
                // wholesaler factories below work the same way.
                _preferredPayer = new Lazy<Customer>(
                    () =>
                    {
                        if (_preferredPayerId == null)
                        {
                            return null;
                        }

                        return new Customer(_preferredPayerId.Value);
                    });

                _preferredBillTo = new Lazy<Customer>(
                    () =>
                    {
                        if (_preferredBillToId == null)
                        {
                            return null;
                        }

                        return new Customer(_preferredBillToId.Value);
                    });

                _preferredShipTo = new Lazy<Customer>(
                    () =>
                    {
                        if (_preferredShipToId == null)
                        {
                            return null;
                        }

                        return new Customer(_preferredShipToId.Value);
                    });

                // DefaultPaymentTerm reads this; it yields null when the row had no PT_ID.
                _paymentTerm = new Lazy<PaymentTerm>(
                    () =>
                    {
                        if (_paymentTermInternalId == null)
                        {
                            return null;
                        }

                        return new PaymentTerm(_paymentTermInternalId.Value);
                    });

                _preferredWholesaler =
                    new Lazy<Customer>(
                        () =>
                        {
                            if (_preferredWholesalerId == null)
                            {
                                return null;
                            }

                            return new Customer(_preferredWholesalerId.Value);
                        });

                // Both ids are needed. If either the hierarchy id or the node id is null, no
                // banner is built. The banner receives this instance as its owner.
                _assortmentBanner = new Lazy<AssortmentBanner>(
                    () =>
                    {
                        if (_assortmentBannerHierarchyInternalId == null || _assortmentBannerNodeInternalId == null)
                        {
                            return null;
                        }

                        return new AssortmentBanner(
                        _assortmentBannerHierarchyInternalId.Value,
                        _assortmentBannerNodeInternalId.Value,
                        this);
                    });
            }

            // Created outside the using block because they do not depend on the query row.
            _genInfoTemporaryRepository = new Lazy<GenInfoTemporaryRepository>(() => new GenInfoTemporaryRepository());
            _genInfoRepository = new Lazy<GenInfoRepository>(() => new GenInfoRepository());

            // Loads the classifications for the same customer and sales team when
            // CustomerClassification is first read.
            _customerClassificationCollection =
                new Lazy<CustomerClassificationCollection>(
                    () =>
                    new CustomerClassificationCollection(
                        _customer, _salesTeam));
        }

        /// <summary>
        /// Custom free fields copied from the row. Their internal setters let code in this assembly
        /// change the values after loading.
        /// </summary>
        public string STNote { get; internal set; }

        public string ReadOnlySTNote { get; internal set; }

        public decimal? STDecimalField { get; internal set; }

        public string STTextField { get; internal set; }

        public int? STIntegerField { get; internal set; }

        public int? STIntegerField2 { get; internal set; }

        public string STTextField2 { get; internal set; }

        public decimal? STDecimalField2 { get; internal set; }

        /// <summary>
        /// Order amount limits for this customer in the sales team. They are null when the columns
        /// are NULL or no row exists.
        /// </summary>
        public decimal? LimitOrderSum { get; private set; }

        public decimal? MinOrderSum { get; private set; }

        /// <summary>
        /// Reading any STCodelistNValue property triggers the lookup in its Lazy at most once;
        /// later reads return the same item or null.
        /// </summary>
        public CodelistItem STCodelist1Value
        {
            get
            {
                return _codelistItem1.Value;
            }
        }

        public CodelistItem STCodelist2Value
        {
            get
            {
                return _codelistItem2.Value;
            }
        }

        public CodelistItem STCodelist3Value
        {
            get
            {
                return _codelistItem3.Value;
            }
        }

        public CodelistItem STCodelist4Value
        {
            get
            {
                return _codelistItem4.Value;
            }
        }

        public CodelistItem STCodelist5Value
        {
            get
            {
                return _codelistItem5.Value;
            }
        }

        public CodelistItem STCodelist6Value
        {
            get
            {
                return _codelistItem6.Value;
            }
        }

        public CodelistItem STCodelist7Value
        {
            get
            {
                return _codelistItem7.Value;
            }
        }

        public CodelistItem STCodelist8Value
        {
            get
            {
                return _codelistItem8.Value;
            }
        }

        public CodelistItem STCodelist9Value
        {
            get
            {
                return _codelistItem9.Value;
            }
        }

        public CodelistItem STCodelist10Value
        {
            get
            {
                return _codelistItem10.Value;
            }
        }

        public CodelistItem STCodelist11Value
        {
            get
            {
                return _codelistItem11.Value;
            }
        }

        public CodelistItem STCodelist12Value
        {
            get
            {
                return _codelistItem12.Value;
            }
        }

        /// <summary>
        /// Lists all allowed items for codelist slot 1 and does not depend on any customer. The
        /// same list object is returned to every caller.
        /// </summary>
        public static CodelistItemCollection STCodelist1PossibleValues
        {
            get
            {
                return Codelist1Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist2PossibleValues
        {
            get
            {
                return Codelist2Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist3PossibleValues
        {
            get
            {
                return Codelist3Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist4PossibleValues
        {
            get
            {
                return Codelist4Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist5PossibleValues
        {
            get
            {
                return Codelist5Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist6PossibleValues
        {
            get
            {
                return Codelist6Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist7PossibleValues
        {
            get
            {
                return Codelist7Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist8PossibleValues
        {
            get
            {
                return Codelist8Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist9PossibleValues
        {
            get
            {
                return Codelist9Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist10PossibleValues
        {
            get
            {
                return Codelist10Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist11PossibleValues
        {
            get
            {
                return Codelist11Collection.Value;
            }
        }

        public static CodelistItemCollection STCodelist12PossibleValues
        {
            get
            {
                return Codelist12Collection.Value;
            }
        }

        /// <summary>
        /// Each of the four preferred partners is built once from the default partner id found by
        /// the query; null means no default partner with a CustomerST row in this sales team.
        /// </summary>
        public Customer PreferredWholesaler
        {
            get
            {
                return _preferredWholesaler.Value;
            }
        }

        public Customer PreferredBillTo
        {
            get
            {
                return _preferredBillTo.Value;
            }
        }

        public Customer PreferredShipTo
        {
            get
            {
                return _preferredShipTo.Value;
            }
        }

        public Customer PreferredPayer
        {
            get
            {
                return _preferredPayer.Value;
            }
        }

        /// <summary>
        /// Each flag property checks one bit of the CST_FLAGS word. For example, a stored value of
        /// 65538 is 1 &lt;&lt; 16 plus 1 &lt;&lt; 1, so IsDeliveryDayAlsoOnMonday and
        /// HasOrdersBlocked read true and IsIndirect reads false.
        /// </summary>
        public bool IsIndirect
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagIndirect);
            }
        }

        public bool HasOrdersBlocked
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagOrderingBlocked);
            }
        }

        public bool HasCompensationsBlocked
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagOrderingBlocked);
            }
        }

        public bool HasPaymentsBlocked
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagOrderingBlocked);
            }
        }

        public bool HasBookingSheetsBlocked
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagOrderingBlocked);
            }
        }

        public bool IsCashPaymentOnly
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagCashPaymentOnly);
            }
        }

        /// <summary>
        /// Bit 1 &lt;&lt; 3, value 8.
        /// </summary>
        public bool IsProspect
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagProspect);
            }
        }

        /// <summary>
        /// Both listing properties come from the single HardListingFlag column in
        /// FillFieldsFromDataReader.
        /// </summary>
        public bool IsUsingSoftListing { get; private set; }

        public bool IsUsingHardListing { get; private set; }

        /// <summary>
        /// Bit 1 &lt;&lt; 14, value 16384.
        /// </summary>
        public bool IsUsingAggregatedInvoices
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagUsingAggregatedInvoices);
            }
        }

        /// <summary>
        /// The seven delivery-day flags use consecutive bits 1 &lt;&lt; 16 (Monday) through 1
        /// &lt;&lt; 22 (Sunday), values 65536 through 4194304.
        /// </summary>
        public bool IsDeliveryDayAlsoOnMonday
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagDeliveryDayAlsoOnMonday);
            }
        }

        public bool IsDeliveryDayAlsoOnTuesday
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagDeliveryDayAlsoOnTuesday);
            }
        }

        public bool IsDeliveryDayAlsoOnWednesday
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagDeliveryDayAlsoOnWednesday);
            }
        }

        public bool IsDeliveryDayAlsoOnThursday
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagDeliveryDayAlsoOnThursday);
            }
        }

        public bool IsDeliveryDayAlsoOnFriday
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagDeliveryDayAlsoOnFriday);
            }
        }

        public bool IsDeliveryDayAlsoOnSaturday
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagDeliveryDayAlsoOnSaturday);
            }
        }

        public bool IsDeliveryDayAlsoOnSunday
        {
            get
            {
                return SalesTeamFlags.IsSet(FlagDeliveryDayAlsoOnSunday);
            }
        }
        
        /// <summary>
        /// Returns the lazily built PaymentTerm, or null when the row had no payment term id.
        /// </summary>
        public PaymentTerm DefaultPaymentTerm
        {
            get
            {
                PaymentTerm value = null;
                if (_paymentTerm != null)
                {
                    value = _paymentTerm.Value;
                }

                return value;
            }
        }

        public SalesTeam SalesTeam
        {
            get
            {
                return _salesTeam;
            }
        }

        /// <summary>
        /// Labels are fetched from CustomLabelLoader on every read; nothing is cached here. Each
        /// label getter passes its own CustomLabel value.
        /// </summary>
        public static string STCodelist1Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist1);
            }
        }

        public static string STCodelist2Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist2);
            }
        }

        public static string STCodelist3Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist3);
            }
        }

        public static string STCodelist4Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist4);
            }
        }

        public static string STCodelist5Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist5);
            }
        }

        public static string STCodelist6Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist6);
            }
        }

        public static string STCodelist7Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist7);
            }
        }

        public static string STCodelist8Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist8);
            }
        }

        public static string STCodelist9Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist9);
            }
        }

        public static string STCodelist10Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist10);
            }
        }

        public static string STCodelist11Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist11);
            }
        }

        public static string STCodelist12Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCodelist12);
            }
        }

        /// <summary>
        /// Captions for the custom text, integer and decimal fields, read the same way as the
        /// codelist labels.
        /// </summary>
        public static string STTextFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCustomText);
            }
        }

        public static string STTextFiel2dLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCustomText2);
            }
        }

        public static string STIntegerFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCustomInteger);
            }
        }

        public static string STIntegerField2Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCustomInteger2);
            }
        }

        public static string STDecimalFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCustomDecimal);
            }
        }

        public static string STDecimalField2Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CustomerSTCustomDecimal2);
            }
        }

        /// <summary>
        /// Returns the collection from the most recent CreateGenInfo call, or null if it was never
        /// called.
        /// </summary>
        public GenInfoCollection CurrentGenInfo => _currentGenInfo;

        public int? ExpectedVisitFrequency { get; internal set; }

        /// <summary>
        /// Each partner list property triggers its own CustomerCollection load on first read and
        /// returns the same collection afterwards.
        /// </summary>
        public CustomerCollection BillToPartners => _billToCollection.Value;

        public CustomerCollection ShipToPartners => _shipToCollection.Value;

        public CustomerCollection PayerPartners => _payerCollection.Value;

        public CustomerCollection Wholesalers => _wholesalersColletion.Value;

        public PaymentMethodTypeCollection PaymentTypes => _paymentTypes.Value;

        public CustomerClassificationCollection CustomerClassification => _customerClassificationCollection.Value;

        public AssortmentBanner AssortmentBanner => _assortmentBanner.Value;

        /// <summary>
        /// Unlike the preferred partners, this is not cached: every read builds a new Customer from
        /// HeadquartersId, and it returns null when that id is null.
        /// </summary>
        internal Customer Headquarters
        {
            get
            {
                Customer value = null;
                if (HeadquartersId != null)
                {
                    value = new Customer(HeadquartersId.Value);
                }

                return value;
            }
        }

        /// <summary>
        /// CST_CustomerHQ from the row.
        /// </summary>
        internal int? HeadquartersId { get; private set; }

        /// <summary>
        /// CST_IDPath from the row, kept as the raw string.
        /// </summary>
        internal string CusIdPath { get; private set; }

        /// <summary>
        /// Built from CST_FLAGS, with a NULL column giving 0. All flag properties read from it.
        /// </summary>
        internal Flags SalesTeamFlags { get; private set; }

        /// <summary>
        /// Bit masks for CST_FLAGS. Each returns a single power of two, so a mask has exactly one
        /// bit set.
        /// </summary>
        internal static int FlagIndirect
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Bit 1 &lt;&lt; 1, value 2.
        /// </summary>
        internal static int FlagOrderingBlocked
        {
            get
            {
                return 1 << 1;
            }
        }

        /// <summary>
        /// Bit 1 &lt;&lt; 2, value 4.
        /// </summary>
        internal static int FlagCashPaymentOnly
        {
            get
            {
                return 1 << 2;
            }
        }

        internal static int FlagProspect
        {
            get
            {
                return 1 << 3;
            }
        }

        internal static int FlagUsingAggregatedInvoices
        {
            get
            {
                return 1 << 14;
            }
        }

        /// <summary>
        /// The delivery-day masks run from bit 16 up to bit 22; bit 15 has no mask in this class.
        /// </summary>
        internal static int FlagDeliveryDayAlsoOnMonday
        {
            get
            {
                return 1 << 16;
            }
        }

        internal static int FlagDeliveryDayAlsoOnTuesday
        {
            get
            {
                return 1 << 17;
            }
        }

        internal static int FlagDeliveryDayAlsoOnWednesday
        {
            get
            {
                return 1 << 18;
            }
        }

        internal static int FlagDeliveryDayAlsoOnThursday
        {
            get
            {
                return 1 << 19;
            }
        }

        internal static int FlagDeliveryDayAlsoOnFriday
        {
            get
            {
                return 1 << 20;
            }
        }

        internal static int FlagDeliveryDayAlsoOnSaturday
        {
            get
            {
                return 1 << 21;
            }
        }

        internal static int FlagDeliveryDayAlsoOnSunday
        {
            get
            {
                return 1 << 22;
            }
        }

        /// <summary>
        /// Exposes the customer given to the constructor; the partner collection factories and the
        /// store rating methods read it.
        /// </summary>
        internal Customer Customer
        {
            get
            {
                return _customer;
            }
        }

        /// <summary>
        /// Document requirements copied from the row; both are false when no row was loaded.
        /// </summary>
        internal bool DocumentSignatureIsMandatory { get; private set; }

        internal bool DocumentPONumberIsMandatory { get; private set; }

        /// <summary>
        /// Prepares the temporary general-info table keyed by the customer id as text, then builds
        /// a collection for the customer and sales team. The collection is stored as CurrentGenInfo
        /// for a later SaveGenInfo. Each call replaces the stored collection with a new one.
        /// </summary>
        public GenInfoCollection CreateGenInfo()
        {
            // The table is set up before the collection is built, because the collection is
            // created right after it for the same customer key.
            _genInfoTemporaryRepository.Value.InitTemporaryTable(_customer.CustomerInternalId.ToString(), null, GenInfoReference.Customer);
            var genInfos = new GenInfoCollection(GenInfoReference.Customer, _customer.CustomerInternalId.ToString(), null, _salesTeam.SalesTeamInternalId, false, OneCodebaseModulesConfiguration.Instance.IsCustomersModuleEnabled);
            _currentGenInfo = genInfos;

            return genInfos;
        }

        /// <summary>
        /// Saves CurrentGenInfo under the customer id on behalf of the given user. Call
        /// CreateGenInfo first, because before that CurrentGenInfo is null.
        /// </summary>
        public void SaveGenInfo(User user)
        {
            _genInfoRepository.Value.Save(CurrentGenInfo, _customer.CustomerInternalId.ToString(), null, user);
        }

        /// <summary>
        /// Builds a store rating for the user's in-progress visit when one exists; otherwise it
        /// builds a new, unlinked rating for this customer and sales team.
        /// </summary>
        public StoreRating GetInProgressStoreRating(User user, IStoreRatingFormater storeRatingFormater)
        {
            StoreRating storeRating;

            var activities = default(ActivityCollection);

            var tripPresenter = new TripPresenter();
            // Activities are only looked up when the user has a trip running; without one,
            // activities stays null.
            var trip = tripPresenter.GetActualRunningTrip(user);

            // Keeps only activities of the running trip that are in progress and are customer
            // activities.
            if (trip != null)
            {
                activities = new ActivityCollection(user);
                var filterBuilder = new ActivityCollectionFilterBuilder();
                filterBuilder.FilterActivitiesWhereTripIs(trip);
                filterBuilder.FilterActivitiesWithStatuses(ActivityStatus.InProgress);
                filterBuilder.FilterCustomerActivites();
                activities.LoadItems(filterBuilder);
            }

            // Covers both a missing trip (null) and a trip with no matching activities (count 0).
            if (activities != null && activities.Count > 0)
            {
                // Of several matching activities, the last one in the loaded collection supplies
                // the activity id the rating is linked to.
                storeRating = new StoreRating(activities.Last().GetActivityInternalId(), user, Customer, SalesTeam, storeRatingFormater);
            }
            else
            {
                storeRating = new StoreRating(user, Customer, SalesTeam, storeRatingFormater);
            }

            return storeRating;
        }

        /// <summary>
        /// Builds a new collection of this customer's ratings in the sales team on each call.
        /// </summary>
        public StoreRatingCollection GetStoreRatings(User user, IStoreRatingFormater storeRatingFormater)
        {
            return new StoreRatingCollection(user, Customer, SalesTeam, storeRatingFormater);
        }

        /// <summary>
        /// Returns the average rating from the one perfect-store definition that applies to this
        /// customer, the user's role and the sales team. It returns null when no definition
        /// matches.
        /// </summary>
        public decimal? GetGroupAverageStoreRating(User user)
        {
            decimal? averageRating = null;

            // A store group applies if it is the generic group, lists this customer directly, or
            // contains a customer group the customer belongs to that is valid today. A NULL start
            // or end date counts as open because Coalesce replaces it with today. Groups with a
            // sequence number sort ahead of those without, then by ascending number, and LIMIT 1
            // keeps the first. For example, among groups numbered 2, 5 and unnumbered, the group
            // numbered 2 wins.
            using (var customerData = DatabaseContext.Current.Database.ExecuteQueryTopOne(@"
            select PerfectStoreDef.PSD_AverageRating  
            from PerfectStoreDef
               join StoreGroup
                 on StoreGroup.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroup.ST_ID = @salesTeamId
               join User_tab
                 on User_tab.SR_ID = PerfectStoreDef.SR_ID
                and User_tab.USR_ID = @userId
               left outer join StoreGroupCustomer
                 on StoreGroupCustomer.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroupCustomer.CUS_ID = @customerId
               left outer join CusGroup
                 on CusGroup.GRP_ID = StoreGroup.GRP_IDCus
                and CusGroup.CUS_ID = @customerId
               left outer join GroupDefinition
                 on GroupDefinition.GRP_ID = CusGroup.GRP_ID
            where (StoreGroup.SG_IntID = @IntIDGenericCustomers
                  or StoreGroupCustomer.CUS_ID is not null
                  or (CusGroup.CUS_ID is not null
                     and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                     and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)))
            order by case when StoreGroup.SG_SequenceNumber is null then 0 else 1 end desc, StoreGroup.SG_SequenceNumber asc
            LIMIT 1", true,
                new DbIntParameter("customerId", _customer.CustomerInternalId),
                new DbIntParameter("userId", user.UserInternalId),
                new DbIntParameter("salesTeamId", _salesTeam.SalesTeamInternalId),
                new DbStringParameter("IntIDGenericCustomers", "GenericCustomers"),
                new DbDateParameter("@date", CurrentDateTime.Instance.Get())))
            {
                // No matching definition leaves averageRating null; a found row can still give
                // null if PSD_AverageRating is NULL.
                if (customerData != null)
                {
                    averageRating = customerData.GetDecimalValue("PSD_AverageRating");
                }
            }

            return averageRating;
        }

        /// <summary>
        /// Copies every column of the CustomerST query row into fields and properties. The
        /// constructor calls it only when a row was found. Column names here must match the aliases
        /// in SqlStatement.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Partner ids are null when no default link exists or the partner has no CustomerST
            // row in this sales team. The Lazy partner properties then return null.
            _preferredWholesalerId = dataReaderRow.GetIntValue("WholesalerId");
            _preferredBillToId = dataReaderRow.GetIntValue("BillToId");
            _preferredShipToId = dataReaderRow.GetIntValue("ShipToId");
            _preferredPayerId = dataReaderRow.GetIntValue("PayerId");
            _paymentTermInternalId = dataReaderRow.GetIntValue("PaymentTermInternalId");
            // A NULL CST_FLAGS becomes 0, which clears every flag.
            SalesTeamFlags = new Flags(dataReaderRow.GetIntValue("StFlags") ?? 0);
            // Stored codelist ids are resolved to items only when the STCodelistNValue properties
            // are read.
            _codelist1 = dataReaderRow.GetIntValue("Codelist1");
            _codelist2 = dataReaderRow.GetIntValue("Codelist2");
            _codelist3 = dataReaderRow.GetIntValue("Codelist3");
            _codelist4 = dataReaderRow.GetIntValue("Codelist4");
            _codelist5 = dataReaderRow.GetIntValue("Codelist5");
            _codelist6 = dataReaderRow.GetIntValue("Codelist6");
            _codelist7 = dataReaderRow.GetIntValue("Codelist7");
            _codelist8 = dataReaderRow.GetIntValue("Codelist8");
            _codelist9 = dataReaderRow.GetIntValue("Codelist9");
            _codelist10 = dataReaderRow.GetIntValue("Codelist10");
            _codelist11 = dataReaderRow.GetIntValue("Codelist11");
            _codelist12 = dataReaderRow.GetIntValue("Codelist12");
            STDecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            STDecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
            STTextField = dataReaderRow.GetStringValue("TextField");
            STTextField2 = dataReaderRow.GetStringValue("TextField2");
            STIntegerField = dataReaderRow.GetIntValue("IntegerField");
            STIntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
            STNote = dataReaderRow.GetStringValue("Note");
            ReadOnlySTNote = dataReaderRow.GetStringValue("ReadOnlyNote");
            ExpectedVisitFrequency = dataReaderRow.GetIntValue("ExpectedVisitFrequency");
            LimitOrderSum = dataReaderRow.GetDecimalValue("LimitOrderSum");
            MinOrderSum = dataReaderRow.GetDecimalValue("MinOrderSum");
            CusIdPath = dataReaderRow.GetStringValue("CusIdPath");
            HeadquartersId = dataReaderRow.GetIntValue("HeadquartersId");
            // Both listing properties read the same HardListingFlag column, so when a row is
            // loaded exactly one of them is true. A value of true gives hard listing and false
            // gives soft listing.
            IsUsingHardListing = dataReaderRow.GetBoolValue("HardListingFlag").Value;
            IsUsingSoftListing = !dataReaderRow.GetBoolValue("HardListingFlag").Value;

            DocumentSignatureIsMandatory = dataReaderRow.GetBoolValue("DocumentSignatureIsMandatory").Value;
            DocumentPONumberIsMandatory = dataReaderRow.GetBoolValue("DocumentPONumberIsMandatory").Value;
            // The assortment banner is built only when both of these ids are present.
            _assortmentBannerHierarchyInternalId = dataReaderRow.GetIntValue("AssortmentBannerHierarchyId");
            _assortmentBannerNodeInternalId = dataReaderRow.GetIntValue("AssortmentBannerId");
        }
    }
}
