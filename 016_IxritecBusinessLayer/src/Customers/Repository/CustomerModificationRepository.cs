/*
 * Stores customer modification requests in the database and reads single change rows back as typed
 * objects. A request is one CustomerModificationRequest row plus per-field data rows, sales-team
 * assignment rows and an optional form answer. Save and SaveAsFinal insert or update depending on
 * whether the draft already has a request id. Each save path runs its writes inside one
 * transaction, and a final save ends with AddReservedIdRows, which reserves ids for a customer,
 * address or contact that approval will create. Delete removes everything for a saved draft, and
 * GetCustomerModification picks the modification subtype from the stored field's type.
 */
namespace Ixritec.BusinessLayer.Customers.Repository
{
    using Classifications;
    using Forms;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using System;
    using System.Linq;
    /// <summary>
    /// An instance holds only the field converter used when reading; the save paths are static and
    /// build their own converters and id generator per call.
    /// </summary>
    class CustomerModificationRepository
    {
        /// <summary>
        /// CMR_ModifiedCustomer receives null when the request creates a new customer, and FA_ID
        /// receives null when no form answer is attached.
        /// </summary>
        private const string InsertNewCustomerModificationRequest = @"
         insert into CustomerModificationRequest(
            CMR_ID, 
            CMR_IssuedBy, 
            CMR_IssuedAt, 
            CMR_ModifiedCustomer, 
            CMR_ApprovalStatus,
            CMR_ProcessingStatus,
            FA_ID)
         values (
            @cmrId,
            @issuedBy,
            @issuedAt,
            @customerId,
            @approvalStatus,
            @processingStatus,
            @answerInternalId)";

        /// <summary>
        /// A data row is addressed by the pair (CMR_ID, CMRD_ID); the field id is the converter's
        /// string form, and the old and new values are stored as text.
        /// </summary>
        private const string InsertNewCustomerModificationRequestData = @"
         insert into CustomerModificationRequestData(
            CMR_ID, 
            CMRD_ID,
            CMRD_FieldID,
            ST_ID,
            CMRD_OldValue, 
            CMRD_NewValue, 
            CMRD_ApprovalRequired)
         values (
            @cmrId,
            @cmrdId,
            @fieldId,
            @stId,
            @oldValue,
            @newValue,
            @approvalRequired)";

        /// <summary>
        /// Both ids appear in the where clause, so only the one row of this request changes;
        /// neither id is updated.
        /// </summary>
        private const string UpdateNewCustomerModificationRequestData = @"
         update CustomerModificationRequestData
            set CMRD_FieldID = @fieldId,
            ST_ID = @stId,
            CMRD_OldValue = @oldValue, 
            CMRD_NewValue = @newValue, 
            CMRD_ApprovalRequired = @approvalRequired
        where CMR_ID = @cmrId
         and  CMRD_ID = @cmrdId";

        /// <summary>
        /// CMRSTA_Unassign set to true records that the customer is to be removed from the team
        /// rather than added.
        /// </summary>
        private const string InsertNewCustomerModificationRequestSTAssignment = @"
         insert into CustomerModificationRequestSTAssignment(
            CMR_ID,
            ST_ID,
            CMRSTA_Unassign,
            CMRSTA_ApprovalRequired)
         values (
            @cmrId,
            @stId,
            @cmrstaUnassign,
            @approvalRequired)";

        /// <summary>
        /// Used only by Delete, together with the two deletes below, so that no data or assignment
        /// rows are left for a removed request.
        /// </summary>
        private const string DeleteNewCustomerModificationRequest = @"
         delete from CustomerModificationRequest
         where CMR_ID = @cmrId";

        private const string DeleteNewCustomerModificationRequestData = @"
         delete from CustomerModificationRequestData
         where CMR_ID = @cmrId;";

        /// <summary>
        /// Token replaced at run time with the comma-joined ids of data rows the draft still holds;
        /// for ids 3 and 5 the clause becomes "CMRD_ID not in (3,5)".
        /// </summary>
        private const string CustomerModificationRequestDataInternalIdsMacro = "%CustomerModificationRequestDataInternalIds%";
        /// <summary>
        /// Removes the request's data rows whose ids are not in the kept list, which are the
        /// modifications dropped from the draft since it was last stored.
        /// </summary>
        private const string DeleteSpecifiedNewCustomerModificationRequestData = @"
         delete from CustomerModificationRequestData
         where CMR_ID = @cmrId
               and CMRD_ID not in (%CustomerModificationRequestDataInternalIds%);";

