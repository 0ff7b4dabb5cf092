/*
 * Presents one business-layer customer modification request as an editable view, where each
 * customer field is exposed as a CustomerModificationProperty that pairs the value to show, the
 * user's access level and any pending change. The static Create factory walks the BL request's
 * modifications once. It splits them into customer-level changes keyed by field and per-sales-team
 * changes keyed by team internal id, and collects every sales team involved before calling the
 * constructor. The constructor resolves the plain fields eagerly, preferring a pending
 * modification's new value over the customer's stored value. The twelve codelists, per-team data,
 * form answer and available teams are built on first async request and cached in fields. BL reads
 * in the instance methods run inside CustomTaskScheduler.Schedule, and per-team data creation is
 * serialized by a static semaphore shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Users = Ixritec.ApplicationLayer.Users;
using SalesTeams = Ixritec.ApplicationLayer.SalesTeams;
using Forms = Ixritec.ApplicationLayer.Forms;
using Codelists = Ixritec.ApplicationLayer.Codelists;
using Documents = Ixritec.ApplicationLayer.Documents;
using Bl = Ixritec.BusinessLayer;
using BlCustomers = Ixritec.BusinessLayer.Customers;
using CoreAttributes = Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// A null customer means the request creates a new customer, and that one test decides which
    /// permission is checked and whether stored values exist to fall back on.
    /// CustomerModificationRequestDraft derives from this class and is what Create returns for
    /// draft BL requests.
    /// </summary>
    public class CustomerModificationRequest
    {
        /// <summary>
        /// Business-layer request that the pass-through properties, the form answer, the
        /// modification list and the issuer and approver lookups read from; Equals compares its
        /// internal id.
        /// </summary>
        private readonly BlCustomers::CustomerModificationRequest _customerModificationRequest;

        /// <summary>
        /// Customer being edited, or null when the request creates a new customer; the
        /// two-permission GetPermissionAccessLevel and every codelist getter test it for null.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Field properties built once in the constructor; each holds the value to show, the access
        /// level and the pending customer-level modification for one field.
        /// </summary>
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

        /// <summary>
        /// Free-form text, integer, decimal and VAT fields follow the same pattern; integer and
        /// decimal values default to null rather than to an empty string when there is neither a
        /// modification nor a customer.
        /// </summary>
        private readonly CustomerModificationProperty<String> _textField;
        private readonly CustomerModificationProperty<String> _textField2;
        private readonly CustomerModificationProperty<Int32?> _integerField;
        private readonly CustomerModificationProperty<Int32?> _integerField2;
        private readonly CustomerModificationProperty<Decimal?> _decimalField;
        private readonly CustomerModificationProperty<Decimal?> _decimalField2;
        private readonly CustomerModificationProperty<String> _vatCode;

        /// <summary>
        /// Codelist properties stay null until the matching GetCodelistNValueAsync runs, because
        /// the customer's codelist value is only available asynchronously; they are not readonly so
        /// those methods can assign them later.
        /// </summary>
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist1;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist2;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist3;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist4;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist5;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist6;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist7;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist8;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist9;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist10;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist11;
        private CustomerModificationProperty<Codelists.CodelistItem> _codelist12;

        /// <summary>
        /// Working list of assigned sales teams; it starts as a separate copy of the initial list,
        /// so replacing or changing it leaves _initiallyAssignedSalesTeams intact.
        /// </summary>
        private List<SalesTeams.SalesTeam> _currentlyAssignedSalesTeams;
        /// <summary>
        /// Permission set in which access levels are looked up; when it is null every lookup yields
        /// Deny.
        /// </summary>
        private readonly Bl.Users.SecurityPermissionCollection _permissions;

        /// <summary>
        /// Cache of per-team data keyed by the SalesTeam object, filled by GetSTDataAsync and
        /// emptied by ClearAllSalesTeamData.
        /// </summary>
        private Dictionary<SalesTeams.SalesTeam, CustomerModificationSTData> _stDataDictionary;

        /// <summary>
        /// Sales teams known when the request was built: the customer's own teams plus any team
        /// named by a modification or an assignment in the BL request.
        /// </summary>
        private List<SalesTeams.SalesTeam> _initiallyAssignedSalesTeams;
        /// <summary>
        /// Modifications that belong to no sales team, keyed by field; it holds at most one per
        /// field because Create fills it with Dictionary.Add.
        /// </summary>
        private readonly Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> _customerModificationsFieldDictionary;
        /// <summary>
        /// Per-team field modifications, where the outer key is the team's SalesTeamInternalId and
        /// the inner key the modified field; STClassificationNode changes are kept apart in the
        /// next dictionary.
        /// </summary>
        private Dictionary<Int32, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>> _salesTeamCustomerModificationsFieldDictionary;
        /// <summary>
        /// Per-team classification node modifications, where the outer key is SalesTeamInternalId
        /// and the inner key is the classification's ClassificationInternalId.
        /// </summary>
        private Dictionary<Int32, Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>> _salesTeamCustomerModificationsClassificationFieldDictionary;
        /// <summary>
        /// Static semaphore with a single slot, so GetSTDataAsync calls on every instance of this
        /// class wait on each other, not only calls on the same request.
        /// </summary>
        private static System.Threading.SemaphoreSlim _locker = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Built by the first GetFormAnswerAsync call; _isAnswerLoaded separates "not loaded yet"
        /// from "loaded and null", so a request without a form answer is not read again.
        /// </summary>
        private Forms.FormAnswer _formAnswer;
        private Boolean _isAnswerLoaded;

        /// <summary>
        /// Protected, so instances come from Create or a derived class. The dictionaries must
        /// already be split as Create splits them: only the customer-level one feeds the field
        /// properties here, and the per-team ones are read later by GetSTDataAsync.
        /// initiallyAssignedSalesTeams is enumerated twice, once for each list copy.
        /// </summary>
        protected CustomerModificationRequest(Customer customerForEdit, IEnumerable<SalesTeams.SalesTeam> initiallyAssignedSalesTeams, Bl.Users.SecurityPermissionCollection permissions, BlCustomers.CustomerModificationRequest customerModificationRequest, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> customerModificationsFieldDictionary, Dictionary<Int32, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>> salesTeamCustomerModificationsFieldDictionary, Dictionary<Int32, Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>> salesTeamCustomerModificationsClassificationFieldDictionary)
        {
            // These fields are assigned before any property is built, because
            // GetCustomerModificationRequest reads the field dictionary and
            // GetPermissionAccessLevel reads _permissions and _customer; building a property
            // earlier would hit a null dictionary or check the create permission for an existing
            // customer.
            _permissions = permissions;
            _customerModificationRequest = customerModificationRequest;

            _customerModificationsFieldDictionary = customerModificationsFieldDictionary;
            _salesTeamCustomerModificationsClassificationFieldDictionary = salesTeamCustomerModificationsClassificationFieldDictionary;
            _salesTeamCustomerModificationsFieldDictionary = salesTeamCustomerModificationsFieldDictionary;
            _customer = customerForEdit;
            // Two independent copies, so the current list can change through
            // CurrentlyAssignedSalesTeams without altering the initial one.
            _initiallyAssignedSalesTeams = initiallyAssignedSalesTeams.ToList();
            _currentlyAssignedSalesTeams = initiallyAssignedSalesTeams.ToList();
            _stDataDictionary = new Dictionary<SalesTeams.SalesTeam, CustomerModificationSTData>();

            // Passed to every property as its last argument and to every resolver to choose its
            // fallback branch; for a new customer the resolvers return the pending value or the
            // type default.
            Boolean isNotNewCustomer = customerForEdit != null;

            // Notes use the two-permission lookup: CanCreateNotes applies to a new customer and
            // CanModifyNotes to an existing one.
            BlCustomers.CustomerModification noteModification = GetCustomerModificationRequest(BlCustomers.CustomerField.Note);
            _note = new CustomerModificationProperty<string>(
                GetNote(customerForEdit, isNotNewCustomer, noteModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateNotes, Bl.Users.SecurityPermissionId.ApmCustomerCanModifyNotes),
                noteModification,
                isNotNewCustomer);

            // Name is the one field checked differently: a new customer always gets Allow, and an
            // existing customer is checked only against ApmCustomerCanModifyName, with no create
            // permission involved.
            BlCustomers.CustomerModification name1Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Name);
            _name = new CustomerModificationProperty<string>(
                GetName(customerForEdit, isNotNewCustomer, name1Modification), isNotNewCustomer ? GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCanModifyName) : Users.SecurityPermissionAccessLevel.Allow,
                name1Modification,
                isNotNewCustomer);


            // Name2 through VatCode share one pattern: fetch the customer-level modification,
            // resolve the shown value with its Get helper, and let GetPermissionAccessLevel pick
            // the create or modify permission by whether _customer is null. Example: a new
            // customer with no Name2 change shows String.Empty and is checked against
            // ApmCustomerCreationCanCreateName2.
            BlCustomers.CustomerModification name2Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Name2);
            _name2 = new CustomerModificationProperty<string>(
                GetName2(customerForEdit, isNotNewCustomer, name2Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateName2, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyName2),
                name2Modification,
                isNotNewCustomer);


            BlCustomers.CustomerModification name3Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Name3);
            _name3 = new CustomerModificationProperty<string>(
                GetName3(customerForEdit, isNotNewCustomer, name3Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateName3, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyName3),

                name3Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification name4Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Name4);
            _name4 = new CustomerModificationProperty<string>(
                GetName4(customerForEdit, isNotNewCustomer, name4Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateName4, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyName4),

                name4Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification address1Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Address);
            _address = new CustomerModificationProperty<String>(
                GetAddress1(customerForEdit, isNotNewCustomer, address1Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateAddress1, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyAddress1),
                address1Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification address2Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Address2);
            _address2 = new CustomerModificationProperty<String>(
                GetAddress2(customerForEdit, isNotNewCustomer, address2Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateAddress2, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyAddress2),
                address2Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification cityModification = GetCustomerModificationRequest(BlCustomers.CustomerField.City);
            _city = new CustomerModificationProperty<String>(
                GetCity(customerForEdit, isNotNewCustomer, cityModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCity, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCity),
                cityModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification zipModification = GetCustomerModificationRequest(BlCustomers.CustomerField.Zip);
            _zip = new CustomerModificationProperty<String>(
                GetZip(customerForEdit, isNotNewCustomer, zipModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateZip, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyZip),

                zipModification,
                isNotNewCustomer);

            // District is resolved by GetDistinct and checked against the CanCreateDistinct and
            // CanModifyDistinct permissions.
            BlCustomers.CustomerModification districModification = GetCustomerModificationRequest(BlCustomers.CustomerField.District);
            _district = new CustomerModificationProperty<String>(
                GetDistinct(customerForEdit, isNotNewCustomer, districModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateDistinct, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyDistinct),
                districModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification countryModification = GetCustomerModificationRequest(BlCustomers.CustomerField.Country);
            _country = new CustomerModificationProperty<String>(
                GetCountry(customerForEdit, isNotNewCustomer, countryModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCountry, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCountry),
                countryModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification stateModification = GetCustomerModificationRequest(BlCustomers.CustomerField.State);
            _state = new CustomerModificationProperty<String>(
                GetState(customerForEdit, isNotNewCustomer, stateModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateState, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyState),
                stateModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification phoneModification = GetCustomerModificationRequest(BlCustomers.CustomerField.Phone);
            _phone = new CustomerModificationProperty<String>(
                GetPhone(customerForEdit, isNotNewCustomer, phoneModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreatePhone, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyPhone),
                phoneModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification mobileModification = GetCustomerModificationRequest(BlCustomers.CustomerField.MobilePhone);
            _mobile = new CustomerModificationProperty<String>(
                GetMobile(customerForEdit, isNotNewCustomer, mobileModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateMobile, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyMobile),
                mobileModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification faxModification = GetCustomerModificationRequest(BlCustomers.CustomerField.Fax);
            _fax = new CustomerModificationProperty<String>(
                GetFax(customerForEdit, isNotNewCustomer, faxModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateFax, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyFax),
                faxModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification emailModification = GetCustomerModificationRequest(BlCustomers.CustomerField.Email);
            _email = new CustomerModificationProperty<String>(
                GetEmail(customerForEdit, isNotNewCustomer, emailModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateEmail, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyEmail),
                emailModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification webPageModification = GetCustomerModificationRequest(BlCustomers.CustomerField.WebPage);
            _webPage = new CustomerModificationProperty<String>(
                GetWebPage(customerForEdit, isNotNewCustomer, webPageModification), GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateWebPage, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyWebPage),
                webPageModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification euRegCodeModification = GetCustomerModificationRequest(BlCustomers.CustomerField.EURegCode);
            _euRegistrationCode = new CustomerModificationProperty<string>(
                GetEuRegCode(customerForEdit, isNotNewCustomer, euRegCodeModification),
                   GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateEuRegistrationCode, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyEuRegistationCode),
                euRegCodeModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification regCodeModification = GetCustomerModificationRequest(BlCustomers.CustomerField.RegCode);
            _registrationCode = new CustomerModificationProperty<string>(
                GetRegCode(customerForEdit, isNotNewCustomer, regCodeModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateRegistrationCode, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyRegistationCode),
                regCodeModification,
                isNotNewCustomer);

            // The Id field is guarded by the CanCreateNumber and CanModifyNumber permissions.
            BlCustomers.CustomerModification idModification = GetCustomerModificationRequest(BlCustomers.CustomerField.Id);
            _id = new CustomerModificationProperty<string>(
                GetId(customerForEdit, isNotNewCustomer, idModification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateNumber, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyNumber),
                idModification,
                isNotNewCustomer);

            BlCustomers.CustomerModification textField1Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.TextiField1);
            _textField = new CustomerModificationProperty<string>(
                GetTextField1(customerForEdit, isNotNewCustomer, textField1Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateTextField1, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyTextField1),
                textField1Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification textField2Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.TextiField2);
            _textField2 = new CustomerModificationProperty<string>(
                GetTextField2(customerForEdit, isNotNewCustomer, textField2Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateTextField2, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyTextField2),
                textField2Modification,
                isNotNewCustomer);

            // Integer and decimal fields use nullable types, so the absence of a value stays null
            // instead of becoming zero.
            BlCustomers.CustomerModification integerField1Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.IntegerField1);
            _integerField = new CustomerModificationProperty<Int32?>(
                GetIntegerField1(customerForEdit, isNotNewCustomer, integerField1Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateIntegerField1, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyIntegerField1),
                integerField1Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification integerField2Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.IntegerField2);
            _integerField2 = new CustomerModificationProperty<Int32?>(
                GetIntegerField2(customerForEdit, isNotNewCustomer, integerField2Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateIntegerField2, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyIntegerField2),
                integerField2Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification decimalField1Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.DecimalField1);
            _decimalField = new CustomerModificationProperty<Decimal?>(
                GetDecimalField1(customerForEdit, isNotNewCustomer, decimalField1Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateDecimalField1, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyDecimalField1),
                decimalField1Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification decimalField2Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.DecimalField2);
            _decimalField2 = new CustomerModificationProperty<Decimal?>(
                GetDecimalField2(customerForEdit, isNotNewCustomer, decimalField2Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateDecimalField2, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyDecimalField2),
                decimalField2Modification,
                isNotNewCustomer);

            BlCustomers.CustomerModification vatCodeField2Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.VatCode);
            _vatCode = new CustomerModificationProperty<String>(
                GetVatCode(customerForEdit, isNotNewCustomer, vatCodeField2Modification),
                GetPermissionAccessLevel(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateVatCode, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyVatCode),
                vatCodeField2Modification,
                isNotNewCustomer);
        }

        /// <summary>
        /// Internal access to the wrapped BL request; Equals reads it on both sides.
        /// </summary>
        internal BlCustomers.CustomerModificationRequest BlCustomerModificationRequest
        {
            get { return _customerModificationRequest; }
        }
        /// <summary>
        /// Filled by the first GetAvailableSalesTeamsAsync call and null until then.
        /// </summary>
        protected List<SalesTeams.SalesTeam> AvailableSalesTeams { get; set; }
        /// <summary>
        /// Virtual so that a derived request type can report its own kind; this class reports
        /// CustomerModificationRequest.
        /// </summary>
        public virtual CustomerModificationRequestType RequestType
        {
            get { return CustomerModificationRequestType.CustomerModificationRequest; }
        }
        /// <summary>
        /// The date and status properties read the BL request on every access instead of copying
        /// values at construction.
        /// </summary>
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

        /// <summary>
        /// Converted from the BL status by its underlying numeric value, so the two enums must keep
        /// matching values.
        /// </summary>
        public CustomerApprovalStatus ApprovalStatus
        {
            get
            {
                return (CustomerApprovalStatus)_customerModificationRequest.ApprovalStatus;
            }
        }

        /// <summary>
        /// Same numeric conversion as ApprovalStatus, reading the BL property named
        /// ApprovaProcessinglStatus.
        /// </summary>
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

        /// <summary>
        /// Each field property returns the single instance built in the constructor; it is never
        /// rebuilt from the BL request afterwards.
        /// </summary>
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
        /// Codelist properties are protected and return null until the matching
        /// GetCodelistNValueAsync has run, so derived code must await that method before reading
        /// them.
        /// </summary>
        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist1
        {
            get { return _codelist1; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist2
        {
            get { return _codelist2; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist3
        {
            get { return _codelist3; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist4
        {
            get { return _codelist4; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist5
        {
            get { return _codelist5; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist6
        {
            get { return _codelist6; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist7
        {
            get { return _codelist7; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist8
        {
            get { return _codelist8; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist9
        {
            get { return _codelist9; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist10
        {
            get { return _codelist10; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist11
        {
            get { return _codelist11; }
        }

        protected CustomerModificationProperty<Codelists.CodelistItem> Codelist12
        {
            get { return _codelist12; }
        }

        /// <summary>
        /// The setter replaces the whole list; GetAssignedSalesTeamsAsync wraps whichever list is
        /// current at call time.
        /// </summary>
        protected List<SalesTeams.SalesTeam> CurrentlyAssignedSalesTeams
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
        /// Exposes the live cache, not a copy, so derived code sees entries added by GetSTDataAsync
        /// and the same dictionary they are added to.
        /// </summary>
        protected Dictionary<SalesTeams.SalesTeam, CustomerModificationSTData> STDataDictionary
        {
            get
            {
                return _stDataDictionary;
            }
        }

        /// <summary>
        /// Replacing this list does not touch the current list or the cached team data.
        /// </summary>
        protected List<SalesTeams.SalesTeam> InitiallyAssignedSalesTeams
        {
            get { return _initiallyAssignedSalesTeams; }
            set { _initiallyAssignedSalesTeams = value; }
        }

        /// <summary>
        /// Replacing the per-team dictionaries affects only teams not yet cached in
        /// _stDataDictionary; cached entries keep the data they were created from until
        /// ClearAllSalesTeamData empties the cache.
        /// </summary>
        protected Dictionary<Int32, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>> SalesTeamCustomerModificationsFieldDictionary
        {
            get { return _salesTeamCustomerModificationsFieldDictionary; }
            set { _salesTeamCustomerModificationsFieldDictionary = value; }
        }

        protected Dictionary<Int32, Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>> SalesTeamCustomerModificationsClassificationFieldDictionary
        {
            get { return _salesTeamCustomerModificationsClassificationFieldDictionary; }
            set { _salesTeamCustomerModificationsClassificationFieldDictionary = value; }

        }

        /// <summary>
        /// Builds the Codelist1 property on the first call and caches it. The shown value is the
        /// customer's stored item, replaced by the pending modification's new value when one
        /// exists; for a new customer it starts from null. The access level comes from the create
        /// or modify permission depending on whether the customer is null.
        /// </summary>
        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist1ValueAsync()
        {
            if (_codelist1 == null)
            {
                BlCustomers.CustomerModification codelist1Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist1);
                // An existing customer's stored item needs an async lookup, which is why codelists
                // are built here and not in the constructor.
                Codelists.CodelistItem codelist1 = _customer == null ? null : await _customer.GetCodelist1ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist1, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist1);
                // The permission task is awaited here and again where its result is passed on;
                // awaiting a completed task just returns its result.
                await Task.WhenAll(security);
                // The last argument plays the role isNotNewCustomer plays in the constructor.
                _codelist1 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist1, codelist1Modification), await security, codelist1Modification, _customer != null);
            }
            // Later calls skip the block and return the cached property, even if the BL request's
            // modifications have changed since.
            return _codelist1;
        }

        /// <summary>
        /// Same steps as GetCodelist1ValueAsync, using the Codelist2 field and its own create and
        /// modify permissions; Codelist3 to Codelist12 repeat them as well.
        /// </summary>
        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist2ValueAsync()
        {
            if (_codelist2 == null)
            {
                BlCustomers.CustomerModification codelist2Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist2);
                Codelists.CodelistItem codelist2 = _customer == null ? null : await _customer.GetCodelist2ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist2, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist2);
                await Task.WhenAll(security);
                _codelist2 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist2, codelist2Modification), await security, codelist2Modification, _customer != null);
            }
            return _codelist2;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist3ValueAsync()
        {
            if (_codelist3 == null)
            {
                BlCustomers.CustomerModification codelist3Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist3);
                Codelists.CodelistItem codelist3 = _customer == null ? null : await _customer.GetCodelist3ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist3, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist3);
                await Task.WhenAll(security);
                _codelist3 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist3, codelist3Modification), await security, codelist3Modification, _customer != null);
            }
            return _codelist3;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist4ValueAsync()
        {
            if (_codelist4 == null)
            {
                BlCustomers.CustomerModification codelist4Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist4);
                Codelists.CodelistItem codelist4 = _customer == null ? null : await _customer.GetCodelist4ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist4, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist4);
                await Task.WhenAll(security);
                _codelist4 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist4, codelist4Modification), await security, codelist4Modification, _customer != null);
            }
            return _codelist4;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist5ValueAsync()
        {
            if (_codelist5 == null)
            {
                BlCustomers.CustomerModification codelist5Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist5);
                Codelists.CodelistItem codelist5 = _customer == null ? null : await _customer.GetCodelist5ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist5, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist5);
                await Task.WhenAll(security);
                _codelist5 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist5, codelist5Modification), await security, codelist5Modification, _customer != null);
            }
            return _codelist5;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist6ValueAsync()
        {
            if (_codelist6 == null)
            {
                BlCustomers.CustomerModification codelist6Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist6);
                Codelists.CodelistItem codelist6 = _customer == null ? null : await _customer.GetCodelist6ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist6, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist6);
                await Task.WhenAll(security);
                _codelist6 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist6, codelist6Modification), await security, codelist6Modification, _customer != null);
            }
            return _codelist6;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist7ValueAsync()
        {
            if (_codelist7 == null)
            {
                BlCustomers.CustomerModification codelist7Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist7);
                Codelists.CodelistItem codelist7 = _customer == null ? null : await _customer.GetCodelist7ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist7, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist7);
                await Task.WhenAll(security);
                _codelist7 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist7, codelist7Modification), await security, codelist7Modification, _customer != null);
            }
            return _codelist7;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist8ValueAsync()
        {
            if (_codelist8 == null)
            {
                BlCustomers.CustomerModification codelist8Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist8);
                Codelists.CodelistItem codelist8 = _customer == null ? null : await _customer.GetCodelist8ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist8, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist8);
                await Task.WhenAll(security);
                _codelist8 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist8, codelist8Modification), await security, codelist8Modification, _customer != null);
            }
            return _codelist8;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist9ValueAsync()
        {
            if (_codelist9 == null)
            {
                BlCustomers.CustomerModification codelist9Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist9);
                Codelists.CodelistItem codelist9 = _customer == null ? null : await _customer.GetCodelist9ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist9, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist9);
                await Task.WhenAll(security);
                _codelist9 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist9, codelist9Modification), await security, codelist9Modification, _customer != null);
            }
            return _codelist9;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist10ValueAsync()
        {
            if (_codelist10 == null)
            {
                BlCustomers.CustomerModification codelist10Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist10);
                Codelists.CodelistItem codelist10 = _customer == null ? null : await _customer.GetCodelist10ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist10, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist10);
                await Task.WhenAll(security);
                _codelist10 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist10, codelist10Modification), await security, codelist10Modification, _customer != null);
            }
            return _codelist10;
        }

        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist11ValueAsync()
        {
            if (_codelist11 == null)
            {
                BlCustomers.CustomerModification codelist11Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist11);
                Codelists.CodelistItem codelist11 = _customer == null ? null : await _customer.GetCodelist11ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist11, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist11);
                await Task.WhenAll(security);
                _codelist11 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist11, codelist11Modification), await security, codelist11Modification, _customer != null);
            }
            return _codelist11;
        }

        /// <summary>
        /// Last of the twelve codelist getters; Codelist12 is checked against
        /// ApmCustomerCreationCanCreateCodelist12 or ApmCustomerCreationCanModifyCodelist12.
        /// </summary>
        public async Task<CustomerModificationProperty<Codelists.CodelistItem>> GetCodelist12ValueAsync()
        {
            if (_codelist12 == null)
            {
                BlCustomers.CustomerModification codelist12Modification = GetCustomerModificationRequest(BlCustomers.CustomerField.Codelist12);
                Codelists.CodelistItem codelist12 = _customer == null ? null : await _customer.GetCodelist12ValueAsync();
                Task<Users.SecurityPermissionAccessLevel> security = GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateCodelist12, Bl.Users.SecurityPermissionId.ApmCustomerCreationCanModifyCodelist12);
                await Task.WhenAll(security);
                _codelist12 = new CustomerModificationProperty<Codelists.CodelistItem>(GetCodelist(codelist12, codelist12Modification), await security, codelist12Modification, _customer != null);
            }
            return _codelist12;
        }

        /// <summary>
        /// Returns a read-only form answer built from the BL request's answer and its form
        /// definition, or null when the request carries none. The result is loaded once and
        /// returned from the field afterwards.
        /// </summary>
        public virtual async Task<Forms.FormAnswer> GetFormAnswerAsync()
        {
            if (!_isAnswerLoaded)
            {
                // The BL form answer and its definition are read on the custom scheduler, like the
                // other BL reads in this class.
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    if (_customerModificationRequest.FormAnswer != null)
                    {
                        _formAnswer = new Forms.ReadOnlyFormAnswer(_customerModificationRequest.FormAnswer, new Forms.FormDefinition(_customerModificationRequest.FormAnswer.FormDefinition));
                    }
                });
                // Set only after the scheduled work finishes, so if that work throws the flag
                // stays false and the next call tries again.
                _isAnswerLoaded = true;
            }
            return _formAnswer;
        }

        /// <summary>
        /// Returns the per-team data for one sales team, creating it on the first request for that
        /// team and caching it in _stDataDictionary. The team's pending field and classification
        /// changes are looked up by SalesTeamInternalId and handed, together with the permissions
        /// and the customer's own team data, to CustomerModificationSTData.Create.
        /// </summary>
        public async Task<CustomerModificationSTData> GetSTDataAsync(Ixritec.ApplicationLayer.SalesTeams.SalesTeam salesTeam)
        {
            // Waits on the shared semaphore, so only one GetSTDataAsync runs at a time across all
            // instances.
            await _locker.WaitAsync();
            try
            {
                // A team with no pending changes gets an empty dictionary rather than null, so
                // CustomerModificationSTData.Create always receives a dictionary.
                var salesTeamCustomerModificationsFieldDictionary = new Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>();
                if (_salesTeamCustomerModificationsFieldDictionary.ContainsKey(salesTeam.BlSalesTeam.SalesTeamInternalId))
                {
                    salesTeamCustomerModificationsFieldDictionary = _salesTeamCustomerModificationsFieldDictionary[salesTeam.BlSalesTeam.SalesTeamInternalId];
                }
                var customerModificationsClassificationDictionary = new Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>();
                if (_salesTeamCustomerModificationsClassificationFieldDictionary.ContainsKey(salesTeam.BlSalesTeam.SalesTeamInternalId))
                {
                    customerModificationsClassificationDictionary = _salesTeamCustomerModificationsClassificationFieldDictionary[salesTeam.BlSalesTeam.SalesTeamInternalId];
                }
                // Only the first call for a team builds data; the two lookups above still run on
                // every call.
                if (_stDataDictionary.ContainsKey(salesTeam) == false)
                {
                    CustomerModificationSTData customerModificationSTData = null;
                    if (_customer != null)
                    {
                        // The customer's own team data is fetched while the semaphore is held;
                        // SemaphoreSlim is not reentrant, so nothing awaited here may call
                        // GetSTDataAsync again or it waits forever.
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
                            // A new customer has no stored team data, so null is passed in its
                            // place.
                            customerModificationSTData = CustomerModificationSTData.Create(_permissions, salesTeam.BlSalesTeam, salesTeamCustomerModificationsFieldDictionary, customerModificationsClassificationDictionary, null);
                        });
                    }
                    // No duplicate key can arise here, because the check and the insert both
                    // happen while the semaphore is held.
                    _stDataDictionary.Add(salesTeam, customerModificationSTData);
                }
                return _stDataDictionary[salesTeam];
            }
            finally
            {
                // Released in finally so that a failing lookup or creation does not leave the
                // semaphore held and block every later call on any instance.
                _locker.Release();
            }
        }

        /// <summary>
        /// Loads the current user's own sales teams once into AvailableSalesTeams; each call
        /// returns a new presenter over that cached list.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<SalesTeams.SalesTeam>> GetAvailableSalesTeamsAsync()
        {
            if (AvailableSalesTeams == null)
            {
                var salesTeams = await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync();
                AvailableSalesTeams = salesTeams.ToList();
            }
            return new Core.Presenters.CollectionPresenter<SalesTeams.SalesTeam>(AvailableSalesTeams);
        }

        /// <summary>
        /// Wraps the current assigned list and reads no BL data, so it needs no scheduler.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<SalesTeams.SalesTeam>> GetAssignedSalesTeamsAsync()
        {
            return new Core.Presenters.CollectionPresenter<SalesTeams.SalesTeam>(_currentlyAssignedSalesTeams);
        }

        /// <summary>
        /// Builds a flat list of application-layer modifications: every field modification first,
        /// wrapped according to its Type, then every sales team assignment. All BL reads happen
        /// inside one scheduled action.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<CustomerModification>> GetModificationsAsync()
        {
            List<CustomerModification> resultCollection = new List<CustomerModification>();
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var customerModificationCollection = _customerModificationRequest.Modifications;
                // LoadItems is called before enumerating, here and in Create, so the BL collection
                // is populated before the loop runs.
                customerModificationCollection.LoadItems();

                foreach (BlCustomers.CustomerModification customerModification in customerModificationCollection)
                {
                    // Type selects both the wrapper and the cast; a modification whose Type
                    // matches none of the five branches is left out of the result.
                    if (customerModification.Type == BlCustomers.CustomerFieldType.Codelist)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeCodelist((BlCustomers.CustomerModificationOfTypeCodelist)customerModification));
                    }
                    else if (customerModification.Type == BlCustomers.CustomerFieldType.Decimal)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeDecimal((BlCustomers.CustomerModificationOfTypeDecimal)customerModification));
                    }
                    else if (customerModification.Type == BlCustomers.CustomerFieldType.Integer)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeInteger((BlCustomers.CustomerModificationOfTypeInteger)customerModification));
                    }
                    else if (customerModification.Type == BlCustomers.CustomerFieldType.Text)
                    {
                        resultCollection.Add(new CustomerModificationOfTypeText((BlCustomers.CustomerModificationOfTypeText)customerModification));
                    }
                    else if (customerModification.Type == BlCustomers.CustomerFieldType.ClassificationNode)
                    {
                        // Classification node changes, which Create files per team, appear here in
                        // the same flat list as the other field changes.
                        resultCollection.Add(new CustomerModificationOfTypeClassificationNode((BlCustomers.CustomerModificationOfTypeClassificationNode)customerModification));
                    }
                }

                var salesTeamAssignmentCollection = _customerModificationRequest.CustomerToSalesTeamAssignments;
                // When the assignment collection is null it is skipped, and the result then holds
                // field modifications only.
                if (salesTeamAssignmentCollection != null)
                {
                    salesTeamAssignmentCollection.LoadItems();

                    foreach (var salesTeamModification in salesTeamAssignmentCollection)
                    {
                        resultCollection.Add(new CustomerToSalesTeamAssignment(salesTeamModification));
                    }
                }
            });
            // resultCollection is filled inside the scheduled action and read only after that
            // action has been awaited.
            return new Core.Presenters.CollectionPresenter<CustomerModification>(resultCollection);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a CustomerModificationRequest.
        /// Otherwise two wrappers are equal if they are the same object or, when both have BL
        /// requests, if those requests share an internal id.
        /// </summary>
        public override bool Equals(object obj)
        {
            Boolean isEqual = false;
            var comparedObject = obj as CustomerModificationRequest;
            if (comparedObject != null)
            {
                // Object equality, which is reference identity, decides the result for wrappers
                // that lack a BL request.
                isEqual = base.Equals(obj);
                if (BlCustomerModificationRequest != null && comparedObject.BlCustomerModificationRequest != null)
                {
                    var currentId = BlCustomerModificationRequest.CustomerModificationRequestInternalId;
                    var comparedId = comparedObject.BlCustomerModificationRequest.CustomerModificationRequestInternalId;
                    // When both BL requests exist, the ids override the reference check. Example:
                    // two wrappers built by separate Create calls for requests with the same
                    // internal id compare equal.
                    isEqual = (currentId == comparedId);
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Returns true as soon as any one of 21 permissions is editable: signatures, flagging,
        /// latitude, longitude, GPS validation, visiting cards, customer survey, images, addresses,
        /// then Codelist1 to Codelist12. All of them must be non-editable for false.
        /// </summary>
        public async Task<Boolean> CanCreateSTDataAsync()
        {
            // Uses the single-permission lookup, so the same permissions apply for new and
            // existing customers.
            var access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCaptureSignatures);
            Boolean canCreate = IsEditable(access);
            // Each later step runs only while canCreate is still false, so the first editable
            // permission ends the checks; when none is editable all 21 scheduler round trips
            // happen.
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanBeFlagged);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanChangeLatitude);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanChangeLongitude);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanValidateGpsData);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanAttachVisitingCards);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanConductCustomerSurvey);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanCreateImages);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateAddresses);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist1);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist2);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist3);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist4);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist5);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist6);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist7);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist8);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist9);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist10);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist11);
                canCreate = IsEditable(access);
            }
            if (canCreate == false)
            {
                access = await GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId.ApmCustomerCreationCanUpdateAndCreateCodelist12);
                canCreate = IsEditable(access);
            }
            return canCreate;
        }

        /// <summary>
        /// Treats Allow and AllowWithApproval as editable; every other level, including Deny, is
        /// not.
        /// </summary>
        protected Boolean IsEditable(Users.SecurityPermissionAccessLevel accessLevel)
        {
            return accessLevel == Users.SecurityPermissionAccessLevel.Allow || accessLevel == Users.SecurityPermissionAccessLevel.AllowWithApproval;
        }

        /// <summary>
        /// Drops every cached team data entry, so the next GetSTDataAsync for any team rebuilds it
        /// from the current per-team dictionaries; the sales team lists are left untouched.
        /// </summary>
        protected void ClearAllSalesTeamData()
        {
            _stDataDictionary = new Dictionary<SalesTeams.SalesTeam, CustomerModificationSTData>();
        }

        #region Factory

        /// <summary>
        /// Builds the wrapper for a BL request, and the draft subclass when the request is a draft.
        /// Unlike the instance methods it reads BL collections without
        /// CustomTaskScheduler.Schedule, so callers run it inside a scheduled block, as its
        /// attribute marks. A null customer means a new customer with no sales teams of its own.
        /// </summary>
        [CoreAttributes.SchedulerInvocationRequired]
        internal static CustomerModificationRequest Create(Customer customer, Bl.Users.SecurityPermissionCollection permissions, BlCustomers.CustomerModificationRequest customerModificationRequest)
        {

            // The customer's own teams seed the team list; for a new customer it starts empty.
            var blSalesTeams = customer != null ? customer.GetAllBlSalesTeams() : new List<Bl.SalesTeams.SalesTeam>();

            Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> customerModificationsFieldDictionary = new Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>();

            Dictionary<Int32, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>> salesTeamCustomerModificationsFieldDictionary =
                new Dictionary<Int32, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>>();

            Dictionary<Int32, Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>> salesTeamCustomerModificationsClassificationFieldDictionary = new Dictionary<Int32, Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>>();

            var customerModificationCollection = customerModificationRequest.Modifications;
            // ToDictionary throws if two of the customer's teams share a SalesTeamInternalId.
            Dictionary<Int32, SalesTeams.SalesTeam> salesTeamDictionary = blSalesTeams.ToDictionary(x => x.SalesTeamInternalId, x => new SalesTeams.SalesTeam(x));
            customerModificationCollection.LoadItems();
            foreach (BlCustomers.CustomerModification customerModification in customerModificationCollection)
            {
                // Modifications tied to a team go into the per-team dictionaries; those with no
                // team go into the customer-level dictionary that feeds the constructor's field
                // properties.
                if (customerModification.SalesTeam != null)
                {
                    // STClassificationNode changes are cast to the classification type and keyed
                    // by classification id, so one team can hold several of them side by side.
                    if (customerModification.ModifiedField == BlCustomers.CustomerField.STClassificationNode)
                    {
                        BlCustomers.CustomerModificationOfTypeClassificationNode customerModificationOfTypeClassification = (BlCustomers.CustomerModificationOfTypeClassificationNode)customerModification;
                        //Create classification dictionary
                        if (salesTeamCustomerModificationsClassificationFieldDictionary.ContainsKey(customerModification.SalesTeam.SalesTeamInternalId))
                        {
                            // Dictionary.Add throws if the same team has two changes for the same
                            // classification.
                            salesTeamCustomerModificationsClassificationFieldDictionary[customerModification.SalesTeam.SalesTeamInternalId].Add(customerModificationOfTypeClassification.Classification.ClassificationInternalId, customerModificationOfTypeClassification);
                        }
                        else
                        {
                            var classificationDictionaryData = new Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>();
                            classificationDictionaryData.Add(customerModificationOfTypeClassification.Classification.ClassificationInternalId, customerModificationOfTypeClassification);
                            salesTeamCustomerModificationsClassificationFieldDictionary.Add(customerModification.SalesTeam.SalesTeamInternalId, classificationDictionaryData);
                        }
                    }
                    else
                    {
                        if (salesTeamCustomerModificationsFieldDictionary.ContainsKey(customerModification.SalesTeam.SalesTeamInternalId))
                        {
                            // Dictionary.Add throws if the same team has two changes for the same
                            // field.
                            salesTeamCustomerModificationsFieldDictionary[customerModification.SalesTeam.SalesTeamInternalId].Add(customerModification.ModifiedField, customerModification);
                        }
                        else
                        {
                            Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> initDictionary = new Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>();
                            initDictionary.Add(customerModification.ModifiedField, customerModification);
                            salesTeamCustomerModificationsFieldDictionary.Add(customerModification.SalesTeam.SalesTeamInternalId, initDictionary);
                        }
                    }

                    // A team named only by a modification is added to the team list, so it is
                    // treated as assigned. Example: with customer teams 5 and 7 and a change for
                    // team 9, the initial list holds three teams.
                    if (salesTeamDictionary.ContainsKey(customerModification.SalesTeam.SalesTeamInternalId) == false)
                    {
                        salesTeamDictionary.Add(customerModification.SalesTeam.SalesTeamInternalId, new SalesTeams.SalesTeam(customerModification.SalesTeam));
                    }
                }
                else
                {
                    // Dictionary.Add throws if two customer-level changes target the same field.
                    customerModificationsFieldDictionary.Add(customerModification.ModifiedField, customerModification);
                }
            }

            // Assignments only add teams to the list and leave the modification dictionaries
            // unchanged; an assignment with no SalesTeam is skipped.
            var salesTeamAssignmentCollection = customerModificationRequest.CustomerToSalesTeamAssignments;
            salesTeamAssignmentCollection.LoadItems();
            foreach (var salesTeamModification in salesTeamAssignmentCollection)
            {
                if (salesTeamModification.SalesTeam != null && salesTeamDictionary.ContainsKey(salesTeamModification.SalesTeam.SalesTeamInternalId) == false)
                {
                    salesTeamDictionary.Add(salesTeamModification.SalesTeam.SalesTeamInternalId, new SalesTeams.SalesTeam(salesTeamModification.SalesTeam));
                }
            }

            // A draft BL request yields the draft subclass with the same arguments; any other
            // request yields this class.
            if (customerModificationRequest is BlCustomers.CustomerModificationRequestDraft)
            {
                return new CustomerModificationRequestDraft(customer, salesTeamDictionary.Values.ToList(), permissions, customerModificationRequest, customerModificationsFieldDictionary, salesTeamCustomerModificationsFieldDictionary, salesTeamCustomerModificationsClassificationFieldDictionary);
            }
            return new CustomerModificationRequest(customer, salesTeamDictionary.Values.ToList(), permissions, customerModificationRequest, customerModificationsFieldDictionary, salesTeamCustomerModificationsFieldDictionary, salesTeamCustomerModificationsClassificationFieldDictionary);
        }

        /// <summary>
        /// Returns the issuing user wrapped for the application layer, or null when the BL request
        /// has no issuer.
        /// </summary>
        public async Task<Users.User> GetIssuedByAsync()
        {
            Users.User result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                Bl.Users.User user = _customerModificationRequest.IssuedBy;
                if (user != null)
                {
                    result = new Users.User(user);
                }
            });
            return result;
        }

        /// <summary>
        /// Returns the approving user wrapped for the application layer, or null when the request
        /// has not been approved by anyone.
        /// </summary>
        public async Task<Users.User> GetApprovedByAsync()
        {
            Users.User result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                Bl.Users.User user = _customerModificationRequest.ApprovedBy;
                if (user != null)
                {
                    result = new Users.User(user);
                }
            });
            return result;
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Runs the synchronous lookup on the custom scheduler; Deny is the starting value and is
        /// replaced by the lookup's result.
        /// </summary>
        protected async Task<Users.SecurityPermissionAccessLevel> GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId createPermission, Bl.Users.SecurityPermissionId changePermission)
        {
            Users.SecurityPermissionAccessLevel result = Users.SecurityPermissionAccessLevel.Deny;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = GetPermissionAccessLevel(createPermission, changePermission);
            });
            return result;
        }

        /// <summary>
        /// Scheduler wrapper for the single-permission lookup, used by CanCreateSTDataAsync.
        /// </summary>
        protected async Task<Users.SecurityPermissionAccessLevel> GetPermissionAccessLevelAsync(Bl.Users.SecurityPermissionId permission)
        {
            Users.SecurityPermissionAccessLevel result = Users.SecurityPermissionAccessLevel.Deny;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = GetPermissionAccessLevel(permission);
            });
            return result;
        }

        /// <summary>
        /// Picks the create permission for a new customer and the change permission for an existing
        /// one, then reads its access level. Deny is returned when there is no permission set or
        /// the chosen permission is absent from it.
        /// </summary>
        protected Users.SecurityPermissionAccessLevel GetPermissionAccessLevel(Bl.Users.SecurityPermissionId createPermission, Bl.Users.SecurityPermissionId changePermission)
        {
            Users.SecurityPermissionAccessLevel result = Users.SecurityPermissionAccessLevel.Deny;
            if (_permissions != null)
            {
                // Example: for a new customer, the City lookup asks for
                // ApmCustomerCreationCanCreateCity; once a customer exists it asks for
                // ApmCustomerCreationCanModifyCity.
                Bl.Users.SecurityPermission permission = _permissions.GetSecurityPermission(_customer == null ? createPermission : changePermission);
                if (permission != null)
                {
                    // The BL access level is converted by its numeric value, so the BL and
                    // application-layer enums must keep matching values.
                    result = (Users.SecurityPermissionAccessLevel)permission.AccessLevel;
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup with one permission regardless of whether the customer is new; missing
        /// permissions yield Deny.
        /// </summary>
        protected Users.SecurityPermissionAccessLevel GetPermissionAccessLevel(Bl.Users.SecurityPermissionId permission)
        {
            Users.SecurityPermissionAccessLevel result = Users.SecurityPermissionAccessLevel.Deny;
            if (_permissions != null)
            {
                Bl.Users.SecurityPermission securityPermission = _permissions.GetSecurityPermission(permission);
                if (securityPermission != null)
                {
                    result = (Users.SecurityPermissionAccessLevel)securityPermission.AccessLevel;
                }
            }
            return result;
        }

        #endregion

        #region BL to AL transformation

        /// <summary>
        /// Returns the customer-level modification for a field, or null when there is none;
        /// per-team modifications are never returned here.
        /// </summary>
        private BlCustomers.CustomerModification GetCustomerModificationRequest(BlCustomers.CustomerField field)
        {
            BlCustomers.CustomerModification result = null;
            if (_customerModificationsFieldDictionary.ContainsKey(field))
            {
                result = _customerModificationsFieldDictionary[field];
            }
            return result;
        }
        /// <summary>
        /// Each resolver follows one precedence: a pending modification's new value wins, then the
        /// existing customer's stored value, then the type default. A modification whose new value
        /// is null yields null, not an empty string.
        /// </summary>
        private static String GetNote(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                // The cast throws if the modification for this field is not a text modification.
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Note;
            }
            return result;
        }

        private static String GetName(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name;
            }
            return result;
        }

        private static String GetName2(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name2;
            }
            return result;
        }

        private static String GetName3(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name3;
            }
            return result;
        }

        private static String GetName4(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Name4;
            }
            return result;
        }

        private static String GetAddress1(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Address1;
            }
            return result;
        }

        private static String GetAddress2(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Address2;
            }
            return result;
        }

        private static String GetCity(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.City;
            }
            return result;
        }

        private static String GetZip(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Zip;
            }
            return result;
        }

        /// <summary>
        /// Resolves the District field from the modification or the customer's District value.
        /// </summary>
        private static String GetDistinct(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.District;
            }
            return result;
        }

        private static String GetCountry(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Country;
            }
            return result;
        }

        private static String GetState(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.State;
            }
            return result;
        }

        private static String GetPhone(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Phone;
            }
            return result;
        }

        private static String GetMobile(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Mobile;
            }
            return result;
        }

        private static String GetFax(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Fax;
            }
            return result;
        }

        private static String GetEmail(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Email;
            }
            return result;
        }

        private static String GetWebPage(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                // Falls back to the customer's Webpage property.
                result = customerForEdit.Webpage;
            }
            return result;
        }

        private static String GetEuRegCode(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.EuRegistrationCode;
            }
            return result;
        }

        private static String GetRegCode(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.RegistrationCode;
            }
            return result;
        }

        /// <summary>
        /// Falls back to the customer's Id, the value the Number permissions guard.
        /// </summary>
        private static String GetId(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.Id;
            }
            return result;
        }

        private static String GetTextField1(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.TextField1;
            }
            return result;
        }

        private static String GetTextField2(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.TextField2;
            }
            return result;
        }

        /// <summary>
        /// Integer resolvers start from null, so a new customer without a change shows no value;
        /// the cast requires an integer-type modification.
        /// </summary>
        private static Int32? GetIntegerField1(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            Int32? result = null;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeInteger)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.IntegerField1;
            }
            return result;
        }

        private static Int32? GetIntegerField2(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            Int32? result = null;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeInteger)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.IntegerField2;
            }
            return result;
        }

        /// <summary>
        /// Decimal resolvers behave like the integer ones but require a decimal-type modification.
        /// </summary>
        private static Decimal? GetDecimalField1(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            Decimal? result = null;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeDecimal)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.DecimalField1;
            }
            return result;
        }

        private static Decimal? GetDecimalField2(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            Decimal? result = null;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeDecimal)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.DecimalField2;
            }
            return result;
        }

        /// <summary>
        /// Text resolver for the VAT code, with String.Empty as its default.
        /// </summary>
        private static String GetVatCode(Customer customerForEdit, Boolean customerNotNull, BlCustomers.CustomerModification request)
        {
            String result = String.Empty;
            if (request != null)
            {
                result = ((BlCustomers.CustomerModificationOfTypeText)request).NewValue;
            }
            else if (customerNotNull)
            {
                result = customerForEdit.VatCode;
            }
            return result;
        }

        /// <summary>
        /// Starts from the customer's stored item and lets a pending modification replace it even
        /// with null, which clears the value. A non-null BL item is wrapped in a new
        /// application-layer CodelistItem; the cast requires a codelist-type modification.
        /// </summary>
        private static Codelists.CodelistItem GetCodelist(Codelists.CodelistItem codelist, BlCustomers.CustomerModification request)
        {
            Codelists.CodelistItem result = codelist;
            if (request != null)
            {
                Bl.Codelists.CodelistItem blCodelistItem = ((BlCustomers.CustomerModificationOfTypeCodelist)request).NewValue;
                result = blCodelistItem == null ? null : new Codelists.CodelistItem(blCodelistItem);
            }
            return result;
        }

        #endregion
    }
}
