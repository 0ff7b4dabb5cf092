/*
 * Abstract base for orders that holds header identifiers, weights and totals, and sets up lazily
 * created repositories for temporary storage, configuration, general info, draft initialization
 * and campaigns. Many public operations first call InitOrder(false). It copies the order and its
 * general-info data into temporary tables once, when the internal id matches the subclass's
 * TemporaryOrderInternalId. General-info collections are keyed to that temporary id: the
 * order-level one is kept in CurrentGenInfo and per-product ones are cached by product id. Static
 * members give custom labels, shared order-type and cancellation-reason code lists, and the next
 * order number for a user.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.GeneralInfo.Repository;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.PaymentTerms;
using System.Linq;
using static System.String;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public abstract class Order
    {
        public int? OrderInternalId { get; internal set; }
        public string ExternalId { get; internal set; }
        public string OrderNumber { get; internal set; }
        public decimal? GrossWeight { get; internal set; }
        public decimal? NettoWeight { get; internal set; }
        public decimal? TotalVolume { get; internal set; }

        public decimal TotalValue { get; internal set; }
        public decimal TotalValueWithoutVAT { get; internal set; }
        public decimal TotalValueWithoutDiscountsAndVAT { get; internal set; }
        public decimal TotalNumberOfEaches { get; internal set; }
        public abstract SalesTeam SalesTeam { get; }
        public abstract Customer Customer { get; }

        /// <summary>
        /// Builds an id generator for the user's device and asks it for the next prefixed id of the
        /// order table, so each call produces a new number rather than returning the last one.
        /// </summary>
        public static string GetFollowingOrderNumberForUser(User user)
        {
            var docIdGenerator = new DatabaseIdGenerator(user.Device);

            return docIdGenerator.GetNextTabIdWithPrefix(DatabaseTable.OrderId);
        }

        /// <summary>
        /// Each label is fetched from CustomLabelLoader on every access; nothing is cached in this
        /// class.
        /// </summary>
        public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.OrderCodelist1);
        public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.OrderCodelist2);
        public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.OrderCodelist3);
        public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.OrderCodelist4);
        public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.OrderCodelist5);
        public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.OrderCodelist6);
        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.OrderCustomText);
        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.OrderCustomInteger);
        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.OrderCustomDecimal);

        /// <summary>
        /// Reading either property creates the configuration repository on first use, because it
        /// goes through the Lazy value.
        /// </summary>
        public string ActualConfigurationXml => OrderConfigurationRepository.Value.ConfigurationXml;
        public string DefaultConfigurationXml => OrderConfigurationRepository.Value.DefaultConfigurationXml;

        /// <summary>
        /// Loaded once on first access to AllAvailableOrderTypes and shared by all orders; unlike
        /// ChceckOrderTypeBeforeCopy, it applies no user, customer or sales-team filter.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _availableOrderTypes =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderType));

        /// <summary>
        /// Backs CancellationReasonPossibleValues and is filled from the order rejection reason
        /// code list on first access.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> __cancellationReasons =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRejectionReason));

        /// <summary>
        /// Stays null until CreateGenInfo runs, and each call to CreateGenInfo replaces it.
        /// </summary>
        private GenInfoCollection _currentGenInfo;
        /// <summary>
        /// Cache filled by GetGenInfoPerProduct and keyed by ProductInternalId, so repeated
        /// requests for one product return the same collection.
        /// </summary>
        private Dictionary<int, GenInfoCollection> _currentGenInfoPerProduct;
        private readonly Lazy<CampaignOrderRepository> _campaignOrderRepository;
        private OrderMailNotificationRecipientCollection _orderMailNotificationRecipients;

        internal Lazy<Customer> WholesalerInternal { get; set; }
        internal Lazy<CodelistItem> OrderTypeInternal { get; set; }

        internal Lazy<OrderTemporaryRepository> OrderTemporaryRepository { get; set; }

        internal Lazy<OrderDraftInitializationDataRepository> OrderDraftInitializationDataRepository { get;  private set; }
        internal Lazy<User> UserInternal { get; set; }
        internal Lazy<OrderConfigurationRepository> OrderConfigurationRepository { get; set; }

        /// <summary>
        /// Starts empty in the constructor; only this class can replace the dictionary, though
        /// other members can still change its contents.
        /// </summary>
        internal Dictionary<BudgetDiscountIdentifier, List<BudgetData>> BudgetDiscount { get; private set; }

        internal Lazy<GenInfoTemporaryRepository> GenInfoTemporaryRepository { get; private set; }
        internal Lazy<GenInfoRepository> GenInfoRepository { get; private set; }
        /// <summary>
        /// True only when pricing is by delivery date, the screen is in quick entry mode, and the
        /// delivery schedule permit is AnyDate or BasedOnCustomersDeliveryDays. For example,
        /// DeliveryDate with QuickEntry and AnyDate gives true, while the same modes with any other
        /// permit give false. The permit is read before the modes are checked, so the configuration
        /// repository is queried even when the answer is false.
        /// </summary>
        internal bool IsItemDeliveryDatePricingAllowed
        {
            get
            {
                var permit = DeliveryScheduleTypeOfPermit();
                if (Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate) && Configuration.OrderScreenMode.Equals(OrderScreenMode.QuickEntry))
                {
                    return permit.Equals(DeliveryScheduleType.AnyDate) || permit.Equals(DeliveryScheduleType.BasedOnCustomersDeliveryDays);
                }

                return false;
            }
        }

        internal CampaignOrderRepository CampaignOrderRepository { get { return _campaignOrderRepository.Value; } }
        internal Dictionary<int, GenInfoCollection> CurrentGenInfoPerProduct { get { return _currentGenInfoPerProduct; } }
        /// <summary>
        /// Set by InitOrder after the temporary tables are filled; while it is true,
        /// InitOrder(false) does no further work.
        /// </summary>
        internal bool IsInitOrder { get; set; }

        /// <summary>
        /// The temporary tables are initialized before the extensions object is built around this
        /// order.
        /// </summary>
        public CustomOrderExtensions GetCustomOrderExtensions()
        {
            InitOrder(false);
            return new CustomOrderExtensions(this);
        }

        public OrderConfigurationAndCustomizationError ValidateConfigurationAndCustomization()
        {
            return OrderConfigurationRepository.Value.CheckConfigurationAndCustomizationValidation();
        }

        public void SwitchActualConfigurationToDefaultConfiguration()
        {
            OrderConfigurationRepository.Value.SwitchUsedConfigurationToDefaultConfiguration();
        }

        internal abstract OrderType OrderType { get; }
        internal abstract CodelistItem CostCenter { get; set; }
        internal abstract CodelistItem ParentCostCenter { get; set; }

        public DeliveryScheduleType DeliveryScheduleTypeOfPermit()
        {
            return OrderConfigurationRepository.Value.GetDeliveryScheduleType();
        }

        public GenInfoCollection CurrentGenInfo { get { return _currentGenInfo; } }

        /// <summary>
        /// Builds the order-level collection against the temporary id and the sales team. A draft
        /// passes its ValidationManager.ResetAllValidation in the last argument; other order types
        /// pass false. The result becomes CurrentGenInfo, so calling again discards the previous
        /// collection.
        /// </summary>
        public GenInfoCollection CreateGenInfo()
        {
            InitOrder(false);
            GenInfoCollection res;
            if (OrderType == OrderType.OrderDraft)
            {
                OrderDraft d = (OrderDraft)this;
                res =
                    new GenInfoCollection(GenInfoReference.Order, this.TemporaryOrderInternalId, null, this.SalesTeam.SalesTeamInternalId, d.ValidationManager.ResetAllValidation);
            }
            else
            {
                res = new GenInfoCollection(GenInfoReference.Order, this.TemporaryOrderInternalId, null, this.SalesTeam.SalesTeamInternalId, false);
            }
            _currentGenInfo = res;
            return res;
        }

        /// <summary>
        /// A cached collection is returned unchanged. Otherwise a ProductAtOrder collection is
        /// built with the product id as a string, using the same draft or non-draft last argument
        /// as CreateGenInfo, and is stored for later calls.
        /// </summary>
        public GenInfoCollection GetGenInfoPerProduct(Product product)
        {
            InitOrder(false);
            GenInfoCollection res;
            if (_currentGenInfoPerProduct.ContainsKey(product.ProductInternalId))
            {
                res = _currentGenInfoPerProduct[product.ProductInternalId];
            }
            else
            {
                if (OrderType == OrderType.OrderDraft)
                {
                    OrderDraft d = (OrderDraft)this;
                    res =
                        new GenInfoCollection(GenInfoReference.ProductAtOrder, this.TemporaryOrderInternalId, product.ProductInternalId.ToString(), this.SalesTeam.SalesTeamInternalId, d.ValidationManager.ResetAllValidation);
                }
                else
                {
                    res = new GenInfoCollection(GenInfoReference.ProductAtOrder, this.TemporaryOrderInternalId, product.ProductInternalId.ToString(), this.SalesTeam.SalesTeamInternalId, false);
                }
                _currentGenInfoPerProduct.Add(product.ProductInternalId, res);
            }
            return res;
        }

        /// <summary>
        /// A null order type passes without a check. Otherwise the order types available to this
        /// user and customer are loaded, limited to this order's sales team. If the given item's
        /// internal id is not among them, an InvalidOperationException is thrown.
        /// </summary>
        protected void ChceckOrderTypeBeforeCopy(User user, Customer customer, CodelistItem orderType)
        {
            if (orderType != null)
            {
                var availableOrderTypes = new CodelistItemCollection(CodelistItemId.OrderType, user, customer);
                var orderTypeFilter = new CodelistItemCollectionFilterBuilder();
                orderTypeFilter.FilterCodelistItemForSalesTeams(new SalesTeam[] { this.SalesTeam });
                availableOrderTypes.LoadItems(orderTypeFilter);
                if (availableOrderTypes.GetCodelistItem(orderType.CodelistItemInternalId) == null)
                {
                    throw new InvalidOperationException("Invalid order type.");
                }
            }
        }

        /// <summary>
        /// Every repository is wrapped in Lazy, so none is constructed until it is first used. The
        /// configuration and campaign repositories capture this order, so they can read its state
        /// when they are created later.
        /// </summary>
        internal Order()
        {
            OrderTemporaryRepository = new Lazy<OrderTemporaryRepository>(() =>
            {
                return new OrderTemporaryRepository();
            });

            OrderConfigurationRepository = new Lazy<OrderConfigurationRepository>(() =>
            {
                return new OrderConfigurationRepository(this);
            });
            GenInfoTemporaryRepository = new Lazy<GenInfoTemporaryRepository>(() =>
            {
                return new GenInfoTemporaryRepository();
            });
            GenInfoRepository = new Lazy<GenInfoRepository>(() =>
            {
                return new GenInfoRepository();
            });

            BudgetDiscount = new Dictionary<BudgetDiscountIdentifier, List<BudgetData>>();
            OrderDraftInitializationDataRepository = new Lazy<OrderDraftInitializationDataRepository>(
                () => new OrderDraftInitializationDataRepository()
            );
            _campaignOrderRepository = new Lazy<CampaignOrderRepository>(() =>
            {
                return new CampaignOrderRepository(this);
            });
            _currentGenInfoPerProduct = new Dictionary<int, GenInfoCollection>();
        }

        /// <summary>
        /// Does nothing when OrderInternalId is null or its text differs from
        /// TemporaryOrderInternalId. Otherwise it fills the tables on the first call, and again on
        /// any call with editDraft true. Example: OrderInternalId 15 with TemporaryOrderInternalId
        /// "15" and IsInitOrder false fills the tables and sets the flag; a later InitOrder(false)
        /// then skips them.
        /// </summary>
        internal void InitOrder(bool editDraft)
        {
            if (OrderInternalId.HasValue)
            {
                if (OrderInternalId.ToString() == TemporaryOrderInternalId && (!IsInitOrder || editDraft))
                {
                    // The order's own temporary table comes first. Then general info is prepared
                    // for the order header, for all order rows and for all products on the order,
                    // each keyed by the temporary id.
                    OrderTemporaryRepository.Value.InitTemporaryTable(this, editDraft);
                    GenInfoTemporaryRepository.Value.InitTemporaryTable(this.TemporaryOrderInternalId, null, GenInfoReference.Order);
                    GenInfoTemporaryRepository.Value.InitTemporaryTableForAllRef2(this.TemporaryOrderInternalId, GenInfoReference.OrderRow);
                    GenInfoTemporaryRepository.Value.InitTemporaryTableForAllRef2(this.TemporaryOrderInternalId, GenInfoReference.ProductAtOrder);
                    IsInitOrder = true;
                }
            }
        }

        /// <summary>
        /// Does nothing here; subclasses can override it to block until their pending operations
        /// end.
        /// </summary>
        internal virtual void WaitUntilAllOperationsFinish(int? timeoutOverride = null)
        {
        }

        internal int GetNextPackagingNotificationPercentage()
        {
            return OrderConfigurationRepository.Value.GetNextPackagingNotificationPercentage();
        }

        /// <summary>
        /// This helper and the three below return null when the id does not exist; otherwise they
        /// construct the object from that id.
        /// </summary>
        protected User GetUserIfExists(int userId)
        {
            User user = null;
            if (User.CheckIfExists(userId))
            {
                user = new User(userId);
            }
            return user;
        }

        protected Customer GetCustomerIfExist(int customerId)
        {
            Customer customer = null;
            if (Customer.CheckIfExists(customerId))
            {
                customer = new Customer(customerId);
            }
            return customer;
        }

        /// <summary>
        /// Existence is checked through Activity, while the returned object is a CustomerActivity.
        /// </summary>
        protected CustomerActivity GetActivityIfExists(int activityId)
        {
            CustomerActivity activity = null;
            if (Activity.CheckIfExists(activityId))
            {
                activity = new CustomerActivity(activityId);
            }
            return activity;
        }

        protected PaymentTerm GetPaymentTermIfExists(int paymentTermId)
        {
            PaymentTerm paymentTerm = null;
            if (PaymentTerm.CheckIfExists(paymentTermId))
            {
                paymentTerm = new PaymentTerm(paymentTermId);
            }
            return paymentTerm;
        }

        public abstract string TemporaryOrderInternalId { get; }

        /// <summary>
        /// Returns the internal id as text, which is an empty string when the id is null.
        /// </summary>
        protected virtual string GetOrderIdForGenInfo()
        {
            return OrderInternalId.ToString();
        }

        /// <summary>
        /// Created on first access with this order as owner and reused afterwards.
        /// </summary>
        public OrderMailNotificationRecipientCollection OrderMailNotificationRecipients
        {
            get
            {
                if (_orderMailNotificationRecipients == null)
                {
                    _orderMailNotificationRecipients = new OrderMailNotificationRecipientCollection(this);
                }

                return _orderMailNotificationRecipients;
            }
        }

        public static CodelistItemCollection AllAvailableOrderTypes => _availableOrderTypes.Value;

        public static CodelistItemCollection CancellationReasonPossibleValues => __cancellationReasons.Value;
    }
}
