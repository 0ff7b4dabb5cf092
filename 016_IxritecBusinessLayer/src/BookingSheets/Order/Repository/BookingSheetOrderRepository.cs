/*
 * Writes booking sheet orders to the database. Each full Save overload stores the header and then
 * rewrites the child data for one order kind: product rows, budget commitments, incentive
 * products, recipients and changed rebate values. The Cancel overloads mark the header as
 * cancelled. The four full Save overloads do their writes inside one ExecuteWithinTransaction
 * delegate. The first step there is always SaveHeader, which creates or updates the header and
 * returns the internal id that every later delete and insert is keyed on. Child data is replaced,
 * not merged: stored rows for the header id are deleted and the currently filled items are
 * inserted again. Budget totals are reloaded only after the delegate has returned.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    using System;
    using System.Linq;
    using Budgets.Repository;
    using Ixritec.BusinessLayer.Users;
    using Ixritec.BusinessLayer.Codelists;
    using Definition;
    using Infrastructure;
    using Activities;
    using Customers;
    using Infrastructure.Database;
    using Infrastructure.Database.DbWrappers;
    using Infrastructure.Database.IdGenerator;
    using Infrastructure.Exceptions.Configurations;
    using Products;

    /// <summary>
    /// Class representing repository for booking sheet orders
    /// </summary>
    class BookingSheetOrderRepository
    {
        #region Queries

        private const string InsertBookingSheetOrderHeaderStatement =
            @"
         insert into BookingSheetOrderHeader(
            BSOH_ID,
            BS_ID,
            BSOH_Status,
            BSOH_DateSuggested,
            BSOH_DateConfirmed,
            BSOH_SuggestedTotal,
            BSOH_FinalTotal,
            BSOH_PONumber,
            BSOH_CL1,
            BSOH_CL2,
            BSOH_CL3,
            BSOH_CL4,
            BSOH_CL5,
            BSOH_CL6,
            BSOH_TReserved,
            BSOH_LReserved,
            BSOH_NReserved,
            BSOH_TReserved2,
            BSOH_LReserved2,
            BSOH_NReserved2,
            CUS_ID,
            APP_ID,
            BSOH_SuggestedBy,
            BSOH_ConfirmedBy,
            BSOH_ContactName,
            BSOH_ContactSignature,
            BSOH_Note,
            AD_ID)
         values (
            @headerId,
            @bookingSheetId,
            @Status,
            @DateSuggested,
            @DateFinalized,
            @SuggestedTotal,
            @FinalTotal,
            @PONumber,
            @CL1,
            @CL2,
            @CL3,
            @CL4,
            @CL5,
            @CL6,
            @TReserved,
            @LReserved,
            @NReserved,
            @TReserved2,
            @LReserved2,
            @NReserved2,
            @customerId,
            @activityId,
            @SuggestedBy,
            @FinalizedBy,
            @ContactName,
            @ContactSignature,
            @Note,
            @activeDeploymentId)";

        private const string UpdateBookingSheetOrderHeaderStatement =
            @"
         update BookingSheetOrderHeader set
            BSOH_Status = @Status,
            APP_ID = @ActivityId,
            BSOH_DateConfirmed = @DateFinalized,
            BSOH_DateSuggested = @DateSuggested,
            BSOH_SuggestedTotal = @SuggestedTotal,
            BSOH_FinalTotal = @FinalTotal,
            BSOH_PONumber = @PONumber,
            BSOH_CL1 = @CL1,
            BSOH_CL2 = @CL2,
            BSOH_CL3 = @CL3,
            BSOH_CL4 = @CL4,
            BSOH_CL5 = @CL5,
            BSOH_CL6 = @CL6,
            BSOH_TReserved = @TReserved,
            BSOH_LReserved = @LReserved,
            BSOH_NReserved = @NReserved,
            BSOH_TReserved2 = @TReserved2,
            BSOH_LReserved2 = @LReserved2,
            BSOH_NReserved2 = @NReserved2,
            BSOH_ConfirmedBy = @FinalizedBy,
            BSOH_SuggestedBy = @SuggestedBy,
            BSOH_ContactName = @ContactName,
            BSOH_ContactSignature = @ContactSignature,
            BSOH_Note = @Note,
            AD_ID = @activeDeploymentId
         where BSOH_ID = @headerId";

        private const string InsertBookingSheetOrderRowStatement =
            @"
         insert into BookingSheetOrderRow(
            BSOH_ID,
            BSPG_ID,
            PRD_ID,
            BSOR_ProductName,
            BSOR_ProductLongName,
            BSOR_Paid,
            BSOR_UnitPrice,
            BSOR_SuggestedTotal,
            BSOR_FinalTotal,
            BSOR_SuggestedDiscountValue,
            BSOR_FinalDiscountValue,
            BSOR_CL1,
            BSOR_CL2,
            BSOR_CL3,
            BSOR_CL4,
            BSOR_CL5,
            BSOR_CL6,
            BSOR_TReserved,
            BSOR_LReserved,
            BSOR_NReserved,
            BSOR_TReserved2,
            BSOR_LReserved2,
            BSOR_NReserved2,
            BSOR_PackagingUnit,
            BSOR_SuggestedQty,
            BSOR_FinalQty)
         values (
            @headerId,
            @productGroupId,
            @productId,
            @ProductName,
            @ProductLongName,
            @Paid,
            @UnitPrice,
            @SuggestedTotal,
            @FinalTotal,
            @SuggestedDiscountValue,
            @FinalDiscountValue,
            @codelist1,
            @codelist2,
            @codelist3,
            @codelist4,
            @codelist5,
            @codelist6,
            @TReserved,
            @LReserved,
            @NReserved,
            @TReserved2,
            @LReserved2,
            @NReserved2,
            @PackagingUnit,
            @SuggestedQty,
            @FinalQty)";

        /// <summary>
        /// Each delivery date row carries the same header, product group and product ids as its
        /// order row. BSORDD_ID is added as a running number per product. The official save assigns
        /// it starting from 1.
        /// </summary>
        private const string InsertBookingSheetOrderRowDelDateStatement =
            @"
         insert into BookingSheetOrderRowDelDate(
            BSOH_ID,
            BSPG_ID,
            PRD_ID,
            BSORDD_ID,
            BSORDD_DeliveryDate,
            BSORDD_Qty)
         values (
            @headerId,
            @productGroupId,
            @productId,
            @delDateId,
            @DeliveryDate,
            @qty)";

        /// <summary>
        /// Incentive products are keyed only by header and product. Product name, long name and
        /// packaging unit are copied into the row at save time.
        /// </summary>
        private const string InsertBookingSheetOrderIncentiveProductStatement =
            @"
         insert into BookingSheetOrderIncentiveProduct(
            BSOH_ID,
            PRD_ID,
            BSOIP_ProductName,
            BSOIP_ProductLongName,
            BSOIP_PackagingUnit,
            BSOIP_Quantity)
         values (
            @headerId,
            @productId,
            @ProductName,
            @ProductLongName,
            @PackagingUnit,
            @Quantity)";

        /// <summary>
        /// Removes only those recipients of the order whose mail address is also listed for that
        /// order in EditableBookingSheetOrderRecipients. A recipient whose address is not listed
        /// there survives. Because of this subquery, the statement must run before the editable
        /// list for the order is cleared, or it would match nothing.
        /// </summary>
        private const string DeleteBookingSheetOrderEditableRecipientsStatement =
            @"
         delete from BookingSheetOrderRecipient
         where BSOH_ID = @bookingSheetOrderId
           and BSOR_Mail in (select EditableBookingSheetOrderRecipients.EBSOR_Mail 
                               from EditableBookingSheetOrderRecipients 
                              where EditableBookingSheetOrderRecipients.BSOH_ID = @bookingSheetOrderId)";

        /// <summary>
        /// BSOR_Sent is bound to null on every insert, so each recipient written here starts
        /// without a sent time.
        /// </summary>
        private const string InsertBookingSheetOrderRecipientStatement =
            @"
         insert into BookingSheetOrderRecipient(
            BSOH_ID,
            BSOR_Mail,
            BSOR_RecipientName,
            BSOR_Sent)
         values (
            @bookingSheetOrderId,
            @mail,
            @name,
            @sent)";

        /// <summary>
        /// Marks a mail address as editable for the order. On the next save, the editable-recipient
        /// delete statement uses these marks to decide which recipients to remove.
        /// </summary>
        private const string InsertBookingSheetOrderEditableRecipientsStatement =
            @"
         insert into EditableBookingSheetOrderRecipients(
            BSOH_ID,
            EBSOR_Mail)
         values (
            @bookingSheetOrderId,
            @mail)";

        /// <summary>
        /// This statement and the two below each clear every child row of one header. They run
        /// before that kind of child row is written again.
        /// </summary>
        private const string DeleteBookingSheetOrderRowStatement =
            @"
         delete from BookingSheetOrderRow
         where BSOH_ID = @headerId";

        private const string DeleteBookingSheetOrderRowDelDateStatement =
            @"
         delete from BookingSheetOrderRowDelDate
         where BSOH_ID = @headerId";

        private const string DeleteBookingSheetOrderIncentiveProductStatement =
            @"
         delete from BookingSheetOrderIncentiveProduct
         where BSOH_ID = @headerId";

        /// <summary>
        /// Only the activity, status, cancellation date and canceller are changed. Totals, rows,
        /// commitments and all other header columns keep their stored values.
        /// </summary>
        private const string CancelBookingSheetOrderHeaderStatement =
            @"
         update BookingSheetOrderHeader set
            APP_ID = @ActivityId,
            BSOH_Status = @Status,              
            BSOH_DateCancelled = @CancelledDate,
            BSOH_CancelledBy = @CancelledBy
         where BSOH_ID = @headerId";

        /// <summary>
        /// Used with the contains query below. SaveHeader runs this insert only when the select
        /// returns no row, so each saved header id is listed at most once by this code.
        /// </summary>
        private const string InsertTemporaryBookingSheetOrdersStatement =
            @"
         insert into TemporaryBookingSheetOrders
            (TBSOH_ID)
         values
            (@headerId)";

        private const string ContainsTemporaryBookingSheetOrdersStatement =
            @"      
         select 1 
         from TemporaryBookingSheetOrders
         where TBSOH_ID = @headerId";


        /// <summary>
        /// Stores one discount value per order, product group and rebate definition. The check and
        /// update statements below use the same three-part key, and the insert is only attempted
        /// after the check has found no row for that key.
        /// </summary>
        private const string InsertBookingSheetRebatesStatement =
            @"
         insert into BookingSheetOrderProductGroupDiscount
         (BSOH_ID,
          BSPG_ID,
          BSDD_ID,
          BSOPG_DiscountValue)
         values
         (@bookingSheetOrderId,
          @bookingSheetProductGroupId,
          @bookingSheetRebateDefinitionId,
          @bookingSheetRebateDefinitionDiscountValue)";

        /// <summary>
        /// Returns a single constant column when the key exists. CheckRebateIfExists only tests
        /// whether a row came back.
        /// </summary>
        private const string CheckRebateIfExistStatement =
            @"
         select 1
           from BookingSheetOrderProductGroupDiscount
          where BookingSheetOrderProductGroupDiscount.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderProductGroupDiscount.BSPG_ID = @bookingSheetProductGroupId
            and BookingSheetOrderProductGroupDiscount.BSDD_ID = @bookingSheetRebateDefinitionId";


        /// <summary>
        /// Only BSOPG_DiscountValue changes. The three ids in the WHERE clause identify the row and
        /// are never rewritten.
        /// </summary>
        private const string UpdateBookingSheetRebateDefinitionStatement =
            @"
         update BookingSheetOrderProductGroupDiscount set
            BSOPG_DiscountValue = @rebateDefinitionValue             
          where BookingSheetOrderProductGroupDiscount.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderProductGroupDiscount.BSPG_ID = @bookingSheetProductGroupId
            and BookingSheetOrderProductGroupDiscount.BSDD_ID = @bookingSheetRebateDefinitionId";
        #endregion
        /// <summary>
        /// One instance per repository, used by all four full Save overloads to delete and reinsert
        /// budget commitments. The official and confirmed suggested Cancel overloads create their
        /// own BudgetCommitmentRepository instead of using this field.
        /// </summary>
        private readonly BudgetCommitmentRepository _budgetCommitmentRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookingSheetOrderRepository"/> class.
        /// </summary>
        internal BookingSheetOrderRepository()
        {
            _budgetCommitmentRepository = new BudgetCommitmentRepository();
        }

        /// <summary>
        /// Saves the final booking sheet order.
        /// </summary>
        /// <param name="finalOfficialBookingSheetOrder">The final booking sheet order.</param>
        internal void Save(FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder)
        {
            // For a final official order only the recipients are written, and only when the
            // recipient collection has been loaded. An unloaded collection leaves the stored
            // recipients untouched. GetValueOrDefault yields 0 when the order has no internal id,
            // so the deletes and inserts would then target header id 0. No transaction is opened
            // here.
            if (finalOfficialBookingSheetOrder.BookingSheetOrderRecipients.IsLoaded)
            {
                // The two deletes must run in this order: the first finds the recipients to remove
                // through the editable list, which the second then clears. Example: a@x and b@x
                // are marked editable and c@x is not. The first delete removes a and b, the second
                // clears both marks, and c stays.
                this.DeleteBookingSheetOrderEditableRecipients(
                    finalOfficialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                this.DeleteBookingSheetOrderEditableRecipientsForBookingSheet(
                    finalOfficialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                // Read-only recipients are skipped. Each other recipient is written again by
                // InsertBookingSheetOrderRecipient, both to the recipient table and to the
                // editable list, so it will be replaceable on the next save.
                foreach (var recipient in finalOfficialBookingSheetOrder.BookingSheetOrderRecipients
                    .Where(x => !x.IsReadOnly))
                {
                    this.InsertBookingSheetOrderRecipient(
                        finalOfficialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                        recipient.Email,
                        recipient.Name);
                }
            }
        }

        /// <summary>
        /// Saves the final confirmed suggested booking sheet order.
        /// </summary>
        /// <param name="finalConfirmedSuggestedBookingSheetOrder">The final confirmed suggested booking sheet order.</param>
        internal void Save(FinalConfirmedSuggestedBookingSheetOrder finalConfirmedSuggestedBookingSheetOrder)
        {
            // Same recipient-only logic as the final official overload. Nothing else about the
            // order is written, and the id falls back to 0 through GetValueOrDefault.
            if (finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderRecipients.IsLoaded)
            {
                this.DeleteBookingSheetOrderEditableRecipients(
                    finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                this.DeleteBookingSheetOrderEditableRecipientsForBookingSheet(
                    finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                foreach (var recipient in finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderRecipients.Where(x => !x.IsReadOnly))
                {
                    this.InsertBookingSheetOrderRecipient(
                        finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                        recipient.Email,
                        recipient.Name);
                }
            }
        }

        /// <summary>
        /// Method return true if exist value from table BookingSheetOrderProductGroupDiscount data order by param bookingSheetOrderInternalId,bookingSheetProductGroupId, bookingSheetRebateDefinitionId
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">bookingSheetOrderInternalId</param>
        /// <param name="bookingSheetProductGroupId">bookingSheetProductGroupId</param>
        /// <param name="bookingSheetRebateDefinitionId">bookingSheetRebateDefinitionId</param>
        /// <returns></returns>
        internal bool CheckRebateIfExists(int bookingSheetOrderInternalId, int bookingSheetProductGroupId, int bookingSheetRebateDefinitionId)
        {
            // ExecuteQueryTopOne returns null when no row matches the three ids, so the answer
            // reduces to a null test. The using block disposes a returned row. A null resource in
            // a using statement is simply skipped by the language.
            using (var dbDataReaderRow = DatabaseContext.Current.Database
                                            .ExecuteQueryTopOne(
        CheckRebateIfExistStatement,
        true,
        new DbIntParameter("bookingSheetOrderId", bookingSheetOrderInternalId),
        new DbIntParameter("bookingSheetProductGroupId", bookingSheetProductGroupId),
        new DbIntParameter("bookingSheetRebateDefinitionId", bookingSheetRebateDefinitionId)))
            {
                return dbDataReaderRow != null;
            }
        }

        /// <summary>
        /// Save rebate definitions
        /// </summary>
        /// <param name="officialBookingSheetOrder"></param>
        private void SaveRebateDefinitions(OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            // Rebate definitions are read from every product group, not only from filled ones, so
            // the product groups are loaded first if they are not loaded yet.
            if (!officialBookingSheetOrder.ProductGroups.IsLoaded)
            {
                officialBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (var productGroup in officialBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                // The cast expects each group's RebateDefinitions to be an
                // EditableRebateDefinitionCollection. Any other type throws InvalidCastException
                // here, inside the caller's transaction delegate.
                var editableRebateDefinitionCollection = (EditableRebateDefinitionCollection)productGroup.RebateDefinitions;

                if (!editableRebateDefinitionCollection.IsLoaded)
                {
                    editableRebateDefinitionCollection.LoadItems();
                }

                // Only changed definitions are written. Each is upserted by key: an existing
                // order, group and rebate row is updated, otherwise a new row is inserted.
                // BookingSheetOrderInternalId.Value requires an id; when called from a Save
                // overload, SaveHeader has already set it.
                foreach (var editableRebateDefinition in editableRebateDefinitionCollection.ChangedEditableRebateDefinitions)
                {
                    if (CheckRebateIfExists(officialBookingSheetOrder.BookingSheetOrderInternalId.Value, productGroup.ProductGroupInternalId, editableRebateDefinition.RebateInternalId))
                    {
                        UpdateRebateDefinition(officialBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }
                    else
                    {
                        InsertRebateDefinition(officialBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }

                    // Called after the database write, so a definition's initial value is advanced
                    // only once its value has been stored. If an insert or update throws, the loop
                    // stops, and the definitions not yet reached are left as they were.
                    editableRebateDefinition.UpdateDbInitValue();
                }
            }
        }

        /// <summary>
        /// Save rebate definitions
        /// </summary>
        /// <param name="suggestedBookingSheetOrder"></param>
        private void SaveRebateDefinitions(SuggestedBookingSheetOrder suggestedBookingSheetOrder)
        {
            // Same per-group upsert of changed rebate values as the official overload, applied to
            // a suggested order's product groups and their editable rebate collections.
            if (!suggestedBookingSheetOrder.ProductGroups.IsLoaded)
            {
                suggestedBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (var productGroup in suggestedBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                var editableRebateDefinitionCollection = (EditableRebateDefinitionCollection)productGroup.RebateDefinitions;

                if (!editableRebateDefinitionCollection.IsLoaded)
                {
                    editableRebateDefinitionCollection.LoadItems();
                }

                foreach (var editableRebateDefinition in editableRebateDefinitionCollection.ChangedEditableRebateDefinitions)
                {
                    if (CheckRebateIfExists(suggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, productGroup.ProductGroupInternalId, editableRebateDefinition.RebateInternalId))
                    {
                        UpdateRebateDefinition(suggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }
                    else
                    {
                        InsertRebateDefinition(suggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }

                    editableRebateDefinition.UpdateDbInitValue();
                }
            }
        }

        /// <summary>
        /// Save rebate definitions
        /// </summary>
        /// <param name="finalSuggestedBookingSheetOrder"></param>
        private void SaveRebateDefinitions(FinalSuggestedBookingSheetOrder finalSuggestedBookingSheetOrder)
        {
            // Same per-group upsert of changed rebate values as the official overload, applied to
            // a final suggested order.
            if (!finalSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
            {
                finalSuggestedBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (var productGroup in finalSuggestedBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                var editableRebateDefinitionCollection = (EditableRebateDefinitionCollection)productGroup.RebateDefinitions;

                if (!editableRebateDefinitionCollection.IsLoaded)
                {
                    editableRebateDefinitionCollection.LoadItems();
                }

                foreach (var editableRebateDefinition in editableRebateDefinitionCollection.ChangedEditableRebateDefinitions)
                {
                    if (CheckRebateIfExists(finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, productGroup.ProductGroupInternalId, editableRebateDefinition.RebateInternalId))
                    {
                        UpdateRebateDefinition(finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }
                    else
                    {
                        InsertRebateDefinition(finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }

                    editableRebateDefinition.UpdateDbInitValue();
                }
            }
        }

        /// <summary>
        /// Save rebate definitions
        /// </summary>
        /// <param name="confirmedSuggestedBookingSheetOrder"></param>
        private void SaveRebateDefinitions(ConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder)
        {
            // Same per-group upsert of changed rebate values as the official overload, applied to
            // a confirmed suggested order.
            if (!confirmedSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
            {
                confirmedSuggestedBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (var productGroup in confirmedSuggestedBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                var editableRebateDefinitionCollection = (EditableRebateDefinitionCollection)productGroup.RebateDefinitions;

                if (!editableRebateDefinitionCollection.IsLoaded)
                {
                    editableRebateDefinitionCollection.LoadItems();
                }

                foreach (var editableRebateDefinition in editableRebateDefinitionCollection.ChangedEditableRebateDefinitions)
                {
                    if (CheckRebateIfExists(confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, productGroup.ProductGroupInternalId, editableRebateDefinition.RebateInternalId))
                    {
                        UpdateRebateDefinition(confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }
                    else
                    {
                        InsertRebateDefinition(confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value, editableRebateDefinition, productGroup);
                    }

                    editableRebateDefinition.UpdateDbInitValue();
                }
            }
        }

        /// <summary>
        /// Method insert rebate defineition to BookingSheetOrderProductGroupDiscount table
        /// </summary>
        /// <param name="bookingSheetOrderInternalId"></param>
        /// <param name="rebateDefinition"></param>
        /// <param name="bookingSheetProductGroup"></param>
        private void InsertRebateDefinition(int bookingSheetOrderInternalId, EditableRebateDefinition rebateDefinition, Definition.BookingSheetProductGroup bookingSheetProductGroup)
        {
            // The discount value goes in as a decimal next to the three ids that form the row key.
            // The order id is passed separately because the definition and group objects do not
            // carry it.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetRebatesStatement, false,
                new DbDecimalParameter("bookingSheetRebateDefinitionDiscountValue", rebateDefinition.Value),
                new DbIntParameter("bookingSheetOrderId", bookingSheetOrderInternalId),
                new DbIntParameter("bookingSheetProductGroupId", bookingSheetProductGroup.ProductGroupInternalId),
                new DbIntParameter("bookingSheetRebateDefinitionId", rebateDefinition.RebateInternalId),
                new DbDecimalParameter("bookingSheetRebateDefinitionMinQty", rebateDefinition.MinQty)
                );
        }

        /// <summary>
        /// Method update rebate defineition to BookingSheetOrderProductGroupDiscount table
        /// </summary>
        /// <param name="bookingSheetOrderInternalId"></param>
        /// <param name="rebateDefinition"></param>
        /// <param name="bookingSheetProductGroup"></param>
        private void UpdateRebateDefinition(int bookingSheetOrderInternalId, EditableRebateDefinition rebateDefinition, Definition.BookingSheetProductGroup bookingSheetProductGroup)
        {
            // Rewrites only the stored discount value. The order, group and rebate ids select the
            // row, so the check in SaveRebateDefinitions must have found this key first.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBookingSheetRebateDefinitionStatement, false,
                new DbDecimalParameter("rebateDefinitionValue", rebateDefinition.Value),
                new DbIntParameter("bookingSheetOrderId", bookingSheetOrderInternalId),
                new DbIntParameter("bookingSheetProductGroupId", bookingSheetProductGroup.ProductGroupInternalId),
                new DbIntParameter("bookingSheetRebateDefinitionId", rebateDefinition.RebateInternalId)
                );
        }


        /// <summary>
        /// Saves the order.
        /// </summary>
        /// <param name="officialBookingSheetOrder">The booking sheet order.</param>
        /// <param name="user">The user saving the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Official booking sheet order.</returns>
        internal OfficialBookingSheetOrder Save(OfficialBookingSheetOrder officialBookingSheetOrder, User user, CustomerActivity activity)
        {
            // The time is read once, before the transaction. The header's confirmed date and the
            // FinalizedDate set on the object below therefore hold the same value.
            var now = CurrentDateTime.Instance.Get();

            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // SaveHeader returns a new id when the order had none and the existing id
                // otherwise. Assigning it back is what lets every later step use
                // BookingSheetOrderInternalId.Value. An official order is saved straight as final:
                // the three suggested arguments are null, and the confirmed user, date and value
                // are the current user, now and ConfirmedValue.
                officialBookingSheetOrder.BookingSheetOrderInternalId = this.SaveHeader(
                    officialBookingSheetOrder.BookingSheetOrderInternalId,
                    officialBookingSheetOrder.BookingSheetDefinition,
                    officialBookingSheetOrder.BookingSheetPONumber,
                    officialBookingSheetOrder.Codelist1Value,
                    officialBookingSheetOrder.Codelist2Value,
                    officialBookingSheetOrder.Codelist3Value,
                    officialBookingSheetOrder.Codelist4Value,
                    officialBookingSheetOrder.Codelist5Value,
                    officialBookingSheetOrder.Codelist6Value,
                    officialBookingSheetOrder.TextField,
                    officialBookingSheetOrder.IntegerField,
                    officialBookingSheetOrder.DecimalField,
                    officialBookingSheetOrder.TextField2,
                    officialBookingSheetOrder.IntegerField2,
                    officialBookingSheetOrder.DecimalField2,
                    officialBookingSheetOrder.Customer,
                    activity,
                    user,
                    officialBookingSheetOrder.ContactName,
                    officialBookingSheetOrder.ContactSignature,
                    officialBookingSheetOrder.Note,
                    null,
                    null,
                    null,
                    user.UserInternalId,
                    now,
                    officialBookingSheetOrder.ConfirmedValue,
                    BookingSheetOrderStatus.Final);

                // These in-memory fields are set inside the delegate right after the header write.
                // They already hold the new values if a later step in the delegate throws.
                officialBookingSheetOrder.Activity = activity;
                officialBookingSheetOrder.FinalizedBy = user;
                officialBookingSheetOrder.FinalizedDate = now;

                // Old rows, their delivery dates and the order's budget commitments are all
                // removed before the loop inserts them again. The stored rows then match exactly
                // the currently filled products, and a product that was emptied leaves nothing
                // behind.
                this.DeleteBookingSheetOrderRows(officialBookingSheetOrder.BookingSheetOrderInternalId.Value);
                this.DeleteBookingSheetOrderRowDelDateRows(officialBookingSheetOrder.BookingSheetOrderInternalId.Value);
                this._budgetCommitmentRepository.DeleteCommitment(officialBookingSheetOrder);

                if (!officialBookingSheetOrder.ProductGroups.IsLoaded)
                {
                    officialBookingSheetOrder.ProductGroups.LoadItems();
                }

                // Only product groups and products reported as filled produce data. Each filled
                // product yields one order row, one budget commitment and its dated delivery
                // dates.
                foreach (var productGroup in officialBookingSheetOrder.ProductGroups.FilledProductGroups)
                {
                    if (!productGroup.OfficialBookingSheetOrderProducts.IsLoaded)
                    {
                        productGroup.OfficialBookingSheetOrderProducts.LoadItems();
                    }

                    foreach (var filledProduct in productGroup.OfficialBookingSheetOrderProducts.FilledProducts)
                    {
                        // Official rows have no suggested quantity and no suggested discount, so
                        // both are passed as null. The suggested value is still passed. Each
                        // codelist item is reduced to its internal id, or null when that codelist
                        // is unset.
                        this.InsertBookingSheetOrderRow(
                            officialBookingSheetOrder.BookingSheetOrderInternalId.Value,
                            productGroup.ProductGroupInternalId,
                            filledProduct.Product,
                            filledProduct.Codelist1Value == null ? (int?)null : filledProduct.Codelist1Value.CodelistItemInternalId,
                            filledProduct.Codelist2Value == null ? (int?)null : filledProduct.Codelist2Value.CodelistItemInternalId,
                            filledProduct.Codelist3Value == null ? (int?)null : filledProduct.Codelist3Value.CodelistItemInternalId,
                            filledProduct.Codelist4Value == null ? (int?)null : filledProduct.Codelist4Value.CodelistItemInternalId,
                            filledProduct.Codelist5Value == null ? (int?)null : filledProduct.Codelist5Value.CodelistItemInternalId,
                            filledProduct.Codelist6Value == null ? (int?)null : filledProduct.Codelist6Value.CodelistItemInternalId,
                            filledProduct.TextField,
                            filledProduct.IntegerField,
                            filledProduct.DecimalField,
                            filledProduct.TextField2,
                            filledProduct.IntegerField2,
                            filledProduct.DecimalField2,
                            filledProduct.Unit.Name,
                            null,
                            filledProduct.ConfirmedQty,
                            filledProduct.BasePrice,
                            filledProduct.SuggestedValue,
                            filledProduct.ConfirmedValue,
                            null,
                            filledProduct.ConfirmedRebate);

                        // The commitment is inserted right after its row, inside the same
                        // transaction, so rows and commitments are written together.
                        this._budgetCommitmentRepository.InsertCommitment(officialBookingSheetOrder, filledProduct);

                        if (!filledProduct.DeliveryDates.IsLoaded)
                        {
                            filledProduct.DeliveryDates.LoadItems();
                        }

                        // Delivery date ids are numbered per product and advance only for entries
                        // that have a date. Example: filled entries A with a date, B without a
                        // date and C with a date are stored as ids 1 and 2, and B is not stored. A
                        // missing quantity is stored as 0.
                        int index = 1;
                        foreach (var deliveryDate in filledProduct.DeliveryDates.FilledDeliveryDates)
                        {
                            if (deliveryDate.Date.HasValue)
                            {
                                this.InsertBookingSheetOrderRowDelDate(
                                                    officialBookingSheetOrder.BookingSheetOrderInternalId.Value,
                                                    productGroup.ProductGroupInternalId,
                                                    filledProduct.Product,
                                                    index,
                                                    deliveryDate.Date.Value,
                                                    deliveryDate.Quantity.GetValueOrDefault());

                                index++;
                            }
                        }
                    }
                }

                // Incentive products are replaced the same way as rows: delete every one for the
                // header, then insert each filled one. A missing quantity is stored as 0, and the
                // unit name comes from its Unit.
                this.DeleteBookingSheetOrderIncentiveProduct(officialBookingSheetOrder.BookingSheetOrderInternalId.Value);

                if (!officialBookingSheetOrder.EditableIncentiveProducts.IsLoaded)
                {
                    officialBookingSheetOrder.EditableIncentiveProducts.LoadItems();
                }

                foreach (var incentiveProduct in officialBookingSheetOrder.EditableIncentiveProducts.FilledInceniveProducts)
                {
                    this.InsertBookingSheetOrderIncentiveProduct(
                        officialBookingSheetOrder.BookingSheetOrderInternalId.Value,
                        incentiveProduct.Product,
                        incentiveProduct.Quantity.GetValueOrDefault(),
                        incentiveProduct.Unit.Name);
                }

                // Save editable recipients only when they were loaded
                if (officialBookingSheetOrder.BookingSheetOrderRecipients.IsLoaded)
                {
                    // Same steps as SaveRecipients for an official order, written inline. Here
                    // .Value is used because SaveHeader has just set the id in this delegate.
                    this.DeleteBookingSheetOrderEditableRecipients(
                        officialBookingSheetOrder.BookingSheetOrderInternalId.Value);

                    this.DeleteBookingSheetOrderEditableRecipientsForBookingSheet(
                        officialBookingSheetOrder.BookingSheetOrderInternalId.Value);

                    foreach (var recipient in officialBookingSheetOrder.BookingSheetOrderRecipients.Where(x => !x.IsReadOnly))
                    {
                        this.InsertBookingSheetOrderRecipient(
                            officialBookingSheetOrder.BookingSheetOrderInternalId.Value,
                            recipient.Email,
                            recipient.Name);
                    }
                }
                // Changed rebate values are written last, after rows, incentive products and
                // recipients, still inside the transaction delegate.
                SaveRebateDefinitions(officialBookingSheetOrder);
            });
            // Runs after ExecuteWithinTransaction has returned. It reloads totals for each product
            // that has a budget territory assignment, across all product groups rather than only
            // filled ones, so the new commitments are reflected.
            ReloadBudgetTotals(officialBookingSheetOrder);
            return officialBookingSheetOrder;
        }

        /// <summary>
        /// Saves the order.
        /// </summary>
        /// <param name="suggestedBookingSheetOrder">The booking sheet order.</param>
        /// <param name="user">The user saving the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Suggested or finalized suggested booking sheet order.</returns>
        internal BookingSheetOrder Save(SuggestedBookingSheetOrder suggestedBookingSheetOrder, User user, CustomerActivity activity)
        {
            // Stays null unless SaveStatus is Suggested or Final. Any other status makes this
            // method return null after all the writes have been done.
            BookingSheetOrder bookingSheetOrder = null;
            DateTime now = CurrentDateTime.Instance.Get();

            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // The header arguments depend on SaveStatus. For Suggested, the suggester is the
                // current user and the date is now, and the three final arguments are null. For
                // Final, the order's existing suggester id (null if none) and date are kept, and
                // the current user, now and ConfirmedValue are written as final. The suggested
                // total is written only when at least one filled suggested product group exists;
                // otherwise it is null.
                suggestedBookingSheetOrder.BookingSheetOrderInternalId = this.SaveHeader(
                    suggestedBookingSheetOrder.BookingSheetOrderInternalId,
                    suggestedBookingSheetOrder.BookingSheetDefinition,
                    suggestedBookingSheetOrder.BookingSheetPONumber,
                    suggestedBookingSheetOrder.Codelist1Value,
                    suggestedBookingSheetOrder.Codelist2Value,
                    suggestedBookingSheetOrder.Codelist3Value,
                    suggestedBookingSheetOrder.Codelist4Value,
                    suggestedBookingSheetOrder.Codelist5Value,
                    suggestedBookingSheetOrder.Codelist6Value,
                    suggestedBookingSheetOrder.TextField,
                    suggestedBookingSheetOrder.IntegerField,
                    suggestedBookingSheetOrder.DecimalField,
                    suggestedBookingSheetOrder.TextField2,
                    suggestedBookingSheetOrder.IntegerField2,
                    suggestedBookingSheetOrder.DecimalField2,
                    suggestedBookingSheetOrder.Customer,
                    activity,
                    user,
                    suggestedBookingSheetOrder.ContactName,
                    suggestedBookingSheetOrder.ContactSignature,
                    suggestedBookingSheetOrder.Note,

                      //SuggestedBy
                    suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Suggested ? user.UserInternalId : (suggestedBookingSheetOrder.SuggestedBy != null ? suggestedBookingSheetOrder.SuggestedBy.UserInternalId : (int?)null),
                    suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Suggested ? now : suggestedBookingSheetOrder.SuggestedDate,
                    suggestedBookingSheetOrder.ProductGroups.FilledSuggestedProductGroups.Any() ? suggestedBookingSheetOrder.SuggestedValue : null,

                    //Final
                    suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Final ? user.UserInternalId : (int?)null,
                    suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Final ? now : (DateTime?)null,
                    suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Final ? suggestedBookingSheetOrder.ConfirmedValue : null,
                    suggestedBookingSheetOrder.SaveStatus);

                // Only a Suggested save stamps the suggester on the object. A Final save keeps
                // whatever SuggestedBy and SuggestedDate the order already had.
                if (suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Suggested)
                {
                    suggestedBookingSheetOrder.SuggestedBy = user;
                    suggestedBookingSheetOrder.SuggestedDate = now;
                }
                
                // Old rows are deleted before being rewritten. Unlike the official save, this path
                // does not delete delivery dates. Existing budget commitments are deleted before
                // new commitments are inserted.
                this.DeleteBookingSheetOrderRows(suggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);
                this._budgetCommitmentRepository.DeleteCommitment(suggestedBookingSheetOrder);

                // The Log calls bracket LoadItems, so the log shows when loading the product
                // groups starts and finishes.
                if (!suggestedBookingSheetOrder.ProductGroups.IsLoaded)
                {
                    BusinessLayerStateInternal.Instance.Log("suggestedBookingSheetOrder.ProductGroups.LoadItems Invoked");
                    suggestedBookingSheetOrder.ProductGroups.LoadItems();
                    BusinessLayerStateInternal.Instance.Log("suggestedBookingSheetOrder.ProductGroups.LoadItems Finished");
                }

                // Running total of ConfirmedValue over every inserted row, with null counted as 0.
                // It is compared with the order total after the loop.
                var sumConfirmedValues = 0.0m;

                foreach (var productGroup in suggestedBookingSheetOrder.ProductGroups.FilledProductGroups)
                {
                    if (!productGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
                    {
                        BusinessLayerStateInternal.Instance.Log("suggestedBookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.LoadItems Invoked");
                        productGroup.SuggestedBookingSheetOrderProducts.LoadItems();
                        BusinessLayerStateInternal.Instance.Log("suggestedBookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.LoadItems Finished");
                    }

                    // Unlike official rows, suggested rows carry both the suggested and the
                    // confirmed quantity, value and discount. No delivery dates are written on
                    // this path.
                    foreach (var filledProduct in productGroup.SuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        this.InsertBookingSheetOrderRow(
                            suggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                            productGroup.ProductGroupInternalId,
                            filledProduct.Product,

                            filledProduct.Codelist1Value == null ? (int?)null : filledProduct.Codelist1Value.CodelistItemInternalId,
                            filledProduct.Codelist2Value == null ? (int?)null : filledProduct.Codelist2Value.CodelistItemInternalId,
                            filledProduct.Codelist3Value == null ? (int?)null : filledProduct.Codelist3Value.CodelistItemInternalId,
                            filledProduct.Codelist4Value == null ? (int?)null : filledProduct.Codelist4Value.CodelistItemInternalId,
                            filledProduct.Codelist5Value == null ? (int?)null : filledProduct.Codelist5Value.CodelistItemInternalId,
                            filledProduct.Codelist6Value == null ? (int?)null : filledProduct.Codelist6Value.CodelistItemInternalId,
                            filledProduct.TextField,
                            filledProduct.IntegerField,
                            filledProduct.DecimalField,
                            filledProduct.TextField2,
                            filledProduct.IntegerField2,
                            filledProduct.DecimalField2,
                            filledProduct.Unit.Name,
                            filledProduct.SuggestedQty,
                            filledProduct.ConfirmedQty,
                            filledProduct.BasePrice,
                            filledProduct.SuggestedValue,
                            filledProduct.ConfirmedValue,
                            filledProduct.SuggestedRebate,
                            filledProduct.ConfirmedRebate);

                        this._budgetCommitmentRepository.InsertCommitment(suggestedBookingSheetOrder, filledProduct);

                        sumConfirmedValues += filledProduct.ConfirmedValue.GetValueOrDefault();
                    }
                }

                // The order's confirmed total must equal the sum of the row totals exactly,
                // compared as decimals. Example: rows of 10.50 and 4.50 sum to 15.00. A header
                // ConfirmedValue of 15.00 passes, 15.01 throws OrderRowsDataInconsistency, and a
                // null header counts as 0. The throw comes after the header and rows were written,
                // but before incentive products, recipients and rebates.
                if (sumConfirmedValues != suggestedBookingSheetOrder.ConfirmedValue.GetValueOrDefault())
                {
                    throw new BookingSheetException(BookingSheetConfigurationError.OrderRowsDataInconsistency);
                }

                // Incentive products are replaced, deleted then reinserted, with a missing
                // quantity stored as 0.
                this.DeleteBookingSheetOrderIncentiveProduct(suggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);

                if (!suggestedBookingSheetOrder.EditableIncentiveProducts.IsLoaded)
                {
                    suggestedBookingSheetOrder.EditableIncentiveProducts.LoadItems();
                }

                foreach (var incentiveProduct in suggestedBookingSheetOrder.EditableIncentiveProducts.FilledInceniveProducts)
                {
                    this.InsertBookingSheetOrderIncentiveProduct(
                        suggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                        incentiveProduct.Product,
                        incentiveProduct.Quantity.GetValueOrDefault(),
                        incentiveProduct.Unit.Name);
                }

                // Unlike the official save, recipients are written through SaveRecipients. It
                // applies the same loaded check and the same delete-then-insert order, but reads
                // the id through GetValueOrDefault.
                this.SaveRecipients(suggestedBookingSheetOrder);
                SaveRebateDefinitions(suggestedBookingSheetOrder);
            });
            ReloadBudgetTotals(suggestedBookingSheetOrder);
            // The returned object depends on SaveStatus. A Suggested save returns the same
            // instance. A Final save returns a new ConfirmedSuggestedBookingSheetOrder built from
            // the saved id, the user and false, so callers must switch to the returned object.
            if (suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Suggested)
            {
                bookingSheetOrder = suggestedBookingSheetOrder;
            }
            else if (suggestedBookingSheetOrder.SaveStatus == BookingSheetOrderStatus.Final)
            {
                bookingSheetOrder = new ConfirmedSuggestedBookingSheetOrder(suggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), user, false);
            }

            return bookingSheetOrder;
        }

        /// <summary>
        /// Saves the order.
        /// </summary>
        /// <param name="finalSuggestedBookingSheetOrder">The final suggested booking sheet order.</param>
        /// <param name="user">The user saving the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Confirmed suggested booking sheet order. Reason is that the final suggested booking sheet order has not uploaded/finished hashes row.</returns>
        internal ConfirmedSuggestedBookingSheetOrder Save(FinalSuggestedBookingSheetOrder finalSuggestedBookingSheetOrder, User user, CustomerActivity activity)
        {
            // One timestamp is used for both the header's final date and FinalizedDate below.
            var now = CurrentDateTime.Instance.Get();

            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // The suggested user, date and value are copied from the order, and the final
                // user, now and ConfirmedValue are written with status Final. SuggestedBy is read
                // without a null check, so an order without a suggester throws
                // NullReferenceException here, inside the delegate.
                finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId = this.SaveHeader(
                    finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId,
                    finalSuggestedBookingSheetOrder.BookingSheetDefinition,
                    finalSuggestedBookingSheetOrder.BookingSheetPONumber,
                    finalSuggestedBookingSheetOrder.Codelist1Value,
                    finalSuggestedBookingSheetOrder.Codelist2Value,
                    finalSuggestedBookingSheetOrder.Codelist3Value,
                    finalSuggestedBookingSheetOrder.Codelist4Value,
                    finalSuggestedBookingSheetOrder.Codelist5Value,
                    finalSuggestedBookingSheetOrder.Codelist6Value,
                    finalSuggestedBookingSheetOrder.TextField,
                    finalSuggestedBookingSheetOrder.IntegerField,
                    finalSuggestedBookingSheetOrder.DecimalField,
                    finalSuggestedBookingSheetOrder.TextField2,
                    finalSuggestedBookingSheetOrder.IntegerField2,
                    finalSuggestedBookingSheetOrder.DecimalField2,
                    finalSuggestedBookingSheetOrder.Customer,
                    activity,
                    user,
                    finalSuggestedBookingSheetOrder.ContactName,
                    finalSuggestedBookingSheetOrder.ContactSignature,
                    finalSuggestedBookingSheetOrder.Note,

                    //SuggestedBy
                    finalSuggestedBookingSheetOrder.SuggestedBy.UserInternalId,
                    finalSuggestedBookingSheetOrder.SuggestedDate,
                    finalSuggestedBookingSheetOrder.SuggestedValue,

                    //Final
                    user.UserInternalId,
                    now,
                    finalSuggestedBookingSheetOrder.ConfirmedValue,
                    BookingSheetOrderStatus.Final);

                // Finalizer and finalized date are stamped on the object right after the header
                // write.
                finalSuggestedBookingSheetOrder.FinalizedBy = user;
                finalSuggestedBookingSheetOrder.FinalizedDate = now;

                // Rows are deleted and rewritten. This path does not delete delivery dates, but
                // existing budget commitments are deleted before new commitments are inserted.
                this.DeleteBookingSheetOrderRows(finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);
                this._budgetCommitmentRepository.DeleteCommitment(finalSuggestedBookingSheetOrder);

                // The Log calls bracket LoadItems so the log records the start and end of loading
                // the product groups.
                if (!finalSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
                {
                    BusinessLayerStateInternal.Instance.Log("finalSuggestedBookingSheetOrder.ProductGroups.LoadItems Invoked");
                    finalSuggestedBookingSheetOrder.ProductGroups.LoadItems();
                    BusinessLayerStateInternal.Instance.Log("finalSuggestedBookingSheetOrder.ProductGroups.LoadItems Finished");
                }

                // Running total of row ConfirmedValue with null counted as 0, checked against the
                // order total after the loop.
                var sumConfirmedValues = 0.0m;

                // The items of ProductGroups.FilledProducts are product groups exposing
                // ConfirmedSuggestedBookingSheetOrderProducts. Each group's filled products become
                // one row and one budget commitment each.
                foreach (var productGroup in finalSuggestedBookingSheetOrder.ProductGroups.FilledProducts)
                {
                    if (!productGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                    {
                        BusinessLayerStateInternal.Instance.Log("confirmedSuggestedBookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems Invoked");
                        productGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
                        BusinessLayerStateInternal.Instance.Log("confirmedSuggestedBookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems Finished");
                    }

                    foreach (var filledProduct in productGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        this.InsertBookingSheetOrderRow(
                            finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                            productGroup.ProductGroupInternalId,
                            filledProduct.Product,
                            filledProduct.Codelist1Value == null ? (int?)null : filledProduct.Codelist1Value.CodelistItemInternalId,
                            filledProduct.Codelist2Value == null ? (int?)null : filledProduct.Codelist2Value.CodelistItemInternalId,
                            filledProduct.Codelist3Value == null ? (int?)null : filledProduct.Codelist3Value.CodelistItemInternalId,
                            filledProduct.Codelist4Value == null ? (int?)null : filledProduct.Codelist4Value.CodelistItemInternalId,
                            filledProduct.Codelist5Value == null ? (int?)null : filledProduct.Codelist5Value.CodelistItemInternalId,
                            filledProduct.Codelist6Value == null ? (int?)null : filledProduct.Codelist6Value.CodelistItemInternalId,
                            filledProduct.TextField,
                            filledProduct.IntegerField,
                            filledProduct.DecimalField,
                            filledProduct.TextField2,
                            filledProduct.IntegerField2,
                            filledProduct.DecimalField2,
                            filledProduct.Unit.Name,
                            filledProduct.SuggestedQty,
                            filledProduct.ConfirmedQty,
                            filledProduct.BasePrice,
                            filledProduct.SuggestedValue,
                            filledProduct.ConfirmedValue,
                            filledProduct.SuggestedRebate,
                            filledProduct.ConfirmedRebate);

                        this._budgetCommitmentRepository.InsertCommitment(finalSuggestedBookingSheetOrder, filledProduct);

                        sumConfirmedValues += filledProduct.ConfirmedValue.GetValueOrDefault();
                    }
                }

                // Same exact-equality check as the suggested save. Example: rows of 7 and 3
                // require a ConfirmedValue of 10, and a null ConfirmedValue passes only when every
                // row total is null or 0.
                if (sumConfirmedValues != finalSuggestedBookingSheetOrder.ConfirmedValue.GetValueOrDefault())
                {
                    throw new BookingSheetException(BookingSheetConfigurationError.OrderRowsDataInconsistency);
                }

                // Incentive products are replaced: delete all for the header, then insert each
                // filled one with a missing quantity stored as 0.
                this.DeleteBookingSheetOrderIncentiveProduct(finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);

                if (!finalSuggestedBookingSheetOrder.EditableIncentiveProducts.IsLoaded)
                {
                    finalSuggestedBookingSheetOrder.EditableIncentiveProducts.LoadItems();
                }

                foreach (var incentiveProduct in finalSuggestedBookingSheetOrder.EditableIncentiveProducts.FilledInceniveProducts)
                {
                    this.InsertBookingSheetOrderIncentiveProduct(
                        finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                        incentiveProduct.Product,
                        incentiveProduct.Quantity.GetValueOrDefault(),
                        incentiveProduct.Unit.Name);
                }

                // Recipients and then changed rebate values are written last, inside the
                // transaction.
                this.SaveRecipients(finalSuggestedBookingSheetOrder);
                SaveRebateDefinitions(finalSuggestedBookingSheetOrder);
            });

            // Totals are reloaded on the instance passed in, after the delegate has returned.
            ReloadBudgetTotals(finalSuggestedBookingSheetOrder);
            // The result is a new ConfirmedSuggestedBookingSheetOrder built from the saved id, the
            // user and false. It is not the instance passed in, whose state was changed above.
            return new ConfirmedSuggestedBookingSheetOrder(
                finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), user, false);
        }

        /// <summary>
        /// Saves the order.
        /// </summary>
        /// <param name="confirmedSuggestedBookingSheetOrder">The confirmed suggested booking sheet order.</param>
        /// <param name="user">The user saving the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Confirmed suggested booking sheet order.</returns>
        internal ConfirmedSuggestedBookingSheetOrder Save(ConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder, User user, CustomerActivity activity)
        {
            // One timestamp serves both the stored final date and FinalizedDate.
            DateTime now = CurrentDateTime.Instance.Get();

            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Unlike the final suggested save, SuggestedBy is null-checked, so a confirmed
                // order without a suggester stores null. Suggested date and value are copied, and
                // the current user, now and ConfirmedValue are written as final with status Final.
                confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId = this.SaveHeader(
                    confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId,
                    confirmedSuggestedBookingSheetOrder.BookingSheetDefinition,
                    confirmedSuggestedBookingSheetOrder.BookingSheetPONumber,
                    confirmedSuggestedBookingSheetOrder.Codelist1Value,
                    confirmedSuggestedBookingSheetOrder.Codelist2Value,
                    confirmedSuggestedBookingSheetOrder.Codelist3Value,
                    confirmedSuggestedBookingSheetOrder.Codelist4Value,
                    confirmedSuggestedBookingSheetOrder.Codelist5Value,
                    confirmedSuggestedBookingSheetOrder.Codelist6Value,
                    confirmedSuggestedBookingSheetOrder.TextField,
                    confirmedSuggestedBookingSheetOrder.IntegerField,
                    confirmedSuggestedBookingSheetOrder.DecimalField,
                    confirmedSuggestedBookingSheetOrder.TextField2,
                    confirmedSuggestedBookingSheetOrder.IntegerField2,
                    confirmedSuggestedBookingSheetOrder.DecimalField2,
                    confirmedSuggestedBookingSheetOrder.Customer,
                    activity,
                    user,
                    confirmedSuggestedBookingSheetOrder.ContactName,
                    confirmedSuggestedBookingSheetOrder.ContactSignature,
                    confirmedSuggestedBookingSheetOrder.Note,

                    //SuggestedBy
                    confirmedSuggestedBookingSheetOrder.SuggestedBy == null ? (int?)null : confirmedSuggestedBookingSheetOrder.SuggestedBy.UserInternalId,
                    confirmedSuggestedBookingSheetOrder.SuggestedDate,
                    confirmedSuggestedBookingSheetOrder.SuggestedValue,

                    //Final
                    user.UserInternalId,
                    now,
                    confirmedSuggestedBookingSheetOrder.ConfirmedValue,
                    BookingSheetOrderStatus.Final);

                // The object is stamped with finalizer and date inside the delegate, right after
                // the header write.
                confirmedSuggestedBookingSheetOrder.FinalizedBy = user;
                confirmedSuggestedBookingSheetOrder.FinalizedDate = now;

                // Rows and budget commitments are replaced on this path. Delivery date rows are
                // neither deleted nor written here.
                this.DeleteBookingSheetOrderRows(confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);
                this._budgetCommitmentRepository.DeleteCommitment(confirmedSuggestedBookingSheetOrder);

                if (!confirmedSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
                {
                    confirmedSuggestedBookingSheetOrder.ProductGroups.LoadItems();
                }

                // Each filled group's filled products become one row and one budget commitment
                // each. Unlike the suggested and final suggested saves, no row total is summed or
                // checked against the order total here.
                foreach (var productGroup in confirmedSuggestedBookingSheetOrder.ProductGroups.FilledProducts)
                {
                    if (!productGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                    {
                        productGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
                    }

                    foreach (var filledProduct in productGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        this.InsertBookingSheetOrderRow(
                            confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                            productGroup.ProductGroupInternalId,
                            filledProduct.Product,
                            filledProduct.Codelist1Value == null ? (int?)null : filledProduct.Codelist1Value.CodelistItemInternalId,
                            filledProduct.Codelist2Value == null ? (int?)null : filledProduct.Codelist2Value.CodelistItemInternalId,
                            filledProduct.Codelist3Value == null ? (int?)null : filledProduct.Codelist3Value.CodelistItemInternalId,
                            filledProduct.Codelist4Value == null ? (int?)null : filledProduct.Codelist4Value.CodelistItemInternalId,
                            filledProduct.Codelist5Value == null ? (int?)null : filledProduct.Codelist5Value.CodelistItemInternalId,
                            filledProduct.Codelist6Value == null ? (int?)null : filledProduct.Codelist6Value.CodelistItemInternalId,
                            filledProduct.TextField,
                            filledProduct.IntegerField,
                            filledProduct.DecimalField,
                            filledProduct.TextField2,
                            filledProduct.IntegerField2,
                            filledProduct.DecimalField2,
                            filledProduct.Unit.Name,
                            filledProduct.SuggestedQty,
                            filledProduct.ConfirmedQty,
                            filledProduct.BasePrice,
                            filledProduct.SuggestedValue,
                            filledProduct.ConfirmedValue,
                            filledProduct.SuggestedRebate,
                            filledProduct.ConfirmedRebate);

                        this._budgetCommitmentRepository.InsertCommitment(confirmedSuggestedBookingSheetOrder, filledProduct);
                    }
                }

                // Incentive products are replaced, with a missing quantity stored as 0.
                this.DeleteBookingSheetOrderIncentiveProduct(confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);

                if (!confirmedSuggestedBookingSheetOrder.EditableIncentiveProducts.IsLoaded)
                {
                    confirmedSuggestedBookingSheetOrder.EditableIncentiveProducts.LoadItems();
                }

                foreach (var incentiveProduct in confirmedSuggestedBookingSheetOrder.EditableIncentiveProducts.FilledInceniveProducts)
                {
                    this.InsertBookingSheetOrderIncentiveProduct(
                        confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                        incentiveProduct.Product,
                        incentiveProduct.Quantity.GetValueOrDefault(),
                        incentiveProduct.Unit.Name);
                }

                // Recipients first, then changed rebate values, both inside the transaction.
                this.SaveRecipients(confirmedSuggestedBookingSheetOrder);
                SaveRebateDefinitions(confirmedSuggestedBookingSheetOrder);
            });

            // Totals are reloaded after the commit.
            ReloadBudgetTotals(confirmedSuggestedBookingSheetOrder);
            // The same instance is returned, now carrying the id, finalizer and finalized date set
            // above.
            return confirmedSuggestedBookingSheetOrder;
        }

        /// <summary>
        /// Saves the recipients.
        /// </summary>
        /// <param name="confirmedSuggestedBookingSheetOrder">The confirmed suggested booking sheet order.</param>
        internal void SaveRecipients(ConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder)
        {
            // Recipients are rewritten only when the collection was loaded. The editable
            // recipients are deleted first through the editable list, then the list itself is
            // cleared, then each non-read-only recipient is inserted into both tables. A missing
            // id becomes 0 through GetValueOrDefault.
            if (confirmedSuggestedBookingSheetOrder.BookingSheetOrderRecipients.IsLoaded)
            {
                DeleteBookingSheetOrderEditableRecipients(confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                this.DeleteBookingSheetOrderEditableRecipientsForBookingSheet(
                    confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                foreach (var recipient in confirmedSuggestedBookingSheetOrder.BookingSheetOrderRecipients.Where(x => !x.IsReadOnly))
                {
                    InsertBookingSheetOrderRecipient(
                        confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                        recipient.Email,
                        recipient.Name);
                }
            }
        }

        /// <summary>
        /// Saves the recipients.
        /// </summary>
        /// <param name="finalSuggestedBookingSheetOrder">The final suggested booking sheet order.</param>
        internal void SaveRecipients(FinalSuggestedBookingSheetOrder finalSuggestedBookingSheetOrder)
        {
            // Same loaded check, same delete order and same reinsert of non-read-only recipients
            // as the confirmed suggested overload, for a final suggested order.
            if (finalSuggestedBookingSheetOrder.BookingSheetOrderRecipients.IsLoaded)
            {
                DeleteBookingSheetOrderEditableRecipients(finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                this.DeleteBookingSheetOrderEditableRecipientsForBookingSheet(
                    finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                foreach (var recipient in finalSuggestedBookingSheetOrder.BookingSheetOrderRecipients.Where(x => !x.IsReadOnly))
                {
                    InsertBookingSheetOrderRecipient(
                        finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                        recipient.Email,
                        recipient.Name);
                }
            }
        }

        /// <summary>
        /// Saves the recipients.
        /// </summary>
        /// <param name="suggestedBookingSheetOrder">The suggested booking sheet order.</param>
        internal void SaveRecipients(SuggestedBookingSheetOrder suggestedBookingSheetOrder)
        {
            // Same recipient rewrite for a suggested order. The suggested Save overload calls this
            // inside its transaction.
            if (suggestedBookingSheetOrder.BookingSheetOrderRecipients.IsLoaded)
            {
                this.DeleteBookingSheetOrderEditableRecipients(suggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());
                this.DeleteBookingSheetOrderEditableRecipientsForBookingSheet(
                    suggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                foreach (var recipient in suggestedBookingSheetOrder.BookingSheetOrderRecipients.Where(x => !x.IsReadOnly))
                {
                    this.InsertBookingSheetOrderRecipient(
                        suggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                        recipient.Email,
                        recipient.Name);
                }
            }
        }

        /// <summary>
        /// Saves the recipients.
        /// </summary>
        /// <param name="officialBookingSheetOrder">The official booking sheet order.</param>
        internal void SaveRecipients(OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            // Same recipient rewrite for an official order. The official Save overload performs
            // these steps inline instead of calling this method.
            if (officialBookingSheetOrder.BookingSheetOrderRecipients.IsLoaded)
            {
                this.DeleteBookingSheetOrderEditableRecipients(officialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                this.DeleteBookingSheetOrderEditableRecipientsForBookingSheet(officialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault());

                foreach (var recipient in officialBookingSheetOrder.BookingSheetOrderRecipients.Where(x => !x.IsReadOnly))
                {
                    this.InsertBookingSheetOrderRecipient(
                        officialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                        recipient.Email,
                        recipient.Name);
                }
            }
        }

        /// <summary>
        /// Cancels the order.
        /// </summary>
        /// <param name="suggestedBookingSheetOrder">The suggested booking sheet order.</param>
        /// <param name="user">The user cancelling the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Cancelled final confirmed suggested booking sheet order.</returns>
        internal FinalConfirmedSuggestedBookingSheetOrder Cancel(SuggestedBookingSheetOrder suggestedBookingSheetOrder, User user, CustomerActivity activity)
        {
            // For a suggested order, only the header is marked cancelled. No transaction is opened
            // and no budget commitments are deleted on this path. The cancellation time is read
            // here.
            this.CancelBookingSheetOrder(
                suggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                CurrentDateTime.Instance.Get(),
                user,
                activity);

            // A new FinalConfirmedSuggestedBookingSheetOrder built from the id replaces the passed
            // order. A missing id becomes 0.
            return new FinalConfirmedSuggestedBookingSheetOrder(
                suggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), user, false);
        }

        /// <summary>
        /// Cancels the order.
        /// </summary>
        /// <param name="finalSuggestedBookingSheetOrder">The final suggested booking sheet order.</param>
        /// <param name="user">The user cancelling the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Cancelled final confirmed suggested booking sheet order.</returns>
        internal FinalConfirmedSuggestedBookingSheetOrder Cancel(FinalSuggestedBookingSheetOrder finalSuggestedBookingSheetOrder, User user, CustomerActivity activity)
        {
            // Like the suggested cancel: only the header update, with no commitment deletion and
            // no transaction opened here.
            this.CancelBookingSheetOrder(
                finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(),
                CurrentDateTime.Instance.Get(),
                user,
                activity);

            return new FinalConfirmedSuggestedBookingSheetOrder(
                finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), user, false);
        }

        /// <summary>
        /// Cancels the order.
        /// </summary>
        /// <param name="officialBookingSheetOrder">The official booking sheet order.</param>
        /// <param name="user">The user cancelling the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Cancelled final official booking sheet order.</returns>
        internal FinalOfficialBookingSheetOrder Cancel(OfficialBookingSheetOrder officialBookingSheetOrder, User user, CustomerActivity activity)
        {
            // The official order's budget commitments are deleted and the header is marked
            // cancelled inside one transaction delegate. A new BudgetCommitmentRepository is used
            // here rather than the repository's field.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                var budgetCommitmentRepository = new BudgetCommitmentRepository();
                budgetCommitmentRepository.DeleteCommitment(officialBookingSheetOrder);

                this.CancelBookingSheetOrder(
                    officialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), CurrentDateTime.Instance.Get(), user, activity);
            });

            // Built after the delegate returns, from the order id, the user and false.
            return new FinalOfficialBookingSheetOrder(
                officialBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), user, false);
        }

        /// <summary>
        /// Cancels the order.
        /// </summary>
        /// <param name="confirmedSuggestedBookingSheetOrder">The confirmed suggested booking sheet order.</param>
        /// <param name="user">The user cancelling the order.</param>
        /// <param name="activity">The customer activity.</param>
        /// <returns>Cancelled final confirmed suggested booking sheet order.</returns>
        internal FinalConfirmedSuggestedBookingSheetOrder Cancel(ConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder, User user, CustomerActivity activity)
        {
            // Same as the official cancel: commitments are deleted and the header is cancelled
            // together in one transaction delegate.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                var budgetCommitmentRepository = new BudgetCommitmentRepository();
                budgetCommitmentRepository.DeleteCommitment(confirmedSuggestedBookingSheetOrder);

                this.CancelBookingSheetOrder(
                    confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), CurrentDateTime.Instance.Get(), user, activity);
            });

            // Returns a new FinalConfirmedSuggestedBookingSheetOrder built from the order id once
            // the delegate has returned.
            return new FinalConfirmedSuggestedBookingSheetOrder(
                confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.GetValueOrDefault(), user, false);
        }

        /// <summary>
        /// Gets the internal id of the new booking sheet order.
        /// </summary>
        /// <param name="user">The user creating the order.</param>
        /// <returns>Internal id of the new booking sheet order.</returns>
        private int GetBookingSheetOrderInternalId(User user)
        {
            // Generate new internal id
            var idGenerator = new DatabaseIdGenerator(user.Device);
            // The id comes from a DatabaseIdGenerator created for the user's device, for the
            // BookingSheetOrder table. SaveHeader calls this only when the order has no id yet, so
            // an existing order keeps its id.
            return idGenerator.GenerateTabId(DatabaseTable.BookingSheetOrder);
        }

        /// <summary>
        /// Saves the order header.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        /// <param name="bookingSheetDefinition">The booking sheet definition of the order.</param>
        /// <param name="bookingSheetPONumber">The booking sheet PO number.</param>
        /// <param name="codelistItem1">The first codelist item.</param>
        /// <param name="codelistItem2">The second codelist item.</param>
        /// <param name="codelistItem3">The third codelist item.</param>
        /// <param name="codelistItem4">The fourth codelist item.</param>
        /// <param name="codelistItem5">The fifth codelist item.</param>
        /// <param name="codelistItem6">The sixth codelist item.</param>
        /// <param name="tReserved">The text reserved field.</param>
        /// <param name="lReserved">The long value reserved field.</param>
        /// <param name="nReserved">The decimal value reserved field.</param>
        /// <param name="tReserved2">The text reserved field 2.</param>
        /// <param name="lReserved2">The long value reserved field 2.</param>
        /// <param name="nReserved2">The decimal value reserved field 2.</param>
        /// <param name="customer">The customer.</param>
        /// <param name="activity">The customer activity.</param>
        /// <param name="user">The user.</param>
        /// <param name="contactName">The name of the contact person.</param>
        /// <param name="contactSignature">The contact person signature as bytes.</param>
        /// <param name="note">The booking sheet order note.</param>
        /// <param name="suggestedBy">The user which made the order suggested.</param>
        /// <param name="suggested">The date and time when the order was made suggested.</param>
        /// <param name="suggestedValue">The suggested total value.</param>
        /// <param name="finalizedBy">The user which made the order final.</param>
        /// <param name="finalized">The date and time when the order was made final.</param>
        /// <param name="finalizedValue">The final total value.</param>
        /// <param name="status">The order status.</param>
        /// <returns>Internal id of the new booking sheet order.</returns>
        private int SaveHeader(
            int? bookingSheetOrderInternalId,
            BookingSheetDefinition bookingSheetDefinition,
            string bookingSheetPONumber,
            CodelistItem codelistItem1,
            CodelistItem codelistItem2,
            CodelistItem codelistItem3,
            CodelistItem codelistItem4,
            CodelistItem codelistItem5,
            CodelistItem codelistItem6,
            string tReserved,
            int? lReserved,
            decimal? nReserved,
            string tReserved2,
            int? lReserved2,
            decimal? nReserved2,
            Customer customer,
            CustomerActivity activity,
            User user,
            string contactName,
            byte[] contactSignature,
            string note,
            int? suggestedBy,
            DateTime? suggested,
            decimal? suggestedValue,
            int? finalizedBy,
            DateTime? finalized,
            decimal? finalizedValue,
            BookingSheetOrderStatus status)
        {
            // Turns the status enum into the string stored in BSOH_Status. CancelBookingSheetOrder
            // uses the same converter.
            var statusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();

            int currentBookingSheetOrderInternalId;
            // Each codelist item is reduced to its internal id, or null when the item is not set.
            var codelist1 = codelistItem1 == null ? (int?)null : codelistItem1.CodelistItemInternalId;
            var codelist2 = codelistItem2 == null ? (int?)null : codelistItem2.CodelistItemInternalId;
            var codelist3 = codelistItem3 == null ? (int?)null : codelistItem3.CodelistItemInternalId;
            var codelist4 = codelistItem4 == null ? (int?)null : codelistItem4.CodelistItemInternalId;
            var codelist5 = codelistItem5 == null ? (int?)null : codelistItem5.CodelistItemInternalId;
            var codelist6 = codelistItem6 == null ? (int?)null : codelistItem6.CodelistItemInternalId;

            // A null id selects insert, any id selects update. Example: a new order with a null id
            // gets a generated id and a full insert, including BS_ID and CUS_ID. A second save
            // passes that id back and runs the update, which leaves those two columns as first
            // written. The customer argument is used only in the insert.
            if (!bookingSheetOrderInternalId.HasValue)
            {
                currentBookingSheetOrderInternalId = this.GetBookingSheetOrderInternalId(user);

                DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetOrderHeaderStatement, false,
                    new DbIntParameter("headerId", currentBookingSheetOrderInternalId),
                    new DbIntParameter("bookingSheetId", bookingSheetDefinition.BookingSheetDefinitionInternalId),
                    new DbStringParameter("Status", statusToDbValueConverter.Convert(status), true),
                    new DbDateTimeParameter("DateSuggested", suggested),
                    new DbDateTimeParameter("DateFinalized", finalized),
                    new DbDecimalParameter("SuggestedTotal", suggestedValue),
                    new DbDecimalParameter("FinalTotal", finalizedValue),
                    new DbStringParameter("PONumber", bookingSheetPONumber, true),
                    new DbIntParameter("CL1", codelist1),
                    new DbIntParameter("CL2", codelist2),
                    new DbIntParameter("CL3", codelist3),
                    new DbIntParameter("CL4", codelist4),
                    new DbIntParameter("CL5", codelist5),
                    new DbIntParameter("CL6", codelist6),
                    new DbStringParameter("TReserved", tReserved, true),
                    new DbIntParameter("LReserved", lReserved),
                    new DbDecimalParameter("NReserved", nReserved),
                    new DbStringParameter("TReserved2", tReserved2, true),
                    new DbIntParameter("LReserved2", lReserved2),
                    new DbDecimalParameter("NReserved2", nReserved2),
                    new DbIntParameter("customerId", customer == null ? (int?)null : customer.CustomerInternalId),
                    new DbIntParameter("activityId", activity == null ? (int?)null : activity.GetActivityInternalId()),
                    new DbIntParameter("SuggestedBy", suggestedBy),
                    new DbIntParameter("FinalizedBy", finalizedBy),
                    new DbStringParameter("ContactName", contactName, true),
                    new DbBlobParamter("ContactSignature", contactSignature, true),
                    new DbStringParameter("Note", note, true),
                    new DbIntParameter("activeDeploymentId", bookingSheetDefinition.ActiveDeploymentInternalId)
                    );
            }
            else
            {
                // The update trusts the given id. It does not check here that a header row with
                // that id exists.
                currentBookingSheetOrderInternalId = bookingSheetOrderInternalId.Value;

                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBookingSheetOrderHeaderStatement, false,
                    new DbStringParameter("Status", statusToDbValueConverter.Convert(status), true),
                    new DbIntParameter("ActivityId", activity == null ? (int?)null : activity.GetActivityInternalId()),
                    new DbDateTimeParameter("DateFinalized", finalized),
                    new DbDateTimeParameter("DateSuggested", suggested),
                    new DbIntParameter("SuggestedBy", suggestedBy),
                    new DbIntParameter("FinalizedBy", finalizedBy),
                    new DbDecimalParameter("SuggestedTotal", suggestedValue),
                    new DbDecimalParameter("FinalTotal", finalizedValue),
                    new DbStringParameter("PONumber", bookingSheetPONumber, true),
                    new DbIntParameter("CL1", codelist1),
                    new DbIntParameter("CL2", codelist2),
                    new DbIntParameter("CL3", codelist3),
                    new DbIntParameter("CL4", codelist4),
                    new DbIntParameter("CL5", codelist5),
                    new DbIntParameter("CL6", codelist6),
                    new DbStringParameter("TReserved", tReserved, true),
                    new DbIntParameter("LReserved", lReserved),
                    new DbDecimalParameter("NReserved", nReserved),
                    new DbStringParameter("TReserved2", tReserved2, true),
                    new DbIntParameter("LReserved2", lReserved2),
                    new DbDecimalParameter("NReserved2", nReserved2),
                    new DbStringParameter("ContactName", contactName, true),
                    new DbBlobParamter("ContactSignature", contactSignature, true),
                    new DbStringParameter("Note", note, true),
                    new DbIntParameter("headerId", currentBookingSheetOrderInternalId),
                    new DbIntParameter("activeDeploymentId", bookingSheetDefinition.ActiveDeploymentInternalId));
            }

            // Runs for both the insert and the update branch. It lists the header id in
            // TemporaryBookingSheetOrders only if the select finds no row for it yet, so saving
            // the same order twice adds one entry.
            using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
                    ContainsTemporaryBookingSheetOrdersStatement,
                    false,
                    new DbIntParameter("headerId", currentBookingSheetOrderInternalId)))
            {
                if (!reader.Any())
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertTemporaryBookingSheetOrdersStatement,
                        false,
                        new DbIntParameter("headerId", currentBookingSheetOrderInternalId));
                }
            }

            // This value is assigned back to the order's BookingSheetOrderInternalId by every Save
            // overload.
            return currentBookingSheetOrderInternalId;
        }

        /// <summary>
        /// Inserts the row.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        /// <param name="productGroupInternalId">The internal id of the product group.</param>
        /// <param name="product">The product.</param>
        /// <param name="codelist1">The first codelist item.</param>
        /// <param name="codelist2">The second codelist item.</param>
        /// <param name="codelist3">The third codelist item.</param>
        /// <param name="codelist4">The fourth codelist item.</param>
        /// <param name="codelist5">The fifth codelist item.</param>
        /// <param name="codelist6">The sixth codelist item.</param>
        /// <param name="tReserved">The text reserved field.</param>
        /// <param name="lReserved">The long value reserved field.</param>
        /// <param name="nReserved">The decimal value reserved field.</param>
        /// <param name="tReserved2">The text reserved field 2.</param>
        /// <param name="lReserved2">The long value reserved field 2.</param>
        /// <param name="nReserved2">The decimal value reserved field 2.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="suggestedQty">The suggested quantity.</param>
        /// <param name="finalQty">The final quantity.</param>
        /// <param name="basePrice">The base price.</param>
        /// <param name="suggestedValue">The suggested total value.</param>
        /// <param name="finalValue">The final total value.</param>
        /// <param name="suggestedDiscountValue">The suggested discount value.</param>
        /// <param name="finalDiscountValue">The final discount value.</param>
        private void InsertBookingSheetOrderRow(
            int bookingSheetOrderInternalId,
            int productGroupInternalId,
            Product product,
            int? codelist1,
            int? codelist2,
            int? codelist3,
            int? codelist4,
            int? codelist5,
            int? codelist6,
            string tReserved,
            int? lReserved,
            decimal? nReserved,
            string tReserved2,
            int? lReserved2,
            decimal? nReserved2,
            string unit,
            decimal? suggestedQty,
            decimal? finalQty,
            decimal? basePrice,
            decimal? suggestedValue,
            decimal? finalValue,
            decimal? suggestedDiscountValue,
            decimal? finalDiscountValue)
        {
            // The product's id, name and long name are copied into the row, so later product
            // changes do not alter saved rows. Paid is always bound to null. Parameter names must
            // follow the @codelist spelling used in the row insert statement.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetOrderRowStatement, true,
                new DbIntParameter("headerId", bookingSheetOrderInternalId),
                new DbIntParameter("productGroupId", productGroupInternalId),
                new DbIntParameter("productId", product.ProductInternalId),
                new DbStringParameter("ProductName", product.Name, true),
                new DbStringParameter("ProductLongName", product.LongName, true),
                new DbIntParameter("codelist1", codelist1),
                new DbIntParameter("codelist2", codelist2),
                new DbIntParameter("codelist3", codelist3),
                new DbIntParameter("codelist4", codelist4),
                new DbIntParameter("codelist5", codelist5),
                new DbIntParameter("codelist6", codelist6),
                new DbStringParameter("TReserved", tReserved, true),
                new DbIntParameter("LReserved", lReserved),
                new DbDecimalParameter("NReserved", nReserved),
                new DbStringParameter("TReserved2", tReserved2, true),
                new DbIntParameter("LReserved2", lReserved2),
                new DbDecimalParameter("NReserved2", nReserved2),
                new DbStringParameter("PackagingUnit", unit, true),
                new DbDecimalParameter("SuggestedQty", suggestedQty),
                new DbDecimalParameter("FinalQty", finalQty),
                new DbDateTimeParameter("Paid", null),
                new DbDecimalParameter("UnitPrice", basePrice),
                new DbDecimalParameter("SuggestedTotal", suggestedValue),
                new DbDecimalParameter("FinalTotal", finalValue),
                new DbDecimalParameter("SuggestedDiscountValue", suggestedDiscountValue),
                new DbDecimalParameter("FinalDiscountValue", finalDiscountValue));
        }

        /// <summary>
        /// Inserts the row delivery date.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        /// <param name="productGroupInternalId">The internal id of the product group.</param>
        /// <param name="product">The product.</param>
        /// <param name="delDateId">The row's delivery date internal id.</param>
        /// <param name="delDate">The row's delivery date.</param>
        /// <param name="value">The row's delivery date quantity.</param>
        private void InsertBookingSheetOrderRowDelDate(
            int bookingSheetOrderInternalId,
            int productGroupInternalId,
            Product product,
            int delDateId,
            DateTime delDate,
            decimal value)
        {
            // The delivery date is bound as a date parameter, while other timestamps in this class
            // use DbDateTimeParameter. The id triple ties this row to its order row.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetOrderRowDelDateStatement, true,
                new DbIntParameter("headerId", bookingSheetOrderInternalId),
                new DbIntParameter("productGroupId", productGroupInternalId),
                new DbIntParameter("productId", product.ProductInternalId),
                new DbIntParameter("delDateId", delDateId),
                new DbDateParameter("DeliveryDate", delDate),
                new DbDecimalParameter("qty", value));
        }

        /// <summary>
        /// Inserts the incentive product.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order row.</param>
        /// <param name="product">The display order.</param>
        /// <param name="value">The quantity.</param>
        /// <param name="unit">The unit.</param>
        private void InsertBookingSheetOrderIncentiveProduct(int bookingSheetOrderInternalId, Product product, decimal value, string unit)
        {
            // The product's id, name and long name are copied along with the unit name and
            // quantity. The callers pass 0 for a missing quantity.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetOrderIncentiveProductStatement, true,
                new DbIntParameter("headerId", bookingSheetOrderInternalId),
                new DbIntParameter("productId", product.ProductInternalId),
                new DbStringParameter("ProductName", product.Name, true),
                new DbStringParameter("ProductLongName", product.LongName, true),
                new DbStringParameter("PackagingUnit", unit, true),
                new DbDecimalParameter("Quantity", value));
        }

        /// <summary>
        /// Deletes the booking sheet order editable recipients.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        private void DeleteBookingSheetOrderEditableRecipients(int bookingSheetOrderInternalId)
        {
            // Must run before DeleteBookingSheetOrderEditableRecipientsForBookingSheet, because
            // its delete statement looks up the addresses to remove in the editable list that the
            // other method clears.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteBookingSheetOrderEditableRecipientsStatement, false,
                new DbIntParameter("bookingSheetOrderId", bookingSheetOrderInternalId));
        }

        /// <summary>
        /// Inserts the booking sheet order recipient.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        /// <param name="email">The recipient email.</param>
        /// <param name="name">The recipient name.</param>
        private void InsertBookingSheetOrderRecipient(int bookingSheetOrderInternalId, string email, string name)
        {
            // Each recipient is written twice: once as a recipient with no sent time, and once as
            // an editable mark for its address. The mark is what lets the next save delete it
            // again.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetOrderRecipientStatement, false,
                new DbIntParameter("bookingSheetOrderId", bookingSheetOrderInternalId),
                new DbStringParameter("mail", email, true),
                new DbStringParameter("name", name, true),
                new DbDateTimeParameter("sent", null));

            // Without this mark, the recipient would not be matched by the editable-recipient
            // delete on the next save and would be kept permanently.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetOrderEditableRecipientsStatement, false,
                new DbIntParameter("bookingSheetOrderId", bookingSheetOrderInternalId),
                new DbStringParameter("mail", email, true));
        }

        /// <summary>
        /// Deletes the booking sheet order rows.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        private void DeleteBookingSheetOrderRows(int bookingSheetOrderInternalId)
        {
            // Clears every order row of the header. The callers then insert only the currently
            // filled products.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteBookingSheetOrderRowStatement,
                false,
                new DbIntParameter("headerId", bookingSheetOrderInternalId));
        }

        /// <summary>
        /// Deletes the booking sheet order rows delivery date.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        private void DeleteBookingSheetOrderRowDelDateRows(int bookingSheetOrderInternalId)
        {
            // Only the official save calls this. The other save paths leave existing delivery date
            // rows in place.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteBookingSheetOrderRowDelDateStatement,
                false,
                new DbIntParameter("headerId", bookingSheetOrderInternalId));
        }

        /// <summary>
        /// Deletes the booking sheet order incentive product.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        private void DeleteBookingSheetOrderIncentiveProduct(int bookingSheetOrderInternalId)
        {
            // Clears every incentive product of the header before the filled ones are inserted
            // again.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteBookingSheetOrderIncentiveProductStatement,
                false,
                new DbIntParameter("headerId", bookingSheetOrderInternalId));
        }

        /// <summary>
        /// Cancels the booking sheet order.
        /// </summary>
        /// <param name="bookingSheetOrderInternalId">The internal id of the booking sheet order.</param>
        /// <param name="cancelledDate">The cancelled date.</param>
        /// <param name="user">The user.</param>
        /// <param name="activity">The customer activity.</param>
        private void CancelBookingSheetOrder(int bookingSheetOrderInternalId, DateTime cancelledDate, User user, CustomerActivity activity)
        {
            // The header status becomes Cancelled. The activity is stored as null when none is
            // given, and the cancelling user's id and the given date are recorded.
            var statusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();

            DatabaseContext.Current.Database.ExecuteNonQuery(CancelBookingSheetOrderHeaderStatement, false,
                new DbIntParameter("ActivityId", activity == null ? (int?)null : activity.GetActivityInternalId()),
                new DbStringParameter("Status", statusToDbValueConverter.Convert(BookingSheetOrderStatus.Cancelled), true),
                new DbDateTimeParameter("CancelledDate", cancelledDate),
                new DbIntParameter("CancelledBy", user.UserInternalId),
                new DbIntParameter("headerId", bookingSheetOrderInternalId));
        }

        /// <summary>
        /// Loads product groups and their products when needed. It then reloads totals on each
        /// product's budget territory assignment, across all groups and all products and not only
        /// filled ones. Products without an assignment are skipped.
        /// </summary>
        private void ReloadBudgetTotals(OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            if (!officialBookingSheetOrder.ProductGroups.IsLoaded)
            {
                officialBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (var productGroup in officialBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                if (!productGroup.OfficialBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.OfficialBookingSheetOrderProducts.LoadItems();
                }

                foreach (var product in productGroup.OfficialBookingSheetOrderProducts.AllProducts.Where(x=>x.BudgetTerritoryAssignment!=null))
                {
                    product.BudgetTerritoryAssignment.ReloadTotals();
                }
            }
        }

        /// <summary>
        /// Same reload for a suggested order, walking every group's
        /// SuggestedBookingSheetOrderProducts.
        /// </summary>
        private void ReloadBudgetTotals(SuggestedBookingSheetOrder suggestedBookingSheetOrder)
        {
            if (!suggestedBookingSheetOrder.ProductGroups.IsLoaded)
            {
                suggestedBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (var productGroup in suggestedBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                if (!productGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.SuggestedBookingSheetOrderProducts.LoadItems();
                }

                foreach (var product in productGroup.SuggestedBookingSheetOrderProducts.AllProducts.Where(x=>x.BudgetTerritoryAssignment!=null))
                {
                    product.BudgetTerritoryAssignment.ReloadTotals();
                }
            }
        }

        /// <summary>
        /// Same reload through the interface. Any order implementing it can be passed, and its
        /// groups' ConfirmedSuggestedBookingSheetOrderProducts are walked.
        /// </summary>
        private void ReloadBudgetTotals(IConfirmedSuggestedBookingSheetOrder iConfirmedSuggestedBookingSheetOrder)
        {
            if (!iConfirmedSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
            {
                iConfirmedSuggestedBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (var productGroup in iConfirmedSuggestedBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                if (!productGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
                }

                foreach (var product in productGroup.ConfirmedSuggestedBookingSheetOrderProducts.AllProducts.Where(x=>x.BudgetTerritoryAssignment!=null))
                {
                    product.BudgetTerritoryAssignment.ReloadTotals();
                }
            }
        }

        internal void DeleteBookingSheetOrderEditableRecipientsForBookingSheet(int bookingSheetInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteEditableBookingSheetOrderRecipientsStatement,
                true,
                new DbIntParameter("bookingSheetOrderId", bookingSheetInternalId));
        }


        #region More Queries

        /// <summary>
        /// Declared after its use in DeleteBookingSheetOrderEditableRecipientsForBookingSheet. C#
        /// constants can be referenced anywhere in the class, so this position is valid. It clears
        /// every editable mark for one header.
        /// </summary>
        private const string DeleteEditableBookingSheetOrderRecipientsStatement =
            @"
         delete from EditableBookingSheetOrderRecipients
          where EditableBookingSheetOrderRecipients.BSOH_ID = @bookingSheetOrderId";

        #endregion
    }
}