        /// <summary>
        /// Shared by Delete and UpdateRequest; the update path clears all assignments and then
        /// inserts the draft's current set.
        /// </summary>
        private const string DeleteNewCustomerModificationRequestSTAssignment = @"
         delete from CustomerModificationRequestSTAssignment 
         where CMR_ID = @cmrId;";


        /// <summary>
        /// Only status and form link change on update; issuer, issue time, customer and processing
        /// status keep the values written at insert.
        /// </summary>
        private const string UpdateCustomerModificationRequest = @"
         update CustomerModificationRequest
         set CMR_ApprovalStatus = @approvalStatus,
             FA_ID = @answerInternalId
         where CMR_ID = @cmrId";

        /// <summary>
        /// coalesce yields the new value and falls back to the old one only when the new value is
        /// null, so a row with new null and old "7" returns "7".
        /// </summary>
        private const string CustomerModificationStatement = @"
         select CustomerModificationRequestData.CMRD_FieldID,
                coalesce(CustomerModificationRequestData.CMRD_NewValue, CustomerModificationRequestData.CMRD_OldValue) as Value
         from CustomerModificationRequestData 
         where CustomerModificationRequestData.CMR_ID = @cmrId
           and CustomerModificationRequestData.CMRD_ID = @cmrdId";

        /// <summary>
        /// Finds the classification that owns a classification node, so a stored node id can be
        /// turned into a Classification.
        /// </summary>
        private const string CustomerClassificationStatement = @"
         select ClassificationNode.CH_ID
         from ClassificationNode 
         where ClassificationNode.CHN_ID = @chnId";

        /// <summary>
        /// AddReservedIdRows treats a null result as "the customer has no default address".
        /// </summary>
        private const string SelectCustomerDefaultAddressIdStatement =
            @"
         Select CUSA_ID
         from CusAddress 
         where CUS_ID = @customerId 
           and CUSA_Default = 1";

        /// <summary>
        /// As with the address query, AddReservedIdRows treats a null result as "no default
        /// contact".
        /// </summary>
        private const string SelectCustomerDefaultContactIdStatement =
            @"
         Select CUSC_ID 
         from CusContact 
         where CUS_ID = @customerId 
           and CUSC_Default = 1";

        /// <summary>
        /// If any modification touches one of these fields and there is no default address, a final
        /// save reserves a new address id.
        /// </summary>
        private static readonly CustomerField[] CusAddressFields = {
            CustomerField.Address,
            CustomerField.Address2,
            CustomerField.City,
            CustomerField.Zip,
            CustomerField.District,
            CustomerField.State,
            CustomerField.Country,
        };

        /// <summary>
        /// Contact counterpart of CusAddressFields, driving the reservation of a new contact id.
        /// </summary>
        private static readonly CustomerField[] CusContactFields = {
            CustomerField.Phone,
            CustomerField.MobilePhone,
            CustomerField.Fax,
            CustomerField.Email,
        };


        /* Private, readonly members. */

        private readonly CustomerFieldToDbValueConverter _customerFieldToDbValueConverter;

        /* Constructor, initialization part. */

        internal CustomerModificationRepository()
        {
            // Only GetCustomerModification uses this instance; the static save paths create their
            // own converter.
            _customerFieldToDbValueConverter = new CustomerFieldToDbValueConverter();
        }

        /* Internal methods. */

        internal void Save(CustomerModificationRequestDraft customerModificationRequestDraft, FormAnswer formAnswer)
        {
            // A null request id means the draft has never been stored, so it is inserted;
            // otherwise its existing rows are updated. Passing true stores the Draft status and
            // skips the reserved id rows.
            if (customerModificationRequestDraft.CustomerModificationRequestInternalId == null)
                SaveNewRequest(customerModificationRequestDraft, formAnswer, true);
            else
                UpdateRequest(customerModificationRequestDraft, formAnswer, true);
        }

