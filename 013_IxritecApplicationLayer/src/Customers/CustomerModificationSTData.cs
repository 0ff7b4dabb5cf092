/*
 * Builds the editable per-sales-team view of one customer's fields. For each field it picks the
 * value to show: the new value of a pending modification if one exists, otherwise the stored
 * sales-team value, otherwise a default. It pairs that value with the current user's access level.
 * The constructor builds the text, integer, decimal and visit-frequency fields at once. The twelve
 * codelist fields and the classification list are built on the first call of their async getters
 * and cached, and the internal properties expose those caches. Access levels use the create
 * permission when there is no stored sales-team data and the change permission otherwise.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers.Classifications;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Customers.Classifications;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Classification = Ixritec.BusinessLayer.Customers.Classifications.Classification;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;
using BlCustomers = Ixritec.BusinessLayer.Customers;
using ClassificationNode = Ixritec.ApplicationLayer.Customers.Classifications.ClassificationNode;
using CustomerClassification = Ixritec.ApplicationLayer.Customers.Classifications.CustomerClassification;
using SecurityPermissionAccessLevel = Ixritec.ApplicationLayer.Users.SecurityPermissionAccessLevel;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Each instance is tied to one sales team and, optionally, to that team's stored data for the
    /// customer. Instances are obtained only through the static Create method, because the
    /// constructor is private.
    /// </summary>
    public class CustomerModificationSTData
    {
        /// <summary>
        /// May be null. When it is, the value getters fall back to their defaults,
        /// GetPermissionAccessLevel picks the create permission, and every property receives false
        /// as its last constructor argument.
        /// </summary>
        private readonly CustomerSTData _customerSTData;
        private readonly SalesTeam _salesTeam;
        /// <summary>
        /// Pending field modifications keyed by field. GetCodelist and the Get… value helpers use a
        /// present entry in place of the stored value, and the entry itself is passed on to the
        /// built property.
        /// </summary>
        private readonly Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> _customerModificationsFieldDictionary;
        /// <summary>
        /// Pending classification modifications keyed by classification internal id.
        /// CreateCustomerModificationClassification matches them against each loaded
        /// classification.
        /// </summary>
        private readonly Dictionary<int, BlCustomers.CustomerModificationOfTypeClassificationNode> _customerModificationsClassificationDictionary;
        /// <summary>
        /// When this is null, every access level computed by GetPermissionAccessLevel stays Deny.
        /// </summary>
        private readonly SecurityPermissionCollection _permissions;
        private readonly CustomerModificationProperty<string> _note;
        private readonly CustomerModificationProperty<int?> _visitFrequency;
        private readonly CustomerModificationProperty<string> _textField;
        private readonly CustomerModificationProperty<string> _textField2;
        private readonly CustomerModificationProperty<int?> _integerField;
        private readonly CustomerModificationProperty<int?> _integerField2;
        private readonly CustomerModificationProperty<decimal?> _decimalField;
        private readonly CustomerModificationProperty<decimal?> _decimalField2;
        /// <summary>
        /// The codelist fields are not readonly because the matching GetCodelistNValueAsync method
        /// assigns them on first use. Until then they are null, and the internal CodelistN
        /// properties also return null.
        /// </summary>
        private CustomerModificationProperty<CodelistItem> _codelist1;
        private CustomerModificationProperty<CodelistItem> _codelist2;
        private CustomerModificationProperty<CodelistItem> _codelist3;
        private CustomerModificationProperty<CodelistItem> _codelist4;
        private CustomerModificationProperty<CodelistItem> _codelist5;
        private CustomerModificationProperty<CodelistItem> _codelist6;
        private CustomerModificationProperty<CodelistItem> _codelist7;
        private CustomerModificationProperty<CodelistItem> _codelist8;
        private CustomerModificationProperty<CodelistItem> _codelist9;
        private CustomerModificationProperty<CodelistItem> _codelist10;
        private CustomerModificationProperty<CodelistItem> _codelist11;
        private CustomerModificationProperty<CodelistItem> _codelist12;
        /// <summary>
        /// Null until GetClassificationsAsync runs. From then on it is the list that
        /// GetClassificationsAsync fills and every later call reuses.
        /// </summary>
        private List<CustomerModificationClassification> _classifications;

        /// <summary>
        /// The stored data and both dictionaries are assigned before any property is built. This
        /// order matters because GetCustomerModificationRequest and GetPermissionAccessLevel read
        /// those fields, and reordering would make them see nulls.
        /// </summary>
        private CustomerModificationSTData(SecurityPermissionCollection permissions, SalesTeam salesTeam, CustomerSTData customerSTData, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> customerModificationsFieldDictionary, Dictionary<int, BlCustomers.CustomerModificationOfTypeClassificationNode> customerModificationsClassificationDictionary)
        {
            _customerSTData = customerSTData;
            _customerModificationsFieldDictionary = customerModificationsFieldDictionary;
            _customerModificationsClassificationDictionary = customerModificationsClassificationDictionary;
            _permissions = permissions;
            _salesTeam = salesTeam;
            // The result is computed once and passed both to the value helpers and to each
            // property, so every eager field agrees on whether stored data exists.
            var customerSTDataNotNull = (_customerSTData != null);

            //Note
            BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STNote);
            // Example: if the field dictionary holds an STNote modification with new value "abc",
            // Note shows "abc" whatever the stored note is. With no modification and no stored
            // data it shows an empty string.
            _note = new CustomerModificationProperty<string>(
                GetNote(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamNoteCreate, SecurityPermissionId.SalesTeamNoteChange),
                request,
                customerSTDataNotNull
            );

            //TextField
            request = GetCustomerModificationRequest(BlCustomers.CustomerField.STTextField1);
            _textField = new CustomerModificationProperty<string>(
                GetTextField(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamTextFieldCreate, SecurityPermissionId.SalesTeamTextFieldChange),
                request,
                customerSTDataNotNull
            );

            //TextField2
            request = GetCustomerModificationRequest(BlCustomers.CustomerField.STTextField2);
            _textField2 = new CustomerModificationProperty<string>(
                GetTextField2(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamTextField2Create, SecurityPermissionId.SalesTeamTextField2Change),
                request,
                customerSTDataNotNull
            );

            //Integer
            request = GetCustomerModificationRequest(BlCustomers.CustomerField.STIntegerField1);
            _integerField = new CustomerModificationProperty<int?>(
                GetIntegerField(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamIntegerCreate, SecurityPermissionId.SalesTeamIntegerChange),
                request,
                customerSTDataNotNull
            );

            //Integer2
            request = GetCustomerModificationRequest(BlCustomers.CustomerField.STIntegerField2);
            _integerField2 = new CustomerModificationProperty<int?>(
                GetIntegerField2(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamInteger2Create, SecurityPermissionId.SalesTeamInteger2Change),
                request,
                customerSTDataNotNull
            );

            //Decimal
            request = GetCustomerModificationRequest(BlCustomers.CustomerField.STDecimalField1);
            _decimalField = new CustomerModificationProperty<decimal?>(
                GetDecimalField(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamDecimalCreate, SecurityPermissionId.SalesTeamDecimalChange),
                request,
                customerSTDataNotNull
            );

            //Decimal2
            request = GetCustomerModificationRequest(BlCustomers.CustomerField.STDecimalField2);
            _decimalField2 = new CustomerModificationProperty<decimal?>(
                GetDecimalField2(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamDecimal2Create, SecurityPermissionId.SalesTeamDecimal2Change),
                request,
                customerSTDataNotNull
            );

            //VisitFrequency
            request = GetCustomerModificationRequest(BlCustomers.CustomerField.STVisitFrequency);
            // Visit frequency uses the same override order as the integer fields, but its stored
            // fallback is ExpectedVisitFrequency.
            _visitFrequency = new CustomerModificationProperty<int?>(
                GetVisitFrequency(customerSTDataNotNull, request),
                GetPermissionAccessLevel(SecurityPermissionId.SalesTeamVisitFrequencyCreate, SecurityPermissionId.SalesTeamVisitFrequencyChange),
                request,
                customerSTDataNotNull
            );
        }

        /// <summary>
        /// The eager properties are assigned in the constructor and so are never null, unlike the
        /// internal codelist properties.
        /// </summary>
        public CustomerModificationProperty<string> Note
        {
            get { return _note; }
        }

        public CustomerModificationProperty<int?> VisitFrequency
        {
            get { return _visitFrequency; }
        }

        public CustomerModificationProperty<string> TextField
        {
            get { return _textField; }
        }

        public CustomerModificationProperty<string> TextField2
        {
            get { return _textField2; }
        }

        public CustomerModificationProperty<int?> IntegerField
        {
            get { return _integerField; }
        }

        public CustomerModificationProperty<int?> IntegerField2
        {
            get { return _integerField2; }
        }

        public CustomerModificationProperty<decimal?> DecimalField
        {
            get { return _decimalField; }
        }

        public CustomerModificationProperty<decimal?> DecimalField2
        {
            get { return _decimalField2; }
        }

        /// <summary>
        /// Builds and caches the first codelist field on the first call, and returns the cached
        /// property on later calls. Pending modifications added to the dictionary after that first
        /// call are therefore not reflected.
        /// </summary>
        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist1ValueAsync()
        {
            if (_codelist1 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist1);
                // The null-conditional passes null when there is no stored data. GetCodelist then
                // returns null unless a pending modification supplies a value.
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist1Value, request);
                // Only the permission lookup runs on CustomTaskScheduler. The request lookup and
                // value selection above it run on the caller's context.
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist1Create, SecurityPermissionId.SalesTeamCodelist1Change);
                // The cached property is assigned only after the await completes, so a call that
                // is still awaiting leaves the field null for other readers.
                _codelist1 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist1;
        }

        /// <summary>
        /// Follows the same lazy build-and-cache pattern as GetCodelist1ValueAsync, using the
        /// second codelist field and its own pair of create and change permissions.
        /// </summary>
        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist2ValueAsync()
        {
            if (_codelist2 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist2);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist2Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist2Create, SecurityPermissionId.SalesTeamCodelist2Change);
                _codelist2 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist2;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist3ValueAsync()
        {
            if (_codelist3 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist3);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist3Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist3Create, SecurityPermissionId.SalesTeamCodelist3Change);
                _codelist3 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist3;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist4ValueAsync()
        {
            if (_codelist4 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist4);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist4Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist4Create, SecurityPermissionId.SalesTeamCodelist4Change);
                _codelist4 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist4;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist5ValueAsync()
        {
            if (_codelist5 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist5);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist5Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist5Create, SecurityPermissionId.SalesTeamCodelist5Change);
                _codelist5 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist5;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist6ValueAsync()
        {
            if (_codelist6 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist6);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist6Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist6Create, SecurityPermissionId.SalesTeamCodelist6Change);
                _codelist6 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist6;
        }

        /// <summary>
        /// Follows the same pattern as the other codelist getters, using the seventh field's value,
        /// request and permission pair.
        /// </summary>
        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist7ValueAsync()
        {
            if (_codelist7 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist7);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist7Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist7Create, SecurityPermissionId.SalesTeamCodelist7Change);
                _codelist7 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist7;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist8ValueAsync()
        {
            if (_codelist8 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist8);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist8Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist8Create, SecurityPermissionId.SalesTeamCodelist8Change);
                _codelist8 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist8;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist9ValueAsync()
        {
            if (_codelist9 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist9);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist9Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist9Create, SecurityPermissionId.SalesTeamCodelist9Change);
                _codelist9 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist9;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist10ValueAsync()
        {
            if (_codelist10 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist10);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist10Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist10Create, SecurityPermissionId.SalesTeamCodelist10Change);
                _codelist10 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist10;
        }

        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist11ValueAsync()
        {
            if (_codelist11 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist11);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist11Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist11Create, SecurityPermissionId.SalesTeamCodelist11Change);
                _codelist11 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist11;
        }

        /// <summary>
        /// This is the last of the twelve codelist getters. Each one maps to its own CustomerField,
        /// its own stored value property and its own create and change permission pair.
        /// </summary>
        public async Task<CustomerModificationProperty<CodelistItem>> GetCodelist12ValueAsync()
        {
            if (_codelist12 == null)
            {
                BlCustomers.CustomerModification request = GetCustomerModificationRequest(BlCustomers.CustomerField.STCodelist12);
                CodelistItem codelist = GetCodelist(_customerSTData?.STCodelist12Value, request);
                SecurityPermissionAccessLevel securityPermissionAccessLevel = await GetPermissionAccessLevelAsync(SecurityPermissionId.SalesTeamCodelist12Create, SecurityPermissionId.SalesTeamCodelist12Change);
                _codelist12 = new CustomerModificationProperty<CodelistItem>(codelist, securityPermissionAccessLevel, request, _customerSTData != null);
            }
            return _codelist12;
        }

        /// <summary>
        /// Loads the classifications assigned to this sales team and wraps each one with the
        /// customer's current node, any pending modification and the classification access level.
        /// The list is built once and then reused.
        /// </summary>
        public async Task<CollectionPresenter<CustomerModificationClassification>> GetClassificationsAsync()
        {
            if (_classifications == null)
            {
                // The list is assigned before the awaits. Any call that arrives before the
                // scheduled work finishes therefore skips loading and gets a presenter over the
                // list as it has been filled so far.
                _classifications = new List<CustomerModificationClassification>();
                // The customer's nodes are resolved first, outside the scheduled block, so that
                // the block can look them up by classification id without awaiting.
                Dictionary<int, ClassificationNode> nodes = await GetCustomerClassificationNodesAsync();
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Inside scheduled work the synchronous permission helper is called directly.
                    // The async wrapper would schedule a second time.
                    SecurityPermissionAccessLevel securityPermissionAccessLevel = GetPermissionAccessLevel(SecurityPermissionId.SalesTeamClassificationCreate, SecurityPermissionId.SalesTeamClassificationChange);
                    var collection = new ClassificationCollection();
                    var filter = new ClassificationCollectionFilterBuilder();
                    // Only classifications assigned to this sales team are loaded. A customer node
                    // belonging to any other classification is fetched but never shown.
                    filter.FilterClassificationCollectionsAssignedToSalesTeam(_salesTeam);
                    collection.LoadItems(filter);
                    foreach (Classification currClassification in collection)
                    {
                        CustomerModificationClassification currCustomerModificationClassification = CreateCustomerModificationClassification(currClassification, securityPermissionAccessLevel, nodes);
                        _classifications.Add(currCustomerModificationClassification);
                    }
                });
            }

            // Each call wraps the same cached list in a new presenter, so items added later by a
            // still-running first call appear through earlier presenters too.
            return new CollectionPresenter<CustomerModificationClassification>(_classifications);
        }

        /// <summary>
        /// Both lookups use the classification's internal id. The node stays null when the customer
        /// has no node in this classification, and the request stays null when no modification is
        /// pending for it.
        /// </summary>
        private CustomerModificationClassification CreateCustomerModificationClassification(Classification blClassification, SecurityPermissionAccessLevel securityPermissionAccessLevel, Dictionary<int, ClassificationNode> nodes)
        {
            var classification = new Ixritec.ApplicationLayer.Customers.Classifications.Classification(blClassification);
            ClassificationNode currCustomerNode = null;

            if (nodes.ContainsKey(blClassification.ClassificationInternalId))
            {
                currCustomerNode = nodes[blClassification.ClassificationInternalId];
            }

            BlCustomers.CustomerModificationOfTypeClassificationNode request = null;
            if (_customerModificationsClassificationDictionary.ContainsKey(blClassification.ClassificationInternalId))
            {
                request = _customerModificationsClassificationDictionary[blClassification.ClassificationInternalId];
            }

            // The sales team id and the null check on stored data are passed through, so that the
            // built item can tell a new sales-team record from an existing one.
            return new CustomerModificationClassification(classification, currCustomerNode, SalesTeamInternalId, securityPermissionAccessLevel, request, _customerSTData != null);
        }

        /// <summary>
        /// Returns an empty dictionary when there is no stored sales-team data. Otherwise it starts
        /// the node lookups for all of the customer's classifications together and waits for them
        /// with Task.WhenAll.
        /// </summary>
        private async Task<Dictionary<int, ClassificationNode>> GetCustomerClassificationNodesAsync()
        {
            var nodes = new Dictionary<int, ClassificationNode>();
            if (_customerSTData != null)
            {
                CollectionPresenter<CustomerClassification> customerClassifications = await _customerSTData.GetCustomerClassificationsAsync();
                var taskList = new List<Task<ClassificationNode>>();
                foreach (CustomerClassification customerClassification in customerClassifications)
                {
                    taskList.Add(customerClassification.GetClassificationNodeAsync());
                }
                // Nodes are keyed by their classification's internal id. ToDictionary throws
                // ArgumentException if two customer classifications resolve to nodes of the same
                // classification.
                nodes = (await Task.WhenAll(taskList)).ToDictionary(x => x.BlClassification.ClassificationInternalId, y => y);
            }
            return nodes;
        }

        /// <summary>
        /// The internal codelist properties return only the cached value, which stays null until
        /// the matching GetCodelistNValueAsync has completed. Callers that need the value must
        /// await that getter first.
        /// </summary>
        internal CustomerModificationProperty<CodelistItem> Codelist1 { get => _codelist1; }

        internal CustomerModificationProperty<CodelistItem> Codelist2 { get => _codelist2; }

        internal CustomerModificationProperty<CodelistItem> Codelist3 { get => _codelist3; }

        internal CustomerModificationProperty<CodelistItem> Codelist4 { get => _codelist4; }

        internal CustomerModificationProperty<CodelistItem> Codelist5 { get => _codelist5; }

        internal CustomerModificationProperty<CodelistItem> Codelist6 { get => _codelist6; }

        internal CustomerModificationProperty<CodelistItem> Codelist7 { get => _codelist7; }

        internal CustomerModificationProperty<CodelistItem> Codelist8 { get => _codelist8; }

        internal CustomerModificationProperty<CodelistItem> Codelist9 { get => _codelist9; }

        internal CustomerModificationProperty<CodelistItem> Codelist10 { get => _codelist10; }

        internal CustomerModificationProperty<CodelistItem> Codelist11 { get => _codelist11; }

        internal CustomerModificationProperty<CodelistItem> Codelist12 { get => _codelist12; }

        /// <summary>
        /// Stays null until GetClassificationsAsync has run, and then exposes the same list that it
        /// fills.
        /// </summary>
        internal List<CustomerModificationClassification> Classifications { get => _classifications; }

        /// <summary>
        /// Read from the sales team on every access rather than cached.
        /// </summary>
        internal int SalesTeamInternalId { get => _salesTeam.SalesTeamInternalId; }

        /// <summary>
        /// Starts from Deny and replaces it only when both the permission collection and the chosen
        /// permission exist. Example: with no stored data, the create permission is looked up, so a
        /// missing create entry yields Deny even if a change entry exists.
        /// </summary>
        private SecurityPermissionAccessLevel GetPermissionAccessLevel(SecurityPermissionId createPermission, SecurityPermissionId changePermission)
        {
            var securityPermissionAccessLevel = SecurityPermissionAccessLevel.Deny;
            if (_permissions != null)
            {
                // Whether stored sales-team data exists decides which of the two permissions
                // applies: create when none exists, change otherwise.
                SecurityPermission securityPermission = _permissions.GetSecurityPermission((_customerSTData == null ? createPermission : changePermission));
                if (securityPermission != null)
                {
                    // The business-layer access level is converted to the application-layer enum
                    // by its numeric value.
                    securityPermissionAccessLevel = (SecurityPermissionAccessLevel)securityPermission.AccessLevel;
                }
            }
            return securityPermissionAccessLevel;
        }

        /// <summary>
        /// Runs GetPermissionAccessLevel on CustomTaskScheduler and returns the level captured by
        /// the closure. If the scheduled work never assigns it, the initial Deny is returned.
        /// </summary>
        private async Task<SecurityPermissionAccessLevel> GetPermissionAccessLevelAsync(SecurityPermissionId createPermission, SecurityPermissionId changePermission)
        {
            SecurityPermissionAccessLevel securityPermissionAccessLevel = SecurityPermissionAccessLevel.Deny;
            await CustomTaskScheduler.Schedule(() =>
            {
                securityPermissionAccessLevel = GetPermissionAccessLevel(createPermission, changePermission);
            });
            return securityPermissionAccessLevel;
        }

        /// <summary>
        /// The optional stored-data argument defaults to null. Omitting it gives every field the
        /// create-permission path and the default values. The factory passes it to the constructor
        /// in a different position from its own parameter list.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static CustomerModificationSTData Create(SecurityPermissionCollection permissions, SalesTeam salesTeam, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> customerModificationsFieldDictionary, Dictionary<int, BlCustomers.CustomerModificationOfTypeClassificationNode> customerModificationsClassificationDictionary, CustomerSTData customerSTData = null)
        {
            return new CustomerModificationSTData(permissions, salesTeam, customerSTData, customerModificationsFieldDictionary, customerModificationsClassificationDictionary);
        }

        /// <summary>
        /// Uses ContainsKey before indexing so that an absent field yields null rather than a
        /// KeyNotFoundException. Callers treat null as meaning there is no pending modification.
        /// </summary>
        private BlCustomers.CustomerModification GetCustomerModificationRequest(BlCustomers.CustomerField field)
        {
            BlCustomers.CustomerModification request = null;
            if (_customerModificationsFieldDictionary.ContainsKey(field))
            {
                request = _customerModificationsFieldDictionary[field];
            }
            return request;
        }

        /// <summary>
        /// The precedence is pending modification, then stored note, then empty string. The request
        /// is cast to the text modification type, so a request of another type for this field
        /// throws InvalidCastException. A pending null new value is returned as null rather than as
        /// an empty string.
        /// </summary>
        private string GetNote(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            string note = string.Empty;
            if (request != null)
            {
                note = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData.STNote;
            }
            return note;
        }

        /// <summary>
        /// Uses the same precedence as GetNote, with STTextField as the stored fallback.
        /// </summary>
        private string GetTextField(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            string textfield = string.Empty;
            if (request != null)
            {
                textfield = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData.STTextField;
            }
            return textfield;
        }

        /// <summary>
        /// Uses the same precedence as GetNote, with STTextField2 as the stored fallback.
        /// </summary>
        private string GetTextField2(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            string textfield2 = string.Empty;
            if (request != null)
            {
                textfield2 = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData.STTextField2;
            }
            return textfield2;
        }

        /// <summary>
        /// The numeric helpers default to null rather than zero. With no modification and no stored
        /// data the field is empty, and a pending modification's null new value also yields null.
        /// </summary>
        private int? GetIntegerField(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            int? integerField = null;
            if (request != null)
            {
                // The request is cast to the integer modification type, so a request of another
                // type stored under STIntegerField1 throws InvalidCastException.
                integerField = ((BlCustomers.CustomerModificationOfTypeInteger)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData.STIntegerField;
            }
            return integerField;
        }

        /// <summary>
        /// Uses the same precedence as GetIntegerField, with STIntegerField2 as the stored
        /// fallback.
        /// </summary>
        private int? GetIntegerField2(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            int? integerField = null;
            if (request != null)
            {
                integerField = ((BlCustomers.CustomerModificationOfTypeInteger)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData.STIntegerField2;
            }
            return integerField;
        }

        /// <summary>
        /// Uses the same precedence as the integer helpers but casts to the decimal modification
        /// type, with STDecimalField as the stored fallback.
        /// </summary>
        private decimal? GetDecimalField(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            decimal? decimalField = null;
            if (request != null)
            {
                decimalField = ((BlCustomers.CustomerModificationOfTypeDecimal)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData.STDecimalField;
            }
            return decimalField;
        }

        /// <summary>
        /// Uses the same precedence as GetDecimalField, with STDecimalField2 as the stored
        /// fallback.
        /// </summary>
        private decimal? GetDecimalField2(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            decimal? decimalField = null;
            if (request != null)
            {
                decimalField = ((BlCustomers.CustomerModificationOfTypeDecimal)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData?.STDecimalField2;
            }
            return decimalField;
        }

        /// <summary>
        /// A pending modification for STVisitFrequency is read as an integer modification. Without
        /// one, the stored ExpectedVisitFrequency is returned, and the result is null when there is
        /// no stored data.
        /// </summary>
        private int? GetVisitFrequency(bool customerSTDataNotNull, BlCustomers.CustomerModification request)
        {
            int? visitFrequency = null;
            if (request != null)
            {
                visitFrequency = ((BlCustomers.CustomerModificationOfTypeInteger)request).NewValue;
            }
            else if (customerSTDataNotNull)
            {
                return _customerSTData.ExpectedVisitFrequency;
            }
            return visitFrequency;
        }

        /// <summary>
        /// Starts from the stored item and replaces it only when a modification is pending.
        /// Example: stored item A with a pending new value B gives a new application-layer item
        /// wrapping B. Stored A with a pending null value gives null, so a pending clear overrides
        /// the stored item.
        /// </summary>
        private static CodelistItem GetCodelist(CodelistItem codelist, BlCustomers.CustomerModification request)
        {
            CodelistItem newCodelist = codelist;
            if (request != null)
            {
                // The request is cast to the codelist modification type, so a request of another
                // type for a codelist field throws InvalidCastException.
                BlCodelistItem blCodelist = ((BlCustomers.CustomerModificationOfTypeCodelist)request).NewValue;
                newCodelist = blCodelist != null ? new CodelistItem(blCodelist) : null;
            }
            return newCodelist;
        }
    }
}
