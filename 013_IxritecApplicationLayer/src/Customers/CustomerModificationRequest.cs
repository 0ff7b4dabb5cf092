using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using VA = Ixritec.ApplicationLayer.Users;
using VAS = Ixritec.ApplicationLayer.SalesTeams;
using VAF = Ixritec.ApplicationLayer.Forms;
using VAC = Ixritec.ApplicationLayer.Codelists;
using VAD = Ixritec.ApplicationLayer.Documents;
using VABL = Ixritec.BusinessLayer;
using VABLC = Ixritec.BusinessLayer.Customers;
using VACR = Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Application-layer view of one customer modification request. Each customer field is wrapped
    /// so that the proposed value, the user's permission level for that field, and the underlying
    /// modification record stay together. A null customer means the request creates a new customer.
    /// A non-null customer means it changes an existing one.
    /// </summary>
    public class CustomerModificationRequest
    {
        /// <summary>
        /// Business-layer request this view wraps. Status, dates, issuer, approver, form answer and
        /// the raw modification list are all read through it.
        /// </summary>
        private readonly VABLC::CustomerModificationRequest _customerModificationRequest;

        /// <summary>
        /// Null when the request creates a new customer. Many checks below depend on this.
        /// GetPermissionAccessLevel picks the "create" permission instead of the "modify" one,
        /// field getters fall back to empty or null values, and codelist values are not loaded from
        /// a customer.
        /// </summary>
        private readonly Customer _customer;
        private readonly CustomerModificationProperty<String> _note;
        private readonly CustomerModificationProperty<String> _name;
        private readonly CustomerModificationProperty<String> _name2;
        private readonly CustomerModificationProperty<String> _name3;
        private readonly CustomerModificationProperty<String> _name4;
        private readonly CustomerModificationProperty<String> _address;
        private readonly CustomerModificationProperty<String> _address2;
        private readonly CustomerModificationProperty<String> _city;
        private readonly CustomerModificationProperty<String> _zip;
        private readonly CustomerModificationProperty<String> _district;
        private readonly CustomerModificationProperty<String> _country;
        private readonly CustomerModificationProperty<String> _state;
        private readonly CustomerModificationProperty<String> _phone;
        private readonly CustomerModificationProperty<String> _mobile;
        private readonly CustomerModificationProperty<String> _fax;
        private readonly CustomerModificationProperty<String> _email;
        private readonly CustomerModificationProperty<String> _webPage;
        private readonly CustomerModificationProperty<String> _euRegistrationCode;
        private readonly CustomerModificationProperty<String> _registrationCode;
        private readonly CustomerModificationProperty<String> _id;

        private readonly CustomerModificationProperty<String> _textField;
        private readonly CustomerModificationProperty<String> _textField2;
        private readonly CustomerModificationProperty<Int32?> _integerField;
        private readonly CustomerModificationProperty<Int32?> _integerField2;
        private readonly CustomerModificationProperty<Decimal?> _decimalField;
        private readonly CustomerModificationProperty<Decimal?> _decimalField2;
        private readonly CustomerModificationProperty<String> _vatCode;

        /// <summary>
        /// Codelist properties are not filled in the constructor, because reading a customer
        /// codelist value is asynchronous. They stay null until the matching GetCodelistNValueAsync
        /// call builds and caches them.
        /// </summary>
        private CustomerModificationProperty<VAC.CodelistItem> _codelist1;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist2;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist3;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist4;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist5;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist6;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist7;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist8;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist9;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist10;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist11;
        private CustomerModificationProperty<VAC.CodelistItem> _codelist12;

        /// <summary>
        /// Working list of assigned sales teams. It starts as a separate copy of the initial list,
        /// so changes to it do not touch _initiallyAssignedSalesTeams.
        /// </summary>
        private List<VAS.SalesTeam> _currentlyAssignedSalesTeams;
        private readonly VABL.Users.SecurityPermissionCollection _permissions;

        /// <summary>
        /// Per-sales-team data cache keyed by the application-layer SalesTeam instance. A lookup
        /// only hits when the caller passes a key the dictionary treats as equal to a cached one.
        /// </summary>
        private Dictionary<VAS.SalesTeam, CustomerModificationSTData> _stDataDictionary;

        private List<VAS.SalesTeam> _initiallyAssignedSalesTeams;
        /// <summary>
        /// Modifications that are not tied to a sales team, keyed by field. Create adds with
        /// Dictionary.Add, so each field appears at most once.
        /// </summary>
        private readonly Dictionary<VABLC.CustomerField, VABLC.CustomerModification> _customerModificationsFieldDictionary;
        /// <summary>
        /// Sales-team-specific field modifications: outer key is SalesTeamInternalId, inner key is
        /// the modified field.
        /// </summary>
        private Dictionary<Int32, Dictionary<VABLC.CustomerField, VABLC.CustomerModification>> _salesTeamCustomerModificationsFieldDictionary;
        /// <summary>
        /// Sales-team-specific classification modifications: outer key is SalesTeamInternalId,
        /// inner key is ClassificationInternalId.
        /// </summary>
        private Dictionary<Int32, Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>> _salesTeamCustomerModificationsClassificationFieldDictionary;
        /// <summary>
        /// Static, so one semaphore with a count of 1 is shared by every instance of this class.
        /// GetSTDataAsync calls are serialized across all requests, not just within one request.
        /// </summary>
        private static System.Threading.SemaphoreSlim _locker = new System.Threading.SemaphoreSlim(1, 1);
        private VAF.FormAnswer _formAnswer;
        /// <summary>
        /// Separate flag so that a request with no form answer is resolved only once. Otherwise a
        /// null _formAnswer would look the same as "not yet loaded".
        /// </summary>
        private Boolean _isAnswerLoaded;

        /// <summary>
        /// Protected so that instances are built through Create, which prepares the modification
        /// dictionaries and the merged sales team list that this constructor expects.
        /// </summary>
        protected CustomerModificationRequest(Customer customerForEdit, IEnumerable<VAS.SalesTeam> initiallyAssignedSalesTeams, VABL.Users.SecurityPermissionCollection permissions, VABLC.CustomerModificationRequest customerModificationRequest, Dictionary<VABLC.CustomerField, VABLC.CustomerModification> customerModificationsFieldDictionary, Dictionary<Int32, Dictionary<VABLC.CustomerField, VABLC.CustomerModification>> salesTeamCustomerModificationsFieldDictionary, Dictionary<Int32, Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>> salesTeamCustomerModificationsClassificationFieldDictionary)
        {
            _permissions = permissions;
            _customerModificationRequest = customerModificationRequest;

            _customerModificationsFieldDictionary = customerModificationsFieldDictionary;
            _salesTeamCustomerModificationsClassificationFieldDictionary = salesTeamCustomerModificationsClassificationFieldDictionary;
            _salesTeamCustomerModificationsFieldDictionary = salesTeamCustomerModificationsFieldDictionary;
            _customer = customerForEdit;
            // Two independent ToList copies. The initial list stays as it was while the current
            // list is edited.
            _initiallyAssignedSalesTeams = initiallyAssignedSalesTeams.ToList();
            _currentlyAssignedSalesTeams = initiallyAssignedSalesTeams.ToList();
            _stDataDictionary = new Dictionary<VAS.SalesTeam, CustomerModificationSTData>();

            // Every field below uses this flag to choose between a new-customer value and the
            // existing customer's value, and to tell CustomerModificationProperty which case
            // applies.
            Boolean isNotNewCustomer = customerForEdit != null;

            VABLC.CustomerModification noteModification = GetCustomerModificationRequest(VABLC.CustomerField.Note);
            _note = new CustomerModificationProperty<string>(
                GetNote(customerForEdit, isNotNewCustomer, noteModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateNotes, VABL.Users.SecurityPermissionId.ApmCustomerCanModifyNotes),
                noteModification,
                isNotNewCustomer);

            // The name field is the one exception to the create/modify permission pair. A new
            // customer always gets Allow for the name, and only existing customers are checked
            // against ApmCustomerCanModifyName.
            VABLC.CustomerModification name1Modification = GetCustomerModificationRequest(VABLC.CustomerField.Name);
            _name = new CustomerModificationProperty<string>(
                GetName(customerForEdit, isNotNewCustomer, name1Modification), isNotNewCustomer ? GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCanModifyName) : VA.SecurityPermissionAccessLevel.Allow,
                name1Modification,
                isNotNewCustomer);


            // All other fields follow the same pattern. Look up the request-level modification,
            // derive the shown value from it (or from the customer), and take the create or modify
            // permission depending on whether _customer is null.
            VABLC.CustomerModification name2Modification = GetCustomerModificationRequest(VABLC.CustomerField.Name2);
            _name2 = new CustomerModificationProperty<string>(
                GetName2(customerForEdit, isNotNewCustomer, name2Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateName2, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyName2),
                name2Modification,
                isNotNewCustomer);


            VABLC.CustomerModification name3Modification = GetCustomerModificationRequest(VABLC.CustomerField.Name3);
            _name3 = new CustomerModificationProperty<string>(
                GetName3(customerForEdit, isNotNewCustomer, name3Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateName3, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyName3),

                name3Modification,
                isNotNewCustomer);

            VABLC.CustomerModification name4Modification = GetCustomerModificationRequest(VABLC.CustomerField.Name4);
            _name4 = new CustomerModificationProperty<string>(
                GetName4(customerForEdit, isNotNewCustomer, name4Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateName4, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyName4),

                name4Modification,
                isNotNewCustomer);

            VABLC.CustomerModification address1Modification = GetCustomerModificationRequest(VABLC.CustomerField.Address);
            _address = new CustomerModificationProperty<String>(
                GetAddress1(customerForEdit, isNotNewCustomer, address1Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateAddress1, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyAddress1),
                address1Modification,
                isNotNewCustomer);

            VABLC.CustomerModification address2Modification = GetCustomerModificationRequest(VABLC.CustomerField.Address2);
            _address2 = new CustomerModificationProperty<String>(
                GetAddress2(customerForEdit, isNotNewCustomer, address2Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateAddress2, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyAddress2),
                address2Modification,
                isNotNewCustomer);

            VABLC.CustomerModification cityModification = GetCustomerModificationRequest(VABLC.CustomerField.City);
            _city = new CustomerModificationProperty<String>(
                GetCity(customerForEdit, isNotNewCustomer, cityModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCity, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCity),
                cityModification,
                isNotNewCustomer);

            VABLC.CustomerModification zipModification = GetCustomerModificationRequest(VABLC.CustomerField.Zip);
            _zip = new CustomerModificationProperty<String>(
                GetZip(customerForEdit, isNotNewCustomer, zipModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateZip, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyZip),

                zipModification,
                isNotNewCustomer);

            // The getter and permission names here are spelled "Distinct", but they feed the
            // District field and the CustomerField.District modification.
            VABLC.CustomerModification districModification = GetCustomerModificationRequest(VABLC.CustomerField.District);
            _district = new CustomerModificationProperty<String>(
                GetDistinct(customerForEdit, isNotNewCustomer, districModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateDistinct, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyDistinct),
                districModification,
                isNotNewCustomer);

            VABLC.CustomerModification countryModification = GetCustomerModificationRequest(VABLC.CustomerField.Country);
            _country = new CustomerModificationProperty<String>(
                GetCountry(customerForEdit, isNotNewCustomer, countryModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCountry, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCountry),
                countryModification,
                isNotNewCustomer);

            VABLC.CustomerModification stateModification = GetCustomerModificationRequest(VABLC.CustomerField.State);
            _state = new CustomerModificationProperty<String>(
                GetState(customerForEdit, isNotNewCustomer, stateModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateState, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyState),
                stateModification,
                isNotNewCustomer);

            VABLC.CustomerModification phoneModification = GetCustomerModificationRequest(VABLC.CustomerField.Phone);
            _phone = new CustomerModificationProperty<String>(
                GetPhone(customerForEdit, isNotNewCustomer, phoneModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreatePhone, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyPhone),
                phoneModification,
                isNotNewCustomer);

            VABLC.CustomerModification mobileModification = GetCustomerModificationRequest(VABLC.CustomerField.MobilePhone);
            _mobile = new CustomerModificationProperty<String>(
                GetMobile(customerForEdit, isNotNewCustomer, mobileModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateMobile, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyMobile),
                mobileModification,
                isNotNewCustomer);

            VABLC.CustomerModification faxModification = GetCustomerModificationRequest(VABLC.CustomerField.Fax);
            _fax = new CustomerModificationProperty<String>(
                GetFax(customerForEdit, isNotNewCustomer, faxModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateFax, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyFax),
                faxModification,
                isNotNewCustomer);

            VABLC.CustomerModification emailModification = GetCustomerModificationRequest(VABLC.CustomerField.Email);
            _email = new CustomerModificationProperty<String>(
                GetEmail(customerForEdit, isNotNewCustomer, emailModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateEmail, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyEmail),
                emailModification,
                isNotNewCustomer);

            VABLC.CustomerModification webPageModification = GetCustomerModificationRequest(VABLC.CustomerField.WebPage);
            _webPage = new CustomerModificationProperty<String>(
                GetWebPage(customerForEdit, isNotNewCustomer, webPageModification), GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateWebPage, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyWebPage),
                webPageModification,
                isNotNewCustomer);

            // The modify permission for this field is spelled
            // ApmCustomerCreationCanModifyEuRegistationCode. Keep that spelling when matching it.
            VABLC.CustomerModification euRegCodeModification = GetCustomerModificationRequest(VABLC.CustomerField.EURegCode);
            _euRegistrationCode = new CustomerModificationProperty<string>(
                GetEuRegCode(customerForEdit, isNotNewCustomer, euRegCodeModification),
                   GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateEuRegistrationCode, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyEuRegistationCode),
                euRegCodeModification,
                isNotNewCustomer);

            VABLC.CustomerModification regCodeModification = GetCustomerModificationRequest(VABLC.CustomerField.RegCode);
            _registrationCode = new CustomerModificationProperty<string>(
                GetRegCode(customerForEdit, isNotNewCustomer, regCodeModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateRegistrationCode, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyRegistationCode),
                regCodeModification,
                isNotNewCustomer);

            // Id is the customer number. Its permissions are the CanCreateNumber and
            // CanModifyNumber pair.
            VABLC.CustomerModification idModification = GetCustomerModificationRequest(VABLC.CustomerField.Id);
            _id = new CustomerModificationProperty<string>(
                GetId(customerForEdit, isNotNewCustomer, idModification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateNumber, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyNumber),
                idModification,
                isNotNewCustomer);

            VABLC.CustomerModification textField1Modification = GetCustomerModificationRequest(VABLC.CustomerField.TextiField1);
            _textField = new CustomerModificationProperty<string>(
                GetTextField1(customerForEdit, isNotNewCustomer, textField1Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateTextField1, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyTextField1),
                textField1Modification,
                isNotNewCustomer);

            VABLC.CustomerModification textField2Modification = GetCustomerModificationRequest(VABLC.CustomerField.TextiField2);
            _textField2 = new CustomerModificationProperty<string>(
                GetTextField2(customerForEdit, isNotNewCustomer, textField2Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateTextField2, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyTextField2),
                textField2Modification,
                isNotNewCustomer);

            VABLC.CustomerModification integerField1Modification = GetCustomerModificationRequest(VABLC.CustomerField.IntegerField1);
            _integerField = new CustomerModificationProperty<Int32?>(
                GetIntegerField1(customerForEdit, isNotNewCustomer, integerField1Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateIntegerField1, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyIntegerField1),
                integerField1Modification,
                isNotNewCustomer);

            VABLC.CustomerModification integerField2Modification = GetCustomerModificationRequest(VABLC.CustomerField.IntegerField2);
            _integerField2 = new CustomerModificationProperty<Int32?>(
                GetIntegerField2(customerForEdit, isNotNewCustomer, integerField2Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateIntegerField2, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyIntegerField2),
                integerField2Modification,
                isNotNewCustomer);

            VABLC.CustomerModification decimalField1Modification = GetCustomerModificationRequest(VABLC.CustomerField.DecimalField1);
            _decimalField = new CustomerModificationProperty<Decimal?>(
                GetDecimalField1(customerForEdit, isNotNewCustomer, decimalField1Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateDecimalField1, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyDecimalField1),
                decimalField1Modification,
                isNotNewCustomer);

            VABLC.CustomerModification decimalField2Modification = GetCustomerModificationRequest(VABLC.CustomerField.DecimalField2);
            _decimalField2 = new CustomerModificationProperty<Decimal?>(
                GetDecimalField2(customerForEdit, isNotNewCustomer, decimalField2Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateDecimalField2, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyDecimalField2),
                decimalField2Modification,
                isNotNewCustomer);

            VABLC.CustomerModification vatCodeField2Modification = GetCustomerModificationRequest(VABLC.CustomerField.VatCode);
            _vatCode = new CustomerModificationProperty<String>(
                GetVatCode(customerForEdit, isNotNewCustomer, vatCodeField2Modification),
                GetPermissionAccessLevel(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateVatCode, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyVatCode),
                vatCodeField2Modification,
                isNotNewCustomer);
        }

        internal VABLC.CustomerModificationRequest BlCustomerModificationRequest
        {
            get { return _customerModificationRequest; }
        }
        /// <summary>
        /// Filled on the first GetAvailableSalesTeamsAsync call and reused after that. Setting it
        /// back to null forces a reload.
        /// </summary>
        protected List<VAS.SalesTeam> AvailableSalesTeams { get; set; }
        /// <summary>
        /// Overridden by derived request kinds. This base class always reports a plain modification
        /// request.
        /// </summary>
        public virtual CustomerModificationRequestType RequestType
        {
            get { return CustomerModificationRequestType.CustomerModificationRequest; }
        }
        public DateTime? IssuedDateTime
        {
            get
            {
                return _customerModificationRequest.IssuedDateTime;
            }
        }

        public DateTime? ApprovedDateTime
        {
            get
            {
                return _customerModificationRequest.ApprovedDateTime;
            }
        }

        public CustomerApprovalStatus ApprovalStatus
        {
            get
            {
                // Cast from the business-layer status. The two enums must keep matching underlying
                // values for the cast to mean the same status.
                return (CustomerApprovalStatus)_customerModificationRequest.ApprovalStatus;
            }
        }

        public CustomerApprovalProcessingStatus ApprovaProcessingStatus
        {
            get
            {
                return (CustomerApprovalProcessingStatus)_customerModificationRequest.ApprovaProcessinglStatus;
            }
        }

        public DateTime? ProcessedDate
        {
            get
            {
                return _customerModificationRequest.ProcessedDate;
            }
        }

        public CustomerModificationProperty<String> Note
        {
            get
            {
                return _note;
            }
        }

        public CustomerModificationProperty<String> Name
        {
            get
            {
                return _name;
            }
        }

        public CustomerModificationProperty<String> Name2
        {
            get
            {
                return _name2;
            }
        }

        public CustomerModificationProperty<String> Name3
        {
            get
            {
                return _name3;
            }
        }

        public CustomerModificationProperty<String> Name4
        {
            get
            {
                return _name4;
            }
        }

        public CustomerModificationProperty<String> Address
        {
            get { return _address; }
        }

        public CustomerModificationProperty<String> Address2
        {
            get
            {
                return _address2;
            }
        }

        public CustomerModificationProperty<String> City
        {
            get
            {
                return _city;
            }
        }

        public CustomerModificationProperty<String> Zip
        {
            get
            {
                return _zip;
            }
        }

        public CustomerModificationProperty<String> District
        {
            get
            {
                return _district;
            }
        }

        public CustomerModificationProperty<String> Country
        {
            get
            {
                return _country;
            }
        }

        public CustomerModificationProperty<String> State
        {
            get
            {
                return _state;
            }
        }

        public CustomerModificationProperty<String> Phone
        {
            get
            {
                return _phone;
            }
        }

        public CustomerModificationProperty<String> Mobile
        {
            get
            {
                return _mobile;
            }
        }

        public CustomerModificationProperty<String> Fax
        {
            get
            {
                return _fax;
            }
        }

        public CustomerModificationProperty<String> Email
        {
            get
            {
                return _email;
            }
        }

        public CustomerModificationProperty<String> WebPage
        {
            get
            {
                return _webPage;
            }
        }

        public CustomerModificationProperty<String> EuRegistrationCode
        {
            get
            {
                return _euRegistrationCode;
            }
        }

        public CustomerModificationProperty<String> RegistrationCode
        {
            get
            {
                return _registrationCode;
            }
        }

        public CustomerModificationProperty<String> Id
        {
            get
            {
                return _id;
            }
        }

        public CustomerModificationProperty<String> TextField
        {
            get { return _textField; }
        }

        public CustomerModificationProperty<String> TextField2
        {
            get { return _textField2; }
        }

        public CustomerModificationProperty<Int32?> IntegerField
        {
            get { return _integerField; }
        }

        public CustomerModificationProperty<Int32?> IntegerField2
        {
            get { return _integerField2; }
        }

        public CustomerModificationProperty<Decimal?> DecimalField
        {
            get { return _decimalField; }
        }

        public CustomerModificationProperty<Decimal?> DecimalField2
        {
            get { return _decimalField2; }
        }

        public CustomerModificationProperty<String> VatCode
        {
            get { return _vatCode; }
        }

        /// <summary>
        /// Protected, and only holds a value after the matching GetCodelistNValueAsync call. Before
        /// that it returns null.
        /// </summary>
        protected CustomerModificationProperty<VAC.CodelistItem> Codelist1
        {
            get { return _codelist1; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist2
        {
            get { return _codelist2; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist3
        {
            get { return _codelist3; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist4
        {
            get { return _codelist4; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist5
        {
            get { return _codelist5; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist6
        {
            get { return _codelist6; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist7
        {
            get { return _codelist7; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist8
        {
            get { return _codelist8; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist9
        {
            get { return _codelist9; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist10
        {
            get { return _codelist10; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist11
        {
            get { return _codelist11; }
        }

        protected CustomerModificationProperty<VAC.CodelistItem> Codelist12
        {
            get { return _codelist12; }
        }

        protected List<VAS.SalesTeam> CurrentlyAssignedSalesTeams
        {
            get
            {
                return _currentlyAssignedSalesTeams;
            }
            set
            {
                _currentlyAssignedSalesTeams = value;
            }
        }

        /// <summary>
        /// Read-only access to the cache. ClearAllSalesTeamData replaces the dictionary, so callers
        /// must not keep the returned instance across a clear.
        /// </summary>
        protected Dictionary<VAS.SalesTeam, CustomerModificationSTData> STDataDictionary
        {
            get
            {
                return _stDataDictionary;
            }
        }

        protected List<VAS.SalesTeam> InitiallyAssignedSalesTeams
        {
            get { return _initiallyAssignedSalesTeams; }
            set { _initiallyAssignedSalesTeams = value; }
        }

        protected Dictionary<Int32, Dictionary<VABLC.CustomerField, VABLC.CustomerModification>> SalesTeamCustomerModificationsFieldDictionary
        {
            get { return _salesTeamCustomerModificationsFieldDictionary; }
            set { _salesTeamCustomerModificationsFieldDictionary = value; }
        }

        protected Dictionary<Int32, Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>> SalesTeamCustomerModificationsClassificationFieldDictionary
        {
            get { return _salesTeamCustomerModificationsClassificationFieldDictionary; }
            set { _salesTeamCustomerModificationsClassificationFieldDictionary = value; }

        }

        /// <summary>
        /// Builds the property on first use and caches it. Later calls return the same instance
        /// even if the customer or permissions change. Two calls that overlap before the first one
        /// finishes can each build an instance, and whichever assigns last is kept. The same holds
        /// for Codelist2 through Codelist12 below.
        /// </summary>
        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist1ValueAsync()
        {
            if (_codelist1 == null)
            {
                VABLC.CustomerModification codelist1Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist1);
                // A new customer has no current codelist value, so the shown value comes only from
                // the modification, or is null.
                VAC.CodelistItem codelist1 = _customer == null ? null : await _customer.GetCodelist1ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist1, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist1);
                // The permission lookup runs on the custom scheduler. Awaiting it twice is
                // harmless, because a finished task returns the same result.
                await Task.WhenAll(security);
                // A modification wins over the customer's current value. A modification whose new
                // value is null clears the item instead of falling back to the current value.
                _codelist1 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist1, codelist1Modification), await security, codelist1Modification, _customer != null);
            }
            return _codelist1;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist2ValueAsync()
        {
            if (_codelist2 == null)
            {
                VABLC.CustomerModification codelist2Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist2);
                VAC.CodelistItem codelist2 = _customer == null ? null : await _customer.GetCodelist2ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist2, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist2);
                await Task.WhenAll(security);
                _codelist2 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist2, codelist2Modification), await security, codelist2Modification, _customer != null);
            }
            return _codelist2;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist3ValueAsync()
        {
            if (_codelist3 == null)
            {
                VABLC.CustomerModification codelist3Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist3);
                VAC.CodelistItem codelist3 = _customer == null ? null : await _customer.GetCodelist3ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist3, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist3);
                await Task.WhenAll(security);
                _codelist3 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist3, codelist3Modification), await security, codelist3Modification, _customer != null);
            }
            return _codelist3;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist4ValueAsync()
        {
            if (_codelist4 == null)
            {
                VABLC.CustomerModification codelist4Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist4);
                VAC.CodelistItem codelist4 = _customer == null ? null : await _customer.GetCodelist4ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist4, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist4);
                await Task.WhenAll(security);
                _codelist4 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist4, codelist4Modification), await security, codelist4Modification, _customer != null);
            }
            return _codelist4;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist5ValueAsync()
        {
            if (_codelist5 == null)
            {
                VABLC.CustomerModification codelist5Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist5);
                VAC.CodelistItem codelist5 = _customer == null ? null : await _customer.GetCodelist5ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist5, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist5);
                await Task.WhenAll(security);
                _codelist5 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist5, codelist5Modification), await security, codelist5Modification, _customer != null);
            }
            return _codelist5;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist6ValueAsync()
        {
            if (_codelist6 == null)
            {
                VABLC.CustomerModification codelist6Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist6);
                VAC.CodelistItem codelist6 = _customer == null ? null : await _customer.GetCodelist6ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist6, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist6);
                await Task.WhenAll(security);
                _codelist6 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist6, codelist6Modification), await security, codelist6Modification, _customer != null);
            }
            return _codelist6;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist7ValueAsync()
        {
            if (_codelist7 == null)
            {
                VABLC.CustomerModification codelist7Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist7);
                VAC.CodelistItem codelist7 = _customer == null ? null : await _customer.GetCodelist7ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist7, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist7);
                await Task.WhenAll(security);
                _codelist7 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist7, codelist7Modification), await security, codelist7Modification, _customer != null);
            }
            return _codelist7;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist8ValueAsync()
        {
            if (_codelist8 == null)
            {
                VABLC.CustomerModification codelist8Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist8);
                VAC.CodelistItem codelist8 = _customer == null ? null : await _customer.GetCodelist8ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist8, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist8);
                await Task.WhenAll(security);
                _codelist8 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist8, codelist8Modification), await security, codelist8Modification, _customer != null);
            }
            return _codelist8;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist9ValueAsync()
        {
            if (_codelist9 == null)
            {
                VABLC.CustomerModification codelist9Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist9);
                VAC.CodelistItem codelist9 = _customer == null ? null : await _customer.GetCodelist9ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist9, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist9);
                await Task.WhenAll(security);
                _codelist9 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist9, codelist9Modification), await security, codelist9Modification, _customer != null);
            }
            return _codelist9;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist10ValueAsync()
        {
            if (_codelist10 == null)
            {
                VABLC.CustomerModification codelist10Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist10);
                VAC.CodelistItem codelist10 = _customer == null ? null : await _customer.GetCodelist10ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist10, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist10);
                await Task.WhenAll(security);
                _codelist10 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist10, codelist10Modification), await security, codelist10Modification, _customer != null);
            }
            return _codelist10;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist11ValueAsync()
        {
            if (_codelist11 == null)
            {
                VABLC.CustomerModification codelist11Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist11);
                VAC.CodelistItem codelist11 = _customer == null ? null : await _customer.GetCodelist11ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist11, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist11);
                await Task.WhenAll(security);
                _codelist11 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist11, codelist11Modification), await security, codelist11Modification, _customer != null);
            }
            return _codelist11;
        }

        public async Task<CustomerModificationProperty<VAC.CodelistItem>> GetCodelist12ValueAsync()
        {
            if (_codelist12 == null)
            {
                VABLC.CustomerModification codelist12Modification = GetCustomerModificationRequest(VABLC.CustomerField.Codelist12);
                VAC.CodelistItem codelist12 = _customer == null ? null : await _customer.GetCodelist12ValueAsync();
                Task<VA.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist12, VABL.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist12);
                await Task.WhenAll(security);
                _codelist12 = new CustomerModificationProperty<VAC.CodelistItem>(GetCodelist(codelist12, codelist12Modification), await security, codelist12Modification, _customer != null);
            }
            return _codelist12;
        }

        /// <summary>
        /// Virtual so that derived request kinds can supply their form answer differently. The
        /// result is cached after the first call, including a null result.
        /// </summary>
        public virtual async Task<VAF.FormAnswer> GetFormAnswerAsync()
        {
            if (!_isAnswerLoaded)
            {
                // Reading FormAnswer and building the form definition happen on the custom
                // scheduler, like the other business-layer accesses in this class.
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    if (_customerModificationRequest.FormAnswer != null)
                    {
                        _formAnswer = new VAF.ReadOnlyFormAnswer(_customerModificationRequest.FormAnswer, new VAF.FormDefinition(_customerModificationRequest.FormAnswer.FormDefinition));
                    }
                });
                // Set even when no answer exists, so later calls return null without scheduling
                // again.
                _isAnswerLoaded = true;
            }
            return _formAnswer;
        }

        /// <summary>
        /// Returns the per-sales-team data for one team, building and caching it on first request.
        /// The shared static lock is held for the whole call, so the cache check and the insert
        /// cannot interleave with another call.
        /// </summary>
        public async Task<CustomerModificationSTData> GetSTDataAsync(Ixritec.ApplicationLayer.SalesTeams.SalesTeam salesTeam)
        {
            await _locker.WaitAsync();
            try
            {
                // A team with no recorded modifications gets an empty dictionary rather than null,
                // so CustomerModificationSTData.Create always receives a dictionary.
                var salesTeamCustomerModificationsFieldDictionary = new Dictionary<VABLC.CustomerField, VABLC.CustomerModification>();
                // Lookups use the business-layer internal id, while the cache below uses the
                // SalesTeam object itself.
                if (_salesTeamCustomerModificationsFieldDictionary.ContainsKey(salesTeam.BlSalesTeam.SalesTeamInternalId))
                {
                    salesTeamCustomerModificationsFieldDictionary = _salesTeamCustomerModificationsFieldDictionary[salesTeam.BlSalesTeam.SalesTeamInternalId];
                }
                var customerModificationsClassificationDictionary = new Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>();
                if (_salesTeamCustomerModificationsClassificationFieldDictionary.ContainsKey(salesTeam.BlSalesTeam.SalesTeamInternalId))
                {
                    customerModificationsClassificationDictionary = _salesTeamCustomerModificationsClassificationFieldDictionary[salesTeam.BlSalesTeam.SalesTeamInternalId];
                }
                if (_stDataDictionary.ContainsKey(salesTeam) == false)
                {
                    CustomerModificationSTData customerModificationSTData = null;
                    // For an existing customer, the team's current data is loaded first so that
                    // the proposed values can be shown beside it. A new customer passes null
                    // instead.
                    if (_customer != null)
                    {
                        CustomerSTData customerSTData = await _customer.GetSTDataAsync(salesTeam);
                        await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                        {
                            customerModificationSTData = CustomerModificationSTData.Create(_permissions, salesTeam.BlSalesTeam, salesTeamCustomerModificationsFieldDictionary, customerModificationsClassificationDictionary, customerSTData);
                        });
                    }
                    else
                    {
                        await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                        {
                            customerModificationSTData = CustomerModificationSTData.Create(_permissions, salesTeam.BlSalesTeam, salesTeamCustomerModificationsFieldDictionary, customerModificationsClassificationDictionary, null);
                        });
                    }
                    // Add throws if the key is already present. The ContainsKey check and the lock
                    // together keep that from happening within this method.
                    _stDataDictionary.Add(salesTeam, customerModificationSTData);
                }
                return _stDataDictionary[salesTeam];
            }
            finally
            {
                // Released in finally so that an exception while building data does not leave
                // every instance locked out.
                _locker.Release();
            }
        }

        public async Task<Core.Presenters.CollectionPresenter<VAS.SalesTeam>> GetAvailableSalesTeamsAsync()
        {
            if (AvailableSalesTeams == null)
            {
                // Only the sales teams of the current user from the session context are offered.
                // This list can differ from the assigned teams, which come from the customer and
                // the request.
                var salesTeams = await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync();
                AvailableSalesTeams = salesTeams.ToList();
            }
            return new Core.Presenters.CollectionPresenter<VAS.SalesTeam>(AvailableSalesTeams);
        }

        /// <summary>
        /// No await inside, so this completes synchronously. The presenter wraps the live current
        /// list rather than a copy.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<VAS.SalesTeam>> GetAssignedSalesTeamsAsync()
        {
            return new Core.Presenters.CollectionPresenter<VAS.SalesTeam>(_currentlyAssignedSalesTeams);
        }

        /// <summary>
        /// Flattens the request into one list. Field modifications come first in stored order, then
        /// sales team assignments. Modifications whose type is not listed below are skipped
        /// silently.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<CustomerModification>> GetModificationsAsync()
        {
            List<CustomerModification> resultCollection = new List<CustomerModification>();
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var customerModificationCollection = _customerModificationRequest.Modifications;
                // LoadItems must run before enumeration so that the collection is filled. It runs
                // on the custom scheduler together with the rest of the business-layer access.
                customerModificationCollection.LoadItems();

                foreach (VABLC.CustomerModification customerModification in customerModificationCollection)
                {
                    // The cast in each branch relies on Type matching the concrete business-layer
                    // subtype. A mismatch throws InvalidCastException.
                    if (customerModification.Type == VABLC.CustomerFieldType.Codelist)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeCodelist((VABLC.CustomerModificationOfTypeCodelist)customerModification));
                    }
                    else if (customerModification.Type == VABLC.CustomerFieldType.Decimal)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeDecimal((VABLC.CustomerModificationOfTypeDecimal)customerModification));
                    }
                    else if (customerModification.Type == VABLC.CustomerFieldType.Integer)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeInteger((VABLC.CustomerModificationOfTypeInteger)customerModification));
                    }
                    else if (customerModification.Type == VABLC.CustomerFieldType.Text)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeText((VABLC.CustomerModificationOfTypeText)customerModification));
                    }
                    else if (customerModification.Type == VABLC.CustomerFieldType.ClassificationNode)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeClassificationNode((VABLC.CustomerModificationOfTypeClassificationNode)customerModification));
                    }
                }

                var salesTeamAssignmentCollection = _customerModificationRequest.CustomerToSalesTeamAssignments;
                // A null assignment collection is treated as empty here.
                if (salesTeamAssignmentCollection != null)
                {
                    salesTeamAssignmentCollection.LoadItems();

                    foreach (var salesTeamModification in salesTeamAssignmentCollection)
                    {
                        resultCollection.Add(new CustomerToSalesTeamAssignment(salesTeamModification));
                    }
                }
            });
            return new Core.Presenters.CollectionPresenter<CustomerModification>(resultCollection);
        }

        /// <summary>
        /// Two wrappers are equal when both business-layer requests exist and share
        /// CustomerModificationRequestInternalId. If either side has no business-layer request,
        /// equality falls back to base.Equals, which is reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            Boolean isEqual = false;
            var comparedObject = obj as CustomerModificationRequest;
            if (comparedObject != null)
            {
                // This default is overwritten whenever both business-layer requests are present,
                // so in that case identity no longer matters.
                isEqual = base.Equals(obj);
                if (BlCustomerModificationRequest != null && comparedObject.BlCustomerModificationRequest != null)
                {
                    var currentId = BlCustomerModificationRequest.CustomerModificationRequestInternalId;
                    var comparedId = comparedObject.BlCustomerModificationRequest.CustomerModificationRequestInternalId;
                    isEqual = (currentId == comparedId);
                }
            }
            return isEqual;
        }

        /// <summary>
        /// True as soon as any one of the listed permissions is Allow or AllowWithApproval. The
        /// checks stop at the first editable one, so the order only affects how many lookups run,
        /// not the result. All are single permissions, so none of them switch between create and
        /// modify.
        /// </summary>
        public async Task<Boolean> CanCreateSTDataAsync()
        {
            var access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCaptureSignatures);
            Boolean canCreate = IsEditable(access);
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanBeFlagged);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanChangeLatitude);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanChangeLongitude);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanValidateGpsData);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanAttachVisitingCards);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanConductCustomerSurvey);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanCreateImages);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateAddresses);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist1);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist2);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist3);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist4);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist5);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist6);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist7);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist8);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist9);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist10);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist11);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist12);
                canCreate = IsEditable(access);
            }
            return canCreate;
        }

        /// <summary>
        /// AllowWithApproval counts as editable. Only Allow and AllowWithApproval pass, and Deny or
        /// any other level fails.
        /// </summary>
        protected Boolean IsEditable(VA.SecurityPermissionAccessLevel accessLevel)
        {
            return accessLevel == VA.SecurityPermissionAccessLevel.Allow || accessLevel == VA.SecurityPermissionAccessLevel.AllowWithApproval;
        }

        /// <summary>
        /// Replaces the dictionary instead of clearing it. Anyone still holding the old
        /// STDataDictionary instance keeps the stale data.
        /// </summary>
        protected void ClearAllSalesTeamData()
        {
            _stDataDictionary = new Dictionary<VAS.SalesTeam, CustomerModificationSTData>();
        }

        #region Factory

        /// <summary>
        /// Reads business-layer collections synchronously, so the attribute marks that it must be
        /// called from the scheduler context.
        /// </summary>
        [VACR.SchedulerInvocationRequired]
        internal static CustomerModificationRequest Create(Customer customer, VABL.Users.SecurityPermissionCollection permissions, VABLC.CustomerModificationRequest customerModificationRequest)
        {

            // A new customer starts with no sales teams. Teams are then added only from the
            // request's modifications and assignments.
            var blSalesTeams = customer != null ? customer.GetAllBlSalesTeams() : new List<VABL.SalesTeams.SalesTeam>();

            Dictionary<VABLC.CustomerField, VABLC.CustomerModification> customerModificationsFieldDictionary = new Dictionary<VABLC.CustomerField, VABLC.CustomerModification>();

            Dictionary<Int32, Dictionary<VABLC.CustomerField, VABLC.CustomerModification>> salesTeamCustomerModificationsFieldDictionary =
                new Dictionary<Int32, Dictionary<VABLC.CustomerField, VABLC.CustomerModification>>();

            Dictionary<Int32, Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>> salesTeamCustomerModificationsClassificationFieldDictionary = new Dictionary<Int32, Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>>();

            var customerModificationCollection = customerModificationRequest.Modifications;
            // Seeded with the customer's teams, keyed by internal id. ToDictionary throws if two
            // teams share an internal id. Because of the order below, the customer's teams come
            // first, then teams that appear only in modifications, then teams that appear only in
            // assignments.
            Dictionary<Int32, VAS.SalesTeam> salesTeamDictionary = blSalesTeams.ToDictionary(x => x.SalesTeamInternalId, x => new VAS.SalesTeam(x));
            // LoadItems fills the collection before it is enumerated.
            customerModificationCollection.LoadItems();
            foreach (VABLC.CustomerModification customerModification in customerModificationCollection)
            {
                // A modification with a sales team belongs to that team's data. One without a
                // sales team applies to the customer record itself.
                if (customerModification.SalesTeam != null)
                {
                    // Classification modifications are split out by classification id because one
                    // team can carry several of them, while other fields are keyed by field and so
                    // hold at most one per team.
                    if (customerModification.ModifiedField == VABLC.CustomerField.STClassificationNode)
                    {
                        // The cast assumes every Classification field modification is of the
                        // classification node type.
                        VABLC.CustomerModificationOfTypeClassificationNode customerModificationOfTypeClassification = (VABLC.CustomerModificationOfTypeClassificationNode)customerModification;
                        //Create classification dictionary
                        if (salesTeamCustomerModificationsClassificationFieldDictionary.ContainsKey(customerModification.SalesTeam.SalesTeamInternalId))
                        {
                            // Add throws if the same classification id appears twice for one team.
                            salesTeamCustomerModificationsClassificationFieldDictionary[customerModification.SalesTeam.SalesTeamInternalId].Add(customerModificationOfTypeClassification.Classification.ClassificationInternalId, customerModificationOfTypeClassification);
                        }
                        else
                        {
                            var classificationDictionaryData = new Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>();
                            classificationDictionaryData.Add(customerModificationOfTypeClassification.Classification.ClassificationInternalId, customerModificationOfTypeClassification);
                            salesTeamCustomerModificationsClassificationFieldDictionary.Add(customerModification.SalesTeam.SalesTeamInternalId, classificationDictionaryData);
                        }
                    }
                    else
                    {
                        if (salesTeamCustomerModificationsFieldDictionary.ContainsKey(customerModification.SalesTeam.SalesTeamInternalId))
                        {
                            // Add throws if the same field is modified twice for one team.
                            salesTeamCustomerModificationsFieldDictionary[customerModification.SalesTeam.SalesTeamInternalId].Add(customerModification.ModifiedField, customerModification);
                        }
                        else
                        {
                            Dictionary<VABLC.CustomerField, VABLC.CustomerModification> initDictionary = new Dictionary<VABLC.CustomerField, VABLC.CustomerModification>();
                            initDictionary.Add(customerModification.ModifiedField, customerModification);
                            salesTeamCustomerModificationsFieldDictionary.Add(customerModification.SalesTeam.SalesTeamInternalId, initDictionary);
                        }
                    }

                    // Teams found only through modifications are still added, so their data can be
                    // shown even when the customer is not currently assigned to them.
                    if (salesTeamDictionary.ContainsKey(customerModification.SalesTeam.SalesTeamInternalId) == false)
                    {
                        salesTeamDictionary.Add(customerModification.SalesTeam.SalesTeamInternalId, new VAS.SalesTeam(customerModification.SalesTeam));
                    }
                }
                else
                {
                    // Add throws if a customer-level field appears twice in one request.
                    customerModificationsFieldDictionary.Add(customerModification.ModifiedField, customerModification);
                }
            }

            var salesTeamAssignmentCollection = customerModificationRequest.CustomerToSalesTeamAssignments;
            // LoadItems is called here without a null check, unlike in GetModificationsAsync.
            salesTeamAssignmentCollection.LoadItems();
            foreach (var salesTeamModification in salesTeamAssignmentCollection)
            {
                // Assignments with no sales team are skipped, and teams already known are not
                // added twice.
                if (salesTeamModification.SalesTeam != null && salesTeamDictionary.ContainsKey(salesTeamModification.SalesTeam.SalesTeamInternalId) == false)
                {
                    salesTeamDictionary.Add(salesTeamModification.SalesTeam.SalesTeamInternalId, new VAS.SalesTeam(salesTeamModification.SalesTeam));
                }
            }

            // The merged team list becomes both the initial and the current assignment list in the
            // constructor.
            if (customerModificationRequest is VABLC.CustomerModificationRequestDraft)
            {
                return new CustomerModificationRequestDraft(customer, salesTeamDictionary.Values.ToList(), permissions, customerModificationRequest, customerModificationsFieldDictionary, salesTeamCustomerModificationsFieldDictionary, salesTeamCustomerModificationsClassificationFieldDictionary);
            }
            return new CustomerModificationRequest(customer, salesTeamDictionary.Values.ToList(), permissions, customerModificationRequest, customerModificationsFieldDictionary, salesTeamCustomerModificationsFieldDictionary, salesTeamCustomerModificationsClassificationFieldDictionary);
        }

        /// <summary>
        /// Null when the request records no issuer. The business-layer read runs on the custom
        /// scheduler.
        /// </summary>
        public async Task<VA.User> GetIssuedByAsync()
        {
            VA.User result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                VABL.Users.User user = _customerModificationRequest.IssuedBy;
                if (user != null)
                {
                    result = new VA.User(user);
                }
            });
            return result;
        }

        /// <summary>
        /// Null when the request records no approver, for example before approval.
        /// </summary>
        public async Task<VA.User> GetApprovedByAsync()
        {
            VA.User result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                VABL.Users.User user = _customerModificationRequest.ApprovedBy;
                if (user != null)
                {
                    result = new VA.User(user);
                }
            });
            return result;
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Async wrapper that runs the lookup on the custom scheduler. Deny is returned only if the
        /// scheduled action never assigns a result.
        /// </summary>
        protected async Task<VA.SecurityPermissionAccessLevel> GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId createPermission, VABL.Users.SecurityPermissionId changePermission)
        {
            VA.SecurityPermissionAccessLevel result = VA.SecurityPermissionAccessLevel.Deny;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = GetPermissionAccessLevel(createPermission, changePermission);
            });
            return result;
        }

        protected async Task<VA.SecurityPermissionAccessLevel> GetPermissionAccessLevelAsync(VABL.Users.SecurityPermissionId permission)
        {
            VA.SecurityPermissionAccessLevel result = VA.SecurityPermissionAccessLevel.Deny;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = GetPermissionAccessLevel(permission);
            });
            return result;
        }

        /// <summary>
        /// Chooses the create permission for a new customer (null _customer) and the change
        /// permission otherwise. Example: with _customer null, the pair (CanCreatePhone,
        /// CanModifyPhone) checks CanCreatePhone. A missing permission collection or a missing
        /// permission entry both give Deny.
        /// </summary>
        protected VA.SecurityPermissionAccessLevel GetPermissionAccessLevel(VABL.Users.SecurityPermissionId createPermission, VABL.Users.SecurityPermissionId changePermission)
        {
            VA.SecurityPermissionAccessLevel result = VA.SecurityPermissionAccessLevel.Deny;
            if (_permissions != null)
            {
                VABL.Users.SecurityPermission permission = _permissions.GetSecurityPermission(_customer == null ? createPermission : changePermission);
                if (permission != null)
                {
                    result = (VA.SecurityPermissionAccessLevel)permission.AccessLevel;
                }
            }
            return result;
        }

        /// <summary>
        /// A single permission that does not depend on whether the customer is new. Missing data
        /// gives Deny.
        /// </summary>
        protected VA.SecurityPermissionAccessLevel GetPermissionAccessLevel(VABL.Users.SecurityPermissionId permission)
        {
            VA.SecurityPermissionAccessLevel result = VA.SecurityPermissionAccessLevel.Deny;
            if (_permissions != null)
            {
                VABL.Users.SecurityPermission securityPermission = _permissions.GetSecurityPermission(permission);
                if (securityPermission != null)
                {
                    result = (VA.SecurityPermissionAccessLevel)securityPermission.AccessLevel;
                }
            }
            return result;
        }

        #endregion

        #region BL to AL transformation

        /// <summary>
        /// Returns the customer-level modification for a field, or null when the request leaves the
        /// field unchanged. Sales-team modifications are never returned here.
        /// </summary>
        private VABLC.CustomerModification GetCustomerModificationRequest(VABLC.CustomerField field)
        {
            VABLC.CustomerModification result = null;
            if (_customerModificationsFieldDictionary.ContainsKey(field))
            {
                result = _customerModificationsFieldDictionary[field];
            }
            return result;
        }
        /// <summary>
        /// A modification wins, even when its new value is null or empty. Without a modification,
        /// an existing customer's value is shown, and a new customer gets String.Empty. The same
        /// rule applies to every text getter below.
        /// </summary>
        private static String GetNote(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                // The cast assumes text fields always carry a text-typed modification. Another
                // type throws InvalidCastException.
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Note;
            }
            return result;
        }

        private static String GetName(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name;
            }
            return result;
        }

        private static String GetName2(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name2;
            }
            return result;
        }

        private static String GetName3(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name3;
            }
            return result;
        }

        private static String GetName4(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name4;
            }
            return result;
        }

        private static String GetAddress1(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Address1;
            }
            return result;
        }

        private static String GetAddress2(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Address2;
            }
            return result;
        }

        private static String GetCity(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.City;
            }
            return result;
        }

        private static String GetZip(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Zip;
            }
            return result;
        }

        private static String GetDistinct(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.District;
            }
            return result;
        }

        private static String GetCountry(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Country;
            }
            return result;
        }

        private static String GetState(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.State;
            }
            return result;
        }

        private static String GetPhone(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Phone;
            }
            return result;
        }

        private static String GetMobile(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Mobile;
            }
            return result;
        }

        private static String GetFax(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Fax;
            }
            return result;
        }

        private static String GetEmail(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Email;
            }
            return result;
        }

        private static String GetWebPage(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Webpage;
            }
            return result;
        }

        private static String GetEuRegCode(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.EuRegistrationCode;
            }
            return result;
        }

        private static String GetRegCode(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.RegistrationCode;
            }
            return result;
        }

        private static String GetId(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Id;
            }
            return result;
        }

        private static String GetTextField1(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.TextField1;
            }
            return result;
        }

        private static String GetTextField2(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.TextField2;
            }
            return result;
        }

        /// <summary>
        /// Numeric getters default to null rather than zero for a new customer, so "not entered"
        /// stays different from 0.
        /// </summary>
        private static Int32? GetIntegerField1(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            Int32? result = null;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeInteger)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.IntegerField1;
            }
            return result;
        }

        private static Int32? GetIntegerField2(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            Int32? result = null;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeInteger)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.IntegerField2;
            }
            return result;
        }

        private static Decimal? GetDecimalField1(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            Decimal? result = null;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeDecimal)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.DecimalField1;
            }
            return result;
        }

        private static Decimal? GetDecimalField2(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            Decimal? result = null;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeDecimal)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.DecimalField2;
            }
            return result;
        }

        private static String GetVatCode(Customer customerForEdit, Boolean customerNotNull, VABLC.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((VABLC.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.VatCode;
            }
            return result;
        }

        /// <summary>
        /// The current value passes through unchanged when there is no modification. A modification
        /// with a null item gives null, which clears the codelist. A non-null item is wrapped in a
        /// new application-layer CodelistItem.
        /// </summary>
        private static VAC.CodelistItem GetCodelist(VAC.CodelistItem codelist, VABLC.CustomerModification request)
        {
            VAC.CodelistItem result = codelist;
            if (request != null)
            {
                VABL.Codelists.CodelistItem blCodelistItem = ((VABLC.CustomerModificationOfTypeCodelist)request).NewValue;
                result = blCodelistItem == null ? null : new VAC.CodelistItem(blCodelistItem);
            }
            return result;
        }

        #endregion
    }
}