        /// <summary>
        /// Stores the draft as final, with status AwaitingApproval when the draft's
        /// RequiresApproval() is true and ApprovalNotNeeded otherwise, and returns a request object
        /// for the stored id.
        /// </summary>
        internal CustomerModificationRequest SaveAsFinal(CustomerModificationRequestDraft customerModificationRequestDraft, FormAnswer formAnswer)
        {
            CustomerModificationRequest result = null;

            if (customerModificationRequestDraft.CustomerModificationRequestInternalId == null)
            {
                result = new CustomerModificationRequest(
                    SaveNewRequest(customerModificationRequestDraft, formAnswer, false));
            }
            else
            {
                // An update stored as final also adds the reserved customer, address or contact
                // id rows that a draft does not hold.
                UpdateRequest(customerModificationRequestDraft, formAnswer, false);
                // The else branch is reached only when the id is non-null, so Value is read
                // without a check.
                result = new CustomerModificationRequest(customerModificationRequestDraft.CustomerModificationRequestInternalId.Value);
            }

            return result;
        }

        /// <summary>
        /// A draft that was never stored has no rows, so nothing is done for it.
        /// </summary>
        internal void Delete(CustomerModificationRequestDraft customerModificationRequestDraft)
        {
            if (customerModificationRequestDraft.CustomerModificationRequestInternalId != null)
            {
                // The form answer removal and the three deletes run in one transaction, so they
                // commit or roll back together.
                DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    // The attached form answer is removed first, through its own method, before
                    // the request row that refers to it.
                    if (customerModificationRequestDraft.FormAnswer != null)
                    {
                        customerModificationRequestDraft.FormAnswer.DeleteFormForCusRequest();
                    }

                    /* Delete request. */
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        DeleteNewCustomerModificationRequest,
                        cacheCommand: true,
                        parameters: new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId));

