/*
 * Holds the field-level changes of one customer modification request and adds, replaces or removes
 * them in memory. Rows are read from CustomerModificationRequestData for the request, leaving out
 * three internal-ID fields and any row whose sales team is not assigned to the given user. Each
 * add goes through CustomerModificationFactory, which first checks the user's security permissions
 * and then records the customer's current value as the old value. A new change that matches an
 * existing one takes over that item's slot and internal id. Adding and removing need every item
 * loaded, or they throw InvalidOperationException.
 */
namespace Ixritec.BusinessLayer.Customers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Customers.Classifications;
    using Ixritec.BusinessLayer.Customers.Repository;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.SalesTeams;
    using Ixritec.BusinessLayer.Users;

    /// <summary>
    /// Keyed by the CMRD_ID column. Changes are matched by field and sales team, and for
    /// classification nodes also by classification, so each such key has at most one entry.
    /// </summary>
    public class CustomerModificationCollection : BusinessObjectCollection<int, CustomerModification>
    {
        private const string OnlyCustomerModificationRequestStatement =
            @"
         and CustomerModificationRequestData.CMR_ID = @cmrId";
        /// <summary>
        /// Leaves out the three internal customer, address and contact ID fields. Their stored
        /// field codes come from CustomerFieldToDbValueConverter and are bound as string
        /// parameters.
        /// </summary>
        private const string WithoutInternalIdFieldsStatement =
            @"
         and CustomerModificationRequestData.CMRD_FieldID not in (@internalCustomerId, @internalCustomerAddressId, @internalCustomerContactId)";
        private const string OnlyWithEmptyOrUserAssignmentSalesTeamStatement =
            @"
         and (   CustomerModificationRequestData.ST_ID is null 
               or exists (select 1 
                                             from User_tabST 
                                             where User_tabST.ST_ID = CustomerModificationRequestData.ST_ID 
				                                and User_tabST.USR_ID = @usrId))";

        /// <summary>
        /// Static and shared by all instances; only used to turn the three excluded fields into the
        /// values bound in the constructor.
        /// </summary>
        private static readonly CustomerFieldToDbValueConverter CustomerFieldToDbValueConverter = new CustomerFieldToDbValueConverter();
        private readonly CustomerModificationRequest _customerModificationRequest;
        /// <summary>
        /// Created on first use, which is Load; a collection that never lazy-loads an item never
        /// builds a repository.
        /// </summary>
        private readonly Lazy<CustomerModificationRepository> _customerModificationRepository;
        /// <summary>
        /// Built on first Add, for the user passed to the constructor, so permission checks are
        /// made for that user.
        /// </summary>
        private readonly Lazy<CustomerModificationFactory> _customerModificationFactory;
        private readonly Customer _customer;

        /// <summary>
        /// The parameter names must match the @ names in the three fragments above. The request id
        /// is used both for filtering here and later in Load.
        /// </summary>
        internal CustomerModificationCollection(CustomerModificationRequest customerModificationRequest, User user) 
            : base(
            "CMRD_ID",
            "CustomerModificationRequestData",
            OnlyCustomerModificationRequestStatement + WithoutInternalIdFieldsStatement + OnlyWithEmptyOrUserAssignmentSalesTeamStatement,
            new DbIntParameter("cmrId", customerModificationRequest.CustomerModificationRequestInternalId),
            new DbStringParameter("internalCustomerId", CustomerFieldToDbValueConverter.Convert(CustomerField.InternalCustomerId), true),
            new DbStringParameter("internalCustomerAddressId", CustomerFieldToDbValueConverter.Convert(CustomerField.InternalCustomerAddressId), true),
            new DbStringParameter("internalCustomerContactId", CustomerFieldToDbValueConverter.Convert(CustomerField.InternalCustomerContactId), true),
            new DbIntParameter("usrId", user.UserInternalId))
        {
            _customerModificationRequest = customerModificationRequest;
            // Taken from the request once. Every Add passes it to the factory, and a null customer
            // makes the factory check create permissions instead of change permissions.
            _customer = customerModificationRequest.Customer;
            _customerModificationRepository = new Lazy<CustomerModificationRepository>(() => new CustomerModificationRepository());
            _customerModificationFactory = new Lazy<CustomerModificationFactory>(() => new CustomerModificationFactory(user));
        }

        /// <summary>
        /// True only when the base says it is loaded and the number of items matches the number of
        /// loaded items, meaning none are still waiting to be fetched one by one. Example: Count 5
        /// with 4 loaded items gives false.
        /// </summary>
        internal bool IsDataLoaded
        {
            get { return (this.IsLoaded && this.Count == this.GetLoadedItems().Count()); }
        }

        public CustomerModification GetCustomerModification(int customerModificationInternalId)
        {
            return this.GetObjectByInternalId(customerModificationInternalId);
        }

        /// <summary>
        /// Uses the base collection's ordering; whether an item at that index is fetched on demand
        /// is left to the base.
        /// </summary>
        public CustomerModification GetCustomerModificationAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// The factory may throw InvalidOperationException when the user is denied the field.
        /// AddCustomerField then throws the same exception if the data is not fully loaded. Because
        /// the factory runs first, a permission failure is reported before a load failure.
        /// </summary>
        public CustomerModification AddCustomerModification(CustomerField modifiedField, int? newValue)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        /// <summary>
        /// The sales-team form sets SalesTeamId on the change and reads the old value from that
        /// team's data. This makes it a different key from the same field without a team.
        /// </summary>
        public CustomerModification AddCustomerModification(CustomerField modifiedField, int? newValue, int salesTeamId)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue, salesTeamId);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        public CustomerModification AddCustomerModification(CustomerField modifiedField, decimal? newValue)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        public CustomerModification AddCustomerModification(CustomerField modifiedField, decimal? newValue, int salesTeamId)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue, salesTeamId);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        public CustomerModification AddCustomerModification(CustomerField modifiedField, CodelistItem newValue)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        public CustomerModification AddCustomerModification(CustomerField modifiedField, CodelistItem newValue, int salesTeamId)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue, salesTeamId);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        /// <summary>
        /// The field is always STClassificationNode. A later call with the same sales team and
        /// classification replaces this entry, while a different classification adds a separate
        /// one.
        /// </summary>
        public CustomerModification AddCustomerClassificationNode(Classification classification, ClassificationNode newValue, int salesTeamId)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer,
                CustomerField.STClassificationNode, classification, newValue, salesTeamId);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        public CustomerModification AddCustomerModification(CustomerField modifiedField, string newValue)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        public CustomerModification AddCustomerModification(CustomerField modifiedField, string newValue, int salesTeamId)
        {
            var newCustomerModification = this._customerModificationFactory.Value.CreateCustomerModificationWithNewValue(this._customer, modifiedField, newValue, salesTeamId);
            this.AddCustomerField(newCustomerModification);
            return newCustomerModification;
        }

        /// <summary>
        /// Removes every loaded change with the same field and SalesTeamId as the argument, not
        /// only that exact instance. For STClassificationNode this means all classification changes
        /// of that sales team, whatever their classification.
        /// </summary>
        public void RemoveCustomerModification(CustomerModification customerModification)
        {
            this.ThrowIfDataNotLoaded();

            // Sales team assignment changes cannot be removed here and throw
            // InvalidOperationException before anything is touched.
            if (customerModification.ModifiedField == CustomerField.SalesTeamAssignment)
            {
                throw new InvalidOperationException();
            }

            // Matches are gathered into a separate list first, so the sequence from GetLoadedItems
            // is not changed while it is being enumerated.
            var customerModificationsToRemove = new List<CustomerModification>();

            foreach (CustomerModification cm in this.GetLoadedItems())
            {
                // Matching on both values: a change with SalesTeamId null matches only other
                // changes with no sales team.
                if (customerModification.ModifiedField == cm.ModifiedField
                    && customerModification.SalesTeamId == cm.SalesTeamId)
                {
                    customerModificationsToRemove.Add(cm);
                }
            }

            foreach (var customerModificationToRemove in customerModificationsToRemove)
            {
                this.DeleteItem(customerModificationToRemove);
            }
        }

        /// <summary>
        /// Called by the base to fetch one item by its CMRD_ID. Reading .Value throws
        /// InvalidOperationException if the request has no internal id yet.
        /// </summary>
        protected override CustomerModification Load(int customerModificationInternalId)
        {
            return this._customerModificationRepository.Value.GetCustomerModification(
                this._customerModificationRequest.CustomerModificationRequestInternalId.Value, customerModificationInternalId);
        }

        /// <summary>
        /// Upsert by key. If EqualsModification finds an existing loaded item, the new item takes
        /// its place at the same position and inherits its internal id, so it updates that row
        /// instead of becoming a second row. Otherwise it is inserted as new.
        /// </summary>
        private void AddCustomerField(CustomerModification newCustomerModification)
        {
            this.ThrowIfDataNotLoaded();

            var existingCustomerModification = (CustomerModification)null;
            // Counts only items passed before the match, so after the loop it is the match's
            // zero-based position in GetLoadedItems. Example: a match at the third item gives 2.
            var arrayIndex = 0;
            foreach (var customerModification in this.GetLoadedItems())
            {
                if (EqualsModification(newCustomerModification, customerModification))
                {
                    existingCustomerModification = customerModification;
                    break;
                }

                arrayIndex++;
            }

            if (existingCustomerModification != null)
            {
                // Copying the id must happen before ReplaceItem so that the replacing item refers
                // to the same stored row.
                newCustomerModification.CustomerModificationInternalId = existingCustomerModification.CustomerModificationInternalId;
                this.ReplaceItem(newCustomerModification, arrayIndex);
                return;
            }

            this.InsertItem(newCustomerModification);
        }

        /// <summary>
        /// Decides whether two changes target the same value. Classification-node changes compare
        /// sales team and classification id. All other changes compare field and sales team.
        /// </summary>
        private static bool EqualsModification(CustomerModification newCustomerModification, CustomerModification customerModification)
        {
            bool result;
            // Both sides must be classification-node changes. If only one is, the else branch
            // compares fields, which differ, so the result is false.
            if (customerModification.ModifiedField == CustomerField.STClassificationNode &&
                newCustomerModification.ModifiedField == CustomerField.STClassificationNode)
            {
                // The casts depend on STClassificationNode changes always being
                // CustomerModificationOfTypeClassificationNode, which is what the factory creates
                // for that field.
                var classificaitonCustomerModification = (CustomerModificationOfTypeClassificationNode)customerModification;
                var newClassificationCustomerModification = (CustomerModificationOfTypeClassificationNode)newCustomerModification;
                result = newCustomerModification.SalesTeamId == customerModification.SalesTeamId &&
                    classificaitonCustomerModification.Classification.ClassificationInternalId == newClassificationCustomerModification.Classification.ClassificationInternalId;
            }
            else
            {
                result = (newCustomerModification.ModifiedField == customerModification.ModifiedField)
                    && (newCustomerModification.SalesTeamId == customerModification.SalesTeamId);
            }

            return result;
        }

        /// <summary>
        /// Shared guard for Add and Remove. It throws when IsDataLoaded is false, so callers must
        /// load all items first.
        /// </summary>
        private void ThrowIfDataNotLoaded()
        {
            if (!IsDataLoaded)
            {
                throw new System.InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Builds CustomerModification objects for one user. It picks the subclass from the field's
    /// type, sets whether approval is needed from the user's security permissions, and fills in the
    /// customer's current value as OldValue.
    /// </summary>
    internal class CustomerModificationFactory
    {
        /// <summary>
        /// Loaded at most once per factory, on the first permission check. Its value is null when
        /// the user has no security role.
        /// </summary>
        private readonly Lazy<SecurityPermissionCollection> _securityPermissionCollection;

        public CustomerModificationFactory(User user)
        {
            this._securityPermissionCollection = new Lazy<SecurityPermissionCollection>(() =>
                {
                    SecurityPermissionCollection collection = null;
                    // With no role the value stays null, and GetAccessLevel then returns Deny for
                    // every field, so every create call throws.
                    if (user.SecurityRole != null)
                    {
                        collection = new SecurityPermissionCollection(user.SecurityRole);
                        collection.LoadItems();
                    }
                    return collection;
                });
        }

        /// <summary>
        /// Sales team assignment changes are built here with only the approval check, with no
        /// old-value lookup.
        /// </summary>
        internal CustomerToSalesTeamAssignment CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, SalesTeam salesTeam, bool assigned)
        {
            var requiresApproval = this.GeRequiresApproval(customer, modifiedField);
            return new CustomerToSalesTeamAssignment(modifiedField, requiresApproval, salesTeam, assigned);
        }

        /// <summary>
        /// Changes without a sales team take their old value from the customer's own properties. A
        /// null customer (a new customer) gives a null old value. The field must be of text type:
        /// if it is one of the other three types, the cast throws InvalidCastException.
        /// </summary>
        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, string newValue)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            var customerModification = (CustomerModificationOfTypeText)newCustomerModification;
            customerModification.NewValue = newValue;
            customerModification.OldValue = this.GetOldCustomerValue(customer, customerModification);

            return newCustomerModification;
        }

        /// <summary>
        /// SalesTeamId is set before the old value is read. Old values come from that team's data
        /// on the customer, found with GetSTData.
        /// </summary>
        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, string newValue, int salesTeamId)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            newCustomerModification.SalesTeamId = salesTeamId;
            var customerModification = (CustomerModificationOfTypeText)newCustomerModification;
            customerModification.NewValue = newValue;

            // For a new customer there is no team data, so OldValue stays unset.
            if (customer != null)
            {
                var customerStData = customer.GetSTData(new SalesTeam(salesTeamId));
                customerModification.OldValue = this.GetOldCustomerValue(customerStData, customerModification);
            }

            return newCustomerModification;
        }

        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, decimal? newValue)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            var customerModification = (CustomerModificationOfTypeDecimal)newCustomerModification;
            customerModification.NewValue = newValue;
            customerModification.OldValue = this.GetOldCustomerValue(customer, customerModification);

            return newCustomerModification;
        }

        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, decimal? newValue, int salesTeamId)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            newCustomerModification.SalesTeamId = salesTeamId;
            var customerModification = (CustomerModificationOfTypeDecimal)newCustomerModification;
            customerModification.NewValue = newValue;

            if (customer != null)
            {
                var customerStData = customer.GetSTData(new SalesTeam(salesTeamId));
                customerModification.OldValue = this.GetOldCustomerValue(customerStData, customerModification);
            }

            return newCustomerModification;
        }

        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, int? newValue)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            var customerModification = (CustomerModificationOfTypeInteger)newCustomerModification;
            customerModification.NewValue = newValue;
            customerModification.OldValue = this.GetOldCustomerValue(customer, customerModification);

            return newCustomerModification;
        }

        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, int? newValue, int salesTeamId)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            newCustomerModification.SalesTeamId = salesTeamId;
            var customerModification = (CustomerModificationOfTypeInteger)newCustomerModification;
            customerModification.NewValue = newValue;

            if (customer != null)
            {
                var customerStData = customer.GetSTData(new SalesTeam(salesTeamId));
                customerModification.OldValue = this.GetOldCustomerValue(customerStData, customerModification);
            }

            return newCustomerModification;
        }

        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, CodelistItem newValue)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            var customerModification = (CustomerModificationOfTypeCodelist)newCustomerModification;
            customerModification.NewValue = newValue;
            customerModification.OldValue = this.GetOldCustomerValue(customer, customerModification);

            return newCustomerModification;
        }

        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, CodelistItem newValue, int salesTeamId)
        {
            var newCustomerModification = this.CreateCustomerModification(customer, modifiedField);
            newCustomerModification.SalesTeamId = salesTeamId;
            var customerModification = (CustomerModificationOfTypeCodelist)newCustomerModification;
            customerModification.NewValue = newValue;

            if (customer != null)
            {
                var customerStData = customer.GetSTData(new SalesTeam(salesTeamId));
                customerModification.OldValue = this.GetOldCustomerValue(customerStData, customerModification);
            }

            return newCustomerModification;
        }

        /// <summary>
        /// Uses its own constructor path because the subclass also carries the classification. The
        /// old value is that team's current node for the classification.
        /// </summary>
        internal CustomerModification CreateCustomerModificationWithNewValue(Customer customer, CustomerField modifiedField, Classification classification, ClassificationNode newValue, int salesTeamId)
        {
            var newCustomerModification = this.CreateCustomerClassificationModification(customer, modifiedField, classification);
            newCustomerModification.SalesTeamId = salesTeamId;
            var customerModification = (CustomerModificationOfTypeClassificationNode)newCustomerModification;
            customerModification.NewValue = newValue;

            if (customer != null)
            {
                var customerStData = customer.GetSTData(new SalesTeam(salesTeamId));
                customerModification.OldValue = this.GetOldCustomerValue(customerStData, classification);
            }

            return newCustomerModification;
        }

        /// <summary>
        /// The approval check runs first, so a denied field throws before any object is created.
        /// </summary>
        private CustomerModification CreateCustomerModification(Customer customer, CustomerField modifiedField)
        {
            var requiresApproval = this.GeRequiresApproval(customer, modifiedField);
            var customerModification = this.CreateSpecificCustomerModification(modifiedField, requiresApproval);

            return customerModification;
        }

        private CustomerModification CreateCustomerClassificationModification(Customer customer, CustomerField modifiedField, Classification classification)
        {
            var requiresApproval = this.GeRequiresApproval(customer, modifiedField);
            return new CustomerModificationOfTypeClassificationNode(modifiedField, requiresApproval, classification);
        }

        /// <summary>
        /// Maps the field's type to the matching subclass. When the converter gives no type, or a
        /// type other than these four, the result is null.
        /// </summary>
        private CustomerModification CreateSpecificCustomerModification(CustomerField customerField, bool requiresApproval)
        {
            CustomerModification customerModification = null;
            var customerFieldConverter = new CustomerFieldConverter();
            var customerFieldType = customerFieldConverter.GetCustomerFieldType(customerField);
            if (customerFieldType.HasValue)
            {
                switch (customerFieldType.Value)
                {
                    case CustomerFieldType.Text:
                        customerModification = new CustomerModificationOfTypeText(customerField, requiresApproval);
                        break;

                    case CustomerFieldType.Decimal:
                        customerModification = new CustomerModificationOfTypeDecimal(customerField, requiresApproval);
                        break;

                    case CustomerFieldType.Integer:
                        customerModification = new CustomerModificationOfTypeInteger(customerField, requiresApproval);
                        break;

                    case CustomerFieldType.Codelist:
                        customerModification = new CustomerModificationOfTypeCodelist(customerField, requiresApproval);
                        break;
                }
            }

            return customerModification;
        }

        /// <summary>
        /// Returns the customer's current value for the text fields listed. Any other field,
        /// including the sales-team text fields, gives null, as does a null customer.
        /// </summary>
        private string GetOldCustomerValue(Customer customer, CustomerModificationOfTypeText cutomerModification)
        {
            string oldValue = null;
            if (customer != null)
            {
                switch (cutomerModification.ModifiedField)
                {
                    case CustomerField.Id:
                        oldValue = customer.Id;
                        break;

                    case CustomerField.Name:
                        oldValue = customer.Name;
                        break;

                    case CustomerField.Name2:
                        oldValue = customer.Name2;
                        break;

                    case CustomerField.Name3:
                        oldValue = customer.Name3;
                        break;

                    case CustomerField.Name4:
                        oldValue = customer.Name4;
                        break;

                    case CustomerField.Fax:
                        oldValue = customer.Fax;
                        break;

                    case CustomerField.MobilePhone:
                        oldValue = customer.Mobile;
                        break;

                    case CustomerField.Phone:
                        oldValue = customer.Phone;
                        break;

                    case CustomerField.Email:
                        oldValue = customer.Email;
                        break;

                    case CustomerField.Address:
                        oldValue = customer.Address1;
                        break;

                    case CustomerField.Address2:
                        oldValue = customer.Address2;
                        break;

                    case CustomerField.City:
                        oldValue = customer.City;
                        break;

                    case CustomerField.Zip:
                        oldValue = customer.Zip;
                        break;

                    case CustomerField.Country:
                        oldValue = customer.Country;
                        break;

                    case CustomerField.State:
                        oldValue = customer.State;
                        break;

                    case CustomerField.District:
                        oldValue = customer.District;
                        break;

                    case CustomerField.WebPage:
                        oldValue = customer.Webpage;
                        break;

                    case CustomerField.EURegCode:
                        oldValue = customer.EuRegistrationCode;
                        break;

                    case CustomerField.RegCode:
                        oldValue = customer.RegistrationCode;
                        break;

                    case CustomerField.VatCode:
                        oldValue = customer.VatCode;
                        break;

                    case CustomerField.TextiField1:
                        oldValue = customer.TextField1;
                        break;

                    case CustomerField.TextiField2:
                        oldValue = customer.TextField2;
                        break;

                    case CustomerField.Note:
                        oldValue = customer.Note;
                        break;
                }
            }

            return oldValue;
        }

        /// <summary>
        /// Covers only the three sales-team text fields. Any other field, or missing team data,
        /// gives null.
        /// </summary>
        private string GetOldCustomerValue(CustomerSTData stData, CustomerModificationOfTypeText cutomerModification)
        {
            string oldValue = null;
            if (stData != null)
            {
                switch (cutomerModification.ModifiedField)
                {
                    case CustomerField.STNote:
                        oldValue = stData.STNote;
                        break;

                    case CustomerField.STTextField1:
                        oldValue = stData.STTextField;
                        break;

                    case CustomerField.STTextField2:
                        oldValue = stData.STTextField2;
                        break;
                }
            }

            return oldValue;
        }

        private decimal? GetOldCustomerValue(Customer customer, CustomerModificationOfTypeDecimal cutomerModification)
        {
            decimal? oldValue = null;
            if (customer != null)
            {
                switch (cutomerModification.ModifiedField)
                {
                    case CustomerField.DecimalField1:
                        oldValue = customer.DecimalField1;
                        break;

                    case CustomerField.DecimalField2:
                        oldValue = customer.DecimalField2;
                        break;
                }
            }

            return oldValue;
        }

        private decimal? GetOldCustomerValue(CustomerSTData stData, CustomerModificationOfTypeDecimal cutomerModification)
        {
            decimal? oldValue = null;
            if (stData != null)
            {
                switch (cutomerModification.ModifiedField)
                {
                    case CustomerField.STDecimalField1:
                        oldValue = stData.STDecimalField;
                        break;

                    case CustomerField.STDecimalField2:
                        oldValue = stData.STDecimalField2;
                        break;
                }
            }

            return oldValue;
        }

        /// <summary>
        /// Customer-level integer fields: only IntegerField1 and IntegerField2 have an old value.
        /// </summary>
        private int? GetOldCustomerValue(Customer customer, CustomerModificationOfTypeInteger cutomerModification)
        {
            int? oldValue = null;
            if (customer != null)
            {
                switch (cutomerModification.ModifiedField)
                {
                    case CustomerField.IntegerField1:
                        oldValue = customer.IntegerField1;
                        break;

                    case CustomerField.IntegerField2:
                        oldValue = customer.IntegerField2;
                        break;
                }
            }

            return oldValue;
        }

        /// <summary>
        /// Besides the two sales-team integer fields, STVisitFrequency reads its old value from
        /// ExpectedVisitFrequency.
        /// </summary>
        private int? GetOldCustomerValue(CustomerSTData stData, CustomerModificationOfTypeInteger cutomerModification)
        {
            int? oldValue = null;
            if (stData != null)
            {
                switch (cutomerModification.ModifiedField)
                {
                    case CustomerField.STIntegerField1:
                        oldValue = stData.STIntegerField;
                        break;

                    case CustomerField.STIntegerField2:
                        oldValue = stData.STIntegerField2;
                        break;

                    case CustomerField.STVisitFrequency:
                        oldValue = stData.ExpectedVisitFrequency;
                        break;
                }
            }

            return oldValue;
        }

        /// <summary>
        /// Codelist1 to Codelist12 map to the matching CodelistNValue properties. Other fields give
        /// null.
        /// </summary>
        private CodelistItem GetOldCustomerValue(Customer customer, CustomerModificationOfTypeCodelist cutomerModification)
        {
            CodelistItem oldValue = null;
            if (customer != null)
            {
                switch (cutomerModification.ModifiedField)
                {
                    case CustomerField.Codelist1:
                        oldValue = customer.Codelist1Value;
                        break;

                    case CustomerField.Codelist2:
                        oldValue = customer.Codelist2Value;
                        break;

                    case CustomerField.Codelist3:
                        oldValue = customer.Codelist3Value;
                        break;

                    case CustomerField.Codelist4:
                        oldValue = customer.Codelist4Value;
                        break;

                    case CustomerField.Codelist5:
                        oldValue = customer.Codelist5Value;
                        break;

                    case CustomerField.Codelist6:
                        oldValue = customer.Codelist6Value;
                        break;

                    case CustomerField.Codelist7:
                        oldValue = customer.Codelist7Value;
                        break;

                    case CustomerField.Codelist8:
                        oldValue = customer.Codelist8Value;
                        break;

                    case CustomerField.Codelist9:
                        oldValue = customer.Codelist9Value;
                        break;

                    case CustomerField.Codelist10:
                        oldValue = customer.Codelist10Value;
                        break;

                    case CustomerField.Codelist11:
                        oldValue = customer.Codelist11Value;
                        break;

                    case CustomerField.Codelist12:
                        oldValue = customer.Codelist12Value;
                        break;
                }
            }

            return oldValue;
        }

        /// <summary>
        /// Sales-team counterpart of the codelist lookup: STCodelist1 to STCodelist12 map to the
        /// team data's STCodelistNValue properties.
        /// </summary>
        private CodelistItem GetOldCustomerValue(CustomerSTData stData, CustomerModificationOfTypeCodelist customerModification)
        {
            CodelistItem oldValue = null;
            if (stData != null)
            {
                switch (customerModification.ModifiedField)
                {
                    case CustomerField.STCodelist1:
                        oldValue = stData.STCodelist1Value;
                        break;

                    case CustomerField.STCodelist2:
                        oldValue = stData.STCodelist2Value;
                        break;

                    case CustomerField.STCodelist3:
                        oldValue = stData.STCodelist3Value;
                        break;

                    case CustomerField.STCodelist4:
                        oldValue = stData.STCodelist4Value;
                        break;

                    case CustomerField.STCodelist5:
                        oldValue = stData.STCodelist5Value;
                        break;

                    case CustomerField.STCodelist6:
                        oldValue = stData.STCodelist6Value;
                        break;

                    case CustomerField.STCodelist7:
                        oldValue = stData.STCodelist7Value;
                        break;

                    case CustomerField.STCodelist8:
                        oldValue = stData.STCodelist8Value;
                        break;

                    case CustomerField.STCodelist9:
                        oldValue = stData.STCodelist9Value;
                        break;

                    case CustomerField.STCodelist10:
                        oldValue = stData.STCodelist10Value;
                        break;

                    case CustomerField.STCodelist11:
                        oldValue = stData.STCodelist11Value;
                        break;

                    case CustomerField.STCodelist12:
                        oldValue = stData.STCodelist12Value;
                        break;
                }
            }

            return oldValue;
        }

        /// <summary>
        /// Finds the node the team currently has for the given classification, or null if the team
        /// data is missing or has no entry for that classification.
        /// </summary>
        private ClassificationNode GetOldCustomerValue(CustomerSTData stData, Classification classification)
        {
            ClassificationNode oldValue = null;
            if (stData != null)
            {
                var classifications = stData.CustomerClassification;
                // The team's classification list is loaded on demand before searching. This loads
                // that collection as a side effect.
                if (!classifications.IsLoaded)
                {
                    classifications.LoadItems();
                }

                // Matches on classification internal id. If several entries share the id, the
                // first one wins.
                var customerClassification =
                    classifications.FirstOrDefault(x =>
                        x.Classification.ClassificationInternalId == classification.ClassificationInternalId);

                if (customerClassification != null)
                {
                    oldValue = customerClassification.ClassificationNode;
                }
            }

            return oldValue;
        }

        /// <summary>
        /// Works out the user's access level for one field. A null customer means a new customer,
        /// so create permissions apply; otherwise change permissions apply. Any permission that
        /// cannot be found leaves the result at Deny.
        /// </summary>
        private SecurityPermissionAccessLevel GetAccessLevel(Customer customer, CustomerField customerField)
        {
            var customerFieldConverter = new CustomerFieldToSecurityPermissionIdConverter();
            SecurityPermissionAccessLevel accessLevel = SecurityPermissionAccessLevel.Deny;
            // Creating needs the general CustomerCreate permission to be something other than Deny
            // before any field-specific check.
            if (customer == null)
            {
                if (this._securityPermissionCollection.Value != null)
                {
                    var generalCreatePermission = this._securityPermissionCollection.Value.GetSecurityPermission(SecurityPermissionId.CustomerCreate);
                    if (generalCreatePermission != null && generalCreatePermission.AccessLevel != SecurityPermissionAccessLevel.Deny)
                    {
                        var securityPermissionId = customerFieldConverter.ConvertCreateSecurityPermission(customerField);
                        if (securityPermissionId.HasValue)
                        {
                            var securityPermission = this._securityPermissionCollection.Value.GetSecurityPermission(securityPermissionId.Value);
                            if (securityPermission != null)
                            {
                                // A field-specific Deny overrides; otherwise the general create
                                // level is used. Example: general AllowWithApproval and field
                                // non-Deny gives AllowWithApproval, so approval is required. A
                                // field-specific Deny gives Deny.
                                accessLevel = securityPermission.AccessLevel == SecurityPermissionAccessLevel.Deny ?
                                    securityPermission.AccessLevel : generalCreatePermission.AccessLevel;
                            }
                        }
                        else
                        {
                            // Fields with no create permission of their own take the general
                            // create level.
                            accessLevel = generalCreatePermission.AccessLevel;
                        }
                    }
                }
            }
            else
            {
                // For an existing customer, the field's change permission alone decides; a missing
                // permission stays Deny.
                var securityPermissionId = customerFieldConverter.ConvertChangeSecurityPermission(customerField);
                if (this._securityPermissionCollection.Value != null)
                {
                    var securityPermission = this._securityPermissionCollection.Value.GetSecurityPermission(securityPermissionId);
                    if (securityPermission != null)
                    {
                        accessLevel = securityPermission.AccessLevel;
                    }
                }
            }

            return accessLevel;
        }

        /// <summary>
        /// Throws InvalidOperationException when access is Deny. Otherwise it returns true only for
        /// AllowWithApproval, which becomes the change's approval flag.
        /// </summary>
        private bool GeRequiresApproval(Customer customer, CustomerField modifiedField)
        {
            var accessLevel = GetAccessLevel(customer, modifiedField);
            if (accessLevel == SecurityPermissionAccessLevel.Deny)
            {
                throw new InvalidOperationException();
            }

            return accessLevel == SecurityPermissionAccessLevel.AllowWithApproval;
        }
    }
}