                    /* Delete data about particular modifications. */
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        DeleteNewCustomerModificationRequestData,
                        cacheCommand: true,
                        parameters: new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId));

                    /* Delete data about sales team assignments. */
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        DeleteNewCustomerModificationRequestSTAssignment,
                        cacheCommand: true,
                        parameters: new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId));
                });
            }
        }

        /// <summary>
        /// Inserts the request and all its rows in one transaction and returns the new request id.
        /// Status is Draft when saveAsDraft is true; otherwise it is AwaitingApproval if the
        /// draft's RequiresApproval() is true, else ApprovalNotNeeded.
        /// </summary>
        private static int SaveNewRequest(CustomerModificationRequestDraft customerModificationRequestDraft, FormAnswer formAnswer, bool saveAsDraft)
        {
            // The generator is built from the issuing user's device, and this one instance
            // supplies the request id, the data row ids and any reserved ids.
            var databaseIdGenerator = new Infrastructure.Database.IdGenerator.DatabaseIdGenerator(customerModificationRequestDraft.IssuedBy.Device);
            // The request id is taken before the transaction starts, so it is available to every
            // insert inside it and to the return value.
            var customerModificationRequestInternalId = databaseIdGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.CustomerModificationRequest);
            var customerApprovalStatusToDbValueConverter = new CustomerApprovalStatusToDbValueConverter();
            var customerApprovalProcessingStatusToDbValueConverter = new CustomerApprovalProcessingStatusToDbValueConverter();
            var customerFieldToDbValueConverter = new CustomerFieldToDbValueConverter();

            // Form answer, request row, assignments, data rows and reserved rows are all written
            // in this single transaction.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                /* Save form answer if any form is attached to request. */
                if (formAnswer != null)
                {
                    // The form answer is saved before the request row, because that insert passes
                    // formAnswer.AnswerInternalId as FA_ID.
                    formAnswer.SaveAsCusRequestAnswer(customerModificationRequestDraft.IssuedBy, saveAsDraft);
                    customerModificationRequestDraft.FormAnswer = formAnswer;
                }

                /* Prepare customer internal identifier - null if new customer is created or specified customer if changes are applied for this customer. */
                var customerInternalId = new int?();
                // A draft without a customer describes a new customer, so customerInternalId stays
                // null and the row is stored without a modified customer.
                if (customerModificationRequestDraft.Customer != null)
                {
                    customerInternalId = customerModificationRequestDraft.Customer.CustomerInternalId;
                }

                /* Prepare approval status. */
                var customerApprovalStatus =
                    saveAsDraft ?
                    customerApprovalStatusToDbValueConverter.Convert(CustomerApprovalStatus.Draft) :
                    customerModificationRequestDraft.RequiresApproval() ?
                        customerApprovalStatusToDbValueConverter.Convert(CustomerApprovalStatus.AwaitingApproval) :
                        customerApprovalStatusToDbValueConverter.Convert(CustomerApprovalStatus.ApprovalNotNeeded);
                
                /* Determine time of issuance of request. */
                var issuedDateTime = CurrentDateTime.Instance.Get();
                // The same timestamp goes to the draft and to the issuedAt parameter, so the
                // in-memory draft matches the stored row.
                customerModificationRequestDraft.IssuedDateTime = issuedDateTime;

                /* Add new customer modification request. */
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertNewCustomerModificationRequest,
                    cacheCommand: true,
                    parameters:
                    new DbParameter[]
                    {
                        new DbIntParameter("cmrId", customerModificationRequestInternalId),
                        new DbIntParameter("answerInternalId", formAnswer?.AnswerInternalId),
                        new DbIntParameter("issuedBy", customerModificationRequestDraft.IssuedBy.UserInternalId),
                        new DbDateTimeParameter("issuedAt", issuedDateTime),
                        new DbIntParameter("customerId", customerInternalId),
                        new DbStringParameter("approvalStatus", customerApprovalStatus),
                        new DbStringParameter("processingStatus", customerApprovalProcessingStatusToDbValueConverter.Convert(CustomerApprovalProcessingStatus.Created)),
                    });

                /* Add assignment(s) of customer to sales team(s). */
                if (customerModificationRequestDraft.CustomerToSalesTeamAssignments.IsLoaded)
                {
                    // Assignment rows are written only when the assignment collection is loaded;
                    // an unloaded collection adds no assignment rows.
                    foreach (var customerToSalesTeamAssignment in customerModificationRequestDraft.CustomerToSalesTeamAssignments)
                    {
                        // The stored flag is the inverse of Assigned; a team with Assigned false
                        // is stored with CMRSTA_Unassign true.
                        var customerModificationRequestToSTAssignmentUnassign = !customerToSalesTeamAssignment.Assigned;

                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            InsertNewCustomerModificationRequestSTAssignment,
                            cacheCommand: true,
                            parameters:
                            new DbParameter[]
                            {
                                new DbIntParameter("cmrId", customerModificationRequestInternalId),
                                new DbStringParameter("stId", $"{customerToSalesTeamAssignment.SalesTeam.SalesTeamInternalId}"),
                                new DbBoolParamter("cmrstaUnassign", customerModificationRequestToSTAssignmentUnassign),
                                new DbBoolParamter("approvalRequired", customerToSalesTeamAssignment.RequiresApproval),
                            });
                    }
                }

                /* Add modifications specified for request. */
                foreach (var customerModification in customerModificationRequestDraft.Modifications)
                {
                    // A data row id is requested separately for each modification, after the
                    // previous row has been inserted in the same transaction, and it is scoped by
                    // the request id.
                    var customerModificationInternalId = databaseIdGenerator.GenerateMaxPlusOneId(
                        Infrastructure.Database.IdGenerator.DatabaseTable.CustomerModificationRequestData,
                        customerModificationRequestInternalId);

                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertNewCustomerModificationRequestData,
                        cacheCommand: true,
                        parameters:
                        new DbParameter[]
                        {
                            new DbIntParameter("cmrId", customerModificationRequestInternalId),
                            new DbIntParameter("cmrdId", customerModificationInternalId),
                            new DbStringParameter("fieldId", customerFieldToDbValueConverter.Convert(customerModification.ModifiedField)),
                            new DbIntParameter("stId", customerModification.SalesTeamId),
                            new DbStringParameter("oldValue", customerModification.OldDbValue),
                            new DbStringParameter("newValue", customerModification.NewDbValue),
                            new DbBoolParamter("approvalRequired", customerModification.RequiresApproval),
                        });
                }

                /* If request is modification request for new customer, save internal id of customer also. */
                if (!saveAsDraft)
                {
                    // Only final saves get the reserved customer, address and contact id rows.
                    AddReservedIdRows(databaseIdGenerator, customerFieldToDbValueConverter, customerModificationRequestDraft, customerModificationRequestInternalId);
                }
            });

            // The id is written back only after the transaction call returns; if that call throws,
            // this line is not reached and the draft keeps its null id.
            customerModificationRequestDraft.CustomerModificationRequestInternalId = customerModificationRequestInternalId;
            customerModificationRequestDraft.InitCollection();

            // SaveAsFinal wraps this id in a CustomerModificationRequest, while Save discards it.
            return customerModificationRequestInternalId;
        }

        /// <summary>
        /// Updates a stored request in one transaction. Status follows the same three-way choice as
        /// SaveNewRequest. Assignments are replaced as a whole, data rows dropped from the draft
        /// are deleted, existing rows are updated and new rows are inserted with their ids written
        /// back.
        /// </summary>
        private static void UpdateRequest(CustomerModificationRequestDraft customerModificationRequestDraft, FormAnswer formAnswer, bool saveAsDraft)
        {
            // The generator here supplies ids only for newly added data rows and for reserved
            // rows, because the request id already exists.
            var databaseIdGenerator = new Infrastructure.Database.IdGenerator.DatabaseIdGenerator(customerModificationRequestDraft.IssuedBy.Device);
            var customerApprovalStatusToDbValueConverter = new CustomerApprovalStatusToDbValueConverter();
            var customerFieldToDbValueConverter = new CustomerFieldToDbValueConverter();

            // The form answer changes, request update, assignment replacement and data row changes
            // all commit or roll back together.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                /* Save form answer if any form is attached to request, otherwise, delete form if wasn't attached, but had
                 * previously attached */
                if (formAnswer != null)
                {
                    // Saving the passed answer before the request update lets that update store
                    // its AnswerInternalId as FA_ID.
                    formAnswer.SaveAsCusRequestAnswer(customerModificationRequestDraft.IssuedBy, saveAsDraft);
                    customerModificationRequestDraft.FormAnswer = formAnswer;
                }
                else
                {
                    // No answer was passed, so a form answer the draft had before is deleted, and
                    // the update below stores a null FA_ID.
                    if (customerModificationRequestDraft.FormAnswer != null)
                    {
                        customerModificationRequestDraft.FormAnswer.DeleteFormForCusRequest();
                    }
                }

                /* Prepare approval status. */
                var customerApprovalStatus =
                    saveAsDraft ?
                    customerApprovalStatusToDbValueConverter.Convert(CustomerApprovalStatus.Draft) :
                    customerModificationRequestDraft.RequiresApproval() ?
                        customerApprovalStatusToDbValueConverter.Convert(CustomerApprovalStatus.AwaitingApproval) :
                        customerApprovalStatusToDbValueConverter.Convert(CustomerApprovalStatus.ApprovalNotNeeded);

                /* Update customer modification request including required approval field. */
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    UpdateCustomerModificationRequest,
                    cacheCommand: true,
                    parameters:
                        new DbParameter[]
                        {
                            new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId),
                            new DbStringParameter("approvalStatus", customerApprovalStatus),
                            new DbIntParameter("answerInternalId", formAnswer?.AnswerInternalId),
                        });

                /* Update collection of sales teams assigned to customer if such update was requrired. */
                if (customerModificationRequestDraft.CustomerToSalesTeamAssignments.IsLoaded)
                {
                    /* Delete data about sales team assignments. */
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        DeleteNewCustomerModificationRequestSTAssignment,
                        cacheCommand: true,
                        parameters: new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId));

                    /* Add assignment(s) of customer to sales team(s). */
                    foreach (var customerToSalesTeamAssignment in customerModificationRequestDraft.CustomerToSalesTeamAssignments)
                    {
                        // As on insert, an assignment with Assigned false is stored with
                        // CMRSTA_Unassign true.
                        var customerModificationRequestToSTAssignmentUnassign = !customerToSalesTeamAssignment.Assigned;

                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            InsertNewCustomerModificationRequestSTAssignment,
                        cacheCommand: true,
                            parameters:
                                new DbParameter[]
                                {
                                    new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId),
                                    new DbStringParameter("stId", $"{customerToSalesTeamAssignment.SalesTeam.SalesTeamInternalId}"),
                                    new DbBoolParamter("cmrstaUnassign", customerModificationRequestToSTAssignmentUnassign),
                                    new DbBoolParamter("approvalRequired", customerToSalesTeamAssignment.RequiresApproval),
                                });
                    }
                }

                // This LINQ query is lazy and is enumerated by string.Join below, before the loop
                // assigns ids to new modifications. The kept list therefore holds only rows stored
                // by earlier saves.
                var currentExistingModificationInternalIds = 
                    customerModificationRequestDraft.Modifications
                    .Where(x => x.CustomerModificationInternalId != null)
                    .Select(x => x.CustomerModificationInternalId.Value);

                /* Delete data about particular modifications. */
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    DeleteSpecifiedNewCustomerModificationRequestData.Replace(
                        CustomerModificationRequestDataInternalIdsMacro,
                        string.Join(",", currentExistingModificationInternalIds)),
                    cacheCommand: true,
                    parameters: new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId));

                /* Update or add modifications specified for request. */
                foreach (var customerModification in customerModificationRequestDraft.Modifications)
                {
                    // A modification with an id already has a row from an earlier save, so that
                    // row is updated in place.
                    if (customerModification.CustomerModificationInternalId != null)
                    {
                        /* Update modification. */
                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            UpdateNewCustomerModificationRequestData,
                            cacheCommand: true,
                            parameters:
                            new DbParameter[]
                            {
                                new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId),
                                new DbIntParameter("cmrdId", customerModification.CustomerModificationInternalId),
                                new DbStringParameter("fieldId", customerFieldToDbValueConverter.Convert(customerModification.ModifiedField)),
                                new DbIntParameter("stId", customerModification.SalesTeamId),
                                new DbStringParameter("oldValue", customerModification.OldDbValue),
                                new DbStringParameter("newValue", customerModification.NewDbValue),
                                new DbBoolParamter("approvalRequired", customerModification.RequiresApproval),
                            });
                    }
                    else
                    {
                        /* Add modification. */
                        var customerModificationDataInternalId = databaseIdGenerator.GenerateMaxPlusOneId(
                        Infrastructure.Database.IdGenerator.DatabaseTable.CustomerModificationRequestData,
                        customerModificationRequestDraft.CustomerModificationRequestInternalId.Value);

                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            InsertNewCustomerModificationRequestData,
                            cacheCommand: true,
                            parameters:
                            new DbParameter[]
                            {
                                new DbIntParameter("cmrId", customerModificationRequestDraft.CustomerModificationRequestInternalId),
                                new DbIntParameter("cmrdId", customerModificationDataInternalId),
                                new DbStringParameter("fieldId", customerFieldToDbValueConverter.Convert(customerModification.ModifiedField)),
                                new DbIntParameter("stId", customerModification.SalesTeamId),
                                new DbStringParameter("oldValue", customerModification.OldDbValue),
                                new DbStringParameter("newValue", customerModification.NewDbValue),
                                new DbBoolParamter("approvalRequired", customerModification.RequiresApproval),
                            });

                        // The generated id is written back to the modification, so the next save
                        // of this draft updates the row instead of inserting it again.
                        customerModification.CustomerModificationInternalId = customerModificationDataInternalId;
                    }
                }

                // A final save adds the reserved id rows after the modifications, taking data row
                // ids after those just written.
                if (!saveAsDraft)
                    AddReservedIdRows(databaseIdGenerator, customerFieldToDbValueConverter, customerModificationRequestDraft, customerModificationRequestDraft.CustomerModificationRequestInternalId.Value);
            });
        }

        /// <summary>
        /// Adds data rows that carry pre-generated ids for the entities approval must create. A new
        /// customer gets a Customer id, and a missing default address or contact gets an address or
        /// contact id when the draft modifies that kind of field. Each row has no sales team, no
        /// old value and approvalRequired false.
        /// </summary>
        private static void AddReservedIdRows(Infrastructure.Database.IdGenerator.DatabaseIdGenerator databaseIdGenerator, CustomerFieldToDbValueConverter customerFieldToDbValueConverter, CustomerModificationRequestDraft customerModificationRequestDraft, int customerModificationRequestInternalId)
        {
            // This is null both when the draft has no customer and when the customer's id is null,
            // and both count as a new customer below.
            var customerInternalId = customerModificationRequestDraft.Customer?.CustomerInternalId;

            // A new customer gets an InternalCustomerId row whose new value is a reserved Customer
            // table id.
            if (customerInternalId == null)
            {
                var cusInternalIdCusRequestDataInternalId = databaseIdGenerator.GenerateMaxPlusOneId(
                Infrastructure.Database.IdGenerator.DatabaseTable.CustomerModificationRequestData,
                customerModificationRequestInternalId);
                // The reserved id is stored as text in CMRD_NewValue; an id of 1042 is stored as
                // "1042".
                var cusInternalIdCustomerInternalId = databaseIdGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.Customer);

                DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertNewCustomerModificationRequestData,
                    cacheCommand: true,
                    parameters:
                    new DbParameter[]
                    {
                    new DbIntParameter("cmrId", customerModificationRequestInternalId),
                    new DbIntParameter("cmrdId", cusInternalIdCusRequestDataInternalId),
                    new DbStringParameter("fieldId", customerFieldToDbValueConverter.Convert(CustomerField.InternalCustomerId)),
                    new DbIntParameter("stId"),
                    new DbStringParameter("oldValue"),
                    new DbStringParameter("newValue", cusInternalIdCustomerInternalId.ToString()),
                    new DbBoolParamter("approvalRequired", false),
                    });
            }

            /* Get internal id of address that is to become default address upon approving the customer. */
            var defaultCustomerAddressInternalId = customerInternalId == null
                ? null
                : DatabaseContext.Current.Database.ExecuteScalar<int?>(
                    SelectCustomerDefaultAddressIdStatement,
                    cacheCommand: false,
                    parameters: new DbIntParameter("customerId", customerInternalId.Value));

            // For a new customer the default address id is null without a query. For example, a
            // change to City on a customer with no default address adds the row, a customer with a
            // default address gets none, and a draft that changes only Phone adds no address row.
            if (CusAddressFields.Any(x => customerModificationRequestDraft.Modifications.Any(y => y.ModifiedField == x)) && defaultCustomerAddressInternalId == null)
            {
                /* At least one new address field will be created for the customer, and the customer has no default
                 * address assigned at the moment of creating modification request. This means that in the process
                 * of approval of modification request, new address needs to be added to the customer and it needs
                 * to be assigned as default. For this reason we are adding CUS_InternalCustomerAddressId as 
                 * modification request data with new value being generated internal id for the address. */
                var cusInternalIdCusRequestDataInternalId = databaseIdGenerator.GenerateMaxPlusOneId(
                Infrastructure.Database.IdGenerator.DatabaseTable.CustomerModificationRequestData,
                customerModificationRequestInternalId);
                // The reserved address id comes from the CustomerAddress table sequence and
                // becomes the new value of the InternalCustomerAddressId row.
                var cusInternalIdCustomerAddressInternalId = databaseIdGenerator.GenerateTabId(
                    Infrastructure.Database.IdGenerator.DatabaseTable.CustomerAddress);

                DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertNewCustomerModificationRequestData,
                    cacheCommand: true,
                    parameters:
                    new DbParameter[]
                    {
                    new DbIntParameter("cmrId", customerModificationRequestInternalId),
                    new DbIntParameter("cmrdId", cusInternalIdCusRequestDataInternalId),
                    new DbStringParameter("fieldId", customerFieldToDbValueConverter.Convert(CustomerField.InternalCustomerAddressId)),
                    new DbIntParameter("stId"),
                    new DbStringParameter("oldValue"),
                    new DbStringParameter("newValue", cusInternalIdCustomerAddressInternalId.ToString()),
                    new DbBoolParamter("approvalRequired", false),
                    });
            }

            /* Get internal id of contact that is to become default contact after approving the customer. */
            var defaultCustomerContactInternalId = customerInternalId == null
                ? null
                : DatabaseContext.Current.Database.ExecuteScalar<int?>(
                    SelectCustomerDefaultContactIdStatement,
                    cacheCommand: false,
                    parameters: new DbIntParameter("customerId", customerInternalId.Value));

            // Same rule as for addresses: a new customer, or an existing customer without a
            // default contact, gets a row as soon as one Phone, MobilePhone, Fax or Email change
            // is present.
            if (CusContactFields.Any(x => customerModificationRequestDraft.Modifications.Any(y => y.ModifiedField == x)) && defaultCustomerContactInternalId == null)
            {
                /* At least one new contact field will be created for the customer, and the customer has no default
                 * contact assigned at the moment of creating modification request. This means that in the process
                 * of approval of modification request, new contact needs to be added to the customer and it needs
                 * to be assigned as default. For this reason we are adding CUS_InternalCustomerContactId as modification
                 * request data with new value being generated internal id for the contact. */
                var customerModificationRequestDataInternalId = databaseIdGenerator.GenerateMaxPlusOneId(
                Infrastructure.Database.IdGenerator.DatabaseTable.CustomerModificationRequestData,
                customerModificationRequestInternalId);
                // The reserved contact id comes from the CustomerContact table sequence and is
                // stored as text in the InternalCustomerContactId row.
                var customerContactInternalId = databaseIdGenerator.GenerateTabId(
                    Infrastructure.Database.IdGenerator.DatabaseTable.CustomerContact);

                DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertNewCustomerModificationRequestData,
                    cacheCommand: true,
                    parameters:
                    new DbParameter[]
                    {
                    new DbIntParameter("cmrId", customerModificationRequestInternalId),
                    new DbIntParameter("cmrdId", customerModificationRequestDataInternalId),
                    new DbStringParameter("fieldId", customerFieldToDbValueConverter.Convert(CustomerField.InternalCustomerContactId)),
                    new DbIntParameter("stId"),
                    new DbStringParameter("oldValue"),
                    new DbStringParameter("newValue", customerContactInternalId.ToString()),
                    new DbBoolParamter("approvalRequired", false),
                    });
            }
        }



        /// <summary>
        /// Reads one data row, maps its field id back to a CustomerField and that field to a
        /// CustomerFieldType, and builds the matching subtype. It returns null when the field has
        /// no type or the type has no case below.
        /// </summary>
        internal CustomerModification GetCustomerModification(int customerModificationRequestInternalId, int customerModificationInternalId)
        {
            CustomerModification result = null;
            var customerFieldConverter = new CustomerFieldConverter();

            string customerFieldId = null;
            string value = null;

            // Only the field id and the effective value are read here; the subtype objects receive
            // just the two ids.
            using (var dbRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                CustomerModificationStatement,
                cacheCommand: true,
                parameters:
                    new DbParameter[]
                    {
                        new DbIntParameter("cmrId", customerModificationRequestInternalId),
                        new DbIntParameter("cmrdId", customerModificationInternalId),
                    }))
            {
                customerFieldId = dbRow.GetStringValue("CMRD_FieldID");
                value = dbRow.GetStringValue("Value");
            }

            // The inverse of the conversion used when the row was written, turning the stored
            // string back into a CustomerField.
            var customerField = this._customerFieldToDbValueConverter.Convert(customerFieldId);
            var customerFieldType = customerFieldConverter.GetCustomerFieldType(customerField);

            // A field without a type leaves result null, which is returned as is.
            if (customerFieldType != null)
            {
                switch (customerFieldType.Value)
                {
                    case CustomerFieldType.Text:
                        result = new CustomerModificationOfTypeText(customerModificationRequestInternalId, customerModificationInternalId);
                        break;
                    case CustomerFieldType.Decimal:
                        result = new CustomerModificationOfTypeDecimal(customerModificationRequestInternalId, customerModificationInternalId);
                        break;
                    case CustomerFieldType.Integer:
                        result = new CustomerModificationOfTypeInteger(customerModificationRequestInternalId, customerModificationInternalId);
                        break;
                    case CustomerFieldType.Codelist:
                        result = new CustomerModificationOfTypeCodelist(customerModificationRequestInternalId, customerModificationInternalId);
                        break;
                    case CustomerFieldType.ClassificationNode:
                        // For a classification field, the stored value is a classification node
                        // id, taken from the new value or else the old one.
                        int classificationInternalId;

                        // int.Parse throws if that value is null or not an integer.
                        using (var dbRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                            CustomerClassificationStatement,
                            cacheCommand: true,
                            parameters: new DbIntParameter("chnId", int.Parse(value))))
                        {
                            // The node's classification id is read through Nullable.Value, which
                            // throws if CH_ID is null.
                            classificationInternalId = dbRow.GetIntValue("CH_ID").Value;
                        }

                        result = new CustomerModificationOfTypeClassificationNode(
                            customerModificationRequestInternalId,
                            customerModificationInternalId,
                            new Classification(classificationInternalId));

                        break;
                    // Any other field type leaves result null.
                    default:
                        /* No action. */
                        break;
                }
            }

            return result;
        }
        /// <summary>
        /// Only builds the assignment object from the two ids; no database access happens here.
        /// </summary>
        public CustomerToSalesTeamAssignment GetCustomerToSalesTeamAssignment(int customerModificationRequestInternalId, int salesTeamId)
        {
            return new CustomerToSalesTeamAssignment(customerModificationRequestInternalId, salesTeamId);
        }
    }
}
