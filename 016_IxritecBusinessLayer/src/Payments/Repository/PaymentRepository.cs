/*
 * Stores payments and their items in the database through DatabaseContext.Current.Database. The
 * first Save runs one transaction lambda that draws ids from a device-based generator, then writes
 * the header, then each item by type along with a budget spending entry, then check details when
 * present, then the EditablePayments marker, and last the email recipients. It returns a
 * HistoricalPayment built from the internal id it assigned. The second Save rewrites only the
 * editable email recipients of a payment that already exists. The SQL sits in constants at the
 * end, and one BudgetSpendingRepository instance is shared by every call.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Payments.Repository
{
   /// <summary>
   /// Every statement this class runs itself goes through DatabaseContext.Current.Database. Budget
   /// rows are written through the _budgetSpendingRepository field, which is called from inside the
   /// same transaction lambda.
   /// </summary>
   internal class PaymentRepository
   {
      /// <summary>
      /// Each PaymentRepository creates and owns its own BudgetSpendingRepository, which both Save
      /// overloads reach through the readonly field.
      /// </summary>
      internal PaymentRepository()
      {
         _budgetSpendingRepository = new BudgetSpendingRepository();
      }

      /// <summary>
      /// The caller must supply a non-null PaymentMethod and Customer, because InsertPaymentHeader
      /// reads both without a null check. The user must also carry a Device for id generation.
      /// Activity may be null, and then the header's APP_ID is written as null.
      /// </summary>
      internal HistoricalPayment Save(EditablePayment editablePayment, User user, CustomerActivity activity)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
               {
                  // The internal id and the payment number come from separate generator entries,
                  // so they are not tied to each other.
                  var idGenerator = new DatabaseIdGenerator(user.Device);

                  // The id is stored on the payment before any insert because every statement
                  // below and the returned HistoricalPayment read PaymentInternalId.Value.
                  editablePayment.PaymentInternalId = idGenerator.GenerateTabId(DatabaseTable.PaymentInternalId);

                  // This prefixed string is only written to the header's PMT_PaymentNumber column.
                  // Every other reference uses the integer internal id.
                  var paymentId = idGenerator.GenerateTabIdWithPrefix(DatabaseTable.PaymentId);

                  // Booking sheet items are numbered on their own counter, while order and
                  // compensation items share the second counter. Items [Order, BookingSheet,
                  // Compensation, BookingSheet] get ids 1, 1, 2, 2. Order and compensation rows
                  // both go into PaymentItemORD, so sharing the counter keeps PMT_ID plus PMTI_ID
                  // distinct in that table.
                  var bookingSheetOrderItemModelId = 1;
                  var orderItemModelId = 1;

                  // The header row must exist before the item, check and recipient rows that refer
                  // to the same PMT_ID.
                  InsertPaymentHeader(editablePayment.PaymentInternalId.Value, paymentId, editablePayment, user, activity);

                  // Items are numbered in the order this collection yields them, so changing that
                  // order changes the stored PMTI_ID values.
                  foreach (var editablePaymentItem in editablePayment.PaymentItems.AlllEditablePaymentItems)
                  {
                     // An item whose Type is none of the three cases below gets no row and no
                     // budget entry, and it does not advance either counter.
                     switch (editablePaymentItem.Type)
                     {
                        case PaymentItemType.BookingSheet:
                           // This cast relies on Type matching the runtime class. A mismatch
                           // throws InvalidCastException inside the transaction lambda.
                           var editablePaymentBookingSheetItem = (EditablePaymentBookingSheetItem)editablePaymentItem;

                           // A booking sheet item with a null Value is skipped entirely: no row,
                           // no budget spending and no counter step. The next stored item
                           // therefore keeps the numbering consecutive.
                           if (editablePaymentBookingSheetItem.Value != null)
                           {
                              // The number is written back onto the item so that the caller's
                              // object matches the stored PMTI_ID.
                              editablePaymentBookingSheetItem.PaymentItemInternalId = bookingSheetOrderItemModelId;
                              InsertPaymentItemBookingSheetOrder(editablePayment.PaymentInternalId.Value, editablePaymentBookingSheetItem.PaymentItemInternalId.Value, editablePaymentBookingSheetItem);
                              // Budget spending is recorded after the item row and the paid flag
                              // have been written, and it receives the whole payment as well as
                              // the item.
                              _budgetSpendingRepository.InsertBudgetSpending(editablePayment, editablePaymentBookingSheetItem, user);
                              bookingSheetOrderItemModelId++;
                           }
                           break;
                        case PaymentItemType.Order:
                           var editablePaymentOrderItem = (EditablePaymentOrderItem)editablePaymentItem;

                           // Unlike booking sheet items, order items are stored no matter what
                           // value they hold.
                           editablePaymentOrderItem.PaymentItemInternalId = orderItemModelId;
                           InsertPaymentItemOrder(editablePayment.PaymentInternalId.Value, editablePaymentOrderItem.PaymentItemInternalId.Value, editablePaymentOrderItem);
                           _budgetSpendingRepository.InsertBudgetSpending(editablePayment, editablePaymentOrderItem, user);
                           orderItemModelId++;

                           break;
                        case PaymentItemType.Compensation:
                           var editablePaymentCompensatedItem = (EditablePaymentCompensatedItem)editablePaymentItem;

                           // Compensation items draw from the same counter as order items because
                           // they are written into the same PaymentItemORD table.
                           editablePaymentCompensatedItem.PaymentItemInternalId = orderItemModelId;
                           InsertPaymentItemCompensation(editablePayment.PaymentInternalId.Value, editablePaymentCompensatedItem.PaymentItemInternalId.Value, editablePaymentCompensatedItem);
                           _budgetSpendingRepository.InsertBudgetSpending(editablePayment, editablePaymentCompensatedItem, user);

                           orderItemModelId++;

                           break;
                     }
                  }

                  // Only check payments get extra rows. The type pattern is false for null or any
                  // other method, so nothing is written for them.
                  if (editablePayment.PaymentMethod is CheckPaymentMethod checkPaymentMethod)
                  {
                     InsertCheckPayment(editablePayment.PaymentInternalId.Value, checkPaymentMethod);

                     // The CheckPayment row is written even when the number is empty. The number
                     // history entry is added only when a number exists.
                     if (!string.IsNullOrEmpty(checkPaymentMethod.Number))
                     {
                        InsertCheckPaymentNumberHistory(checkPaymentMethod);
                     }
                  }

                  // This marks the new payment as editable, so it is listed in EditablePayments.
                  InsertEditablePayments(editablePayment.PaymentInternalId.Value);

                  // Recipients are written only if the collection has been loaded. Read-only
                  // recipients are skipped here, so this method never stores them.
                  if (editablePayment.PaymentEmailRecipients.IsLoaded)
                  {
                     foreach (var paymentEmailRecipient in editablePayment.PaymentEmailRecipients.Where(x => !x.IsReadOnly))
                     {
                        InsertPaymentRecipient(editablePayment.PaymentInternalId.Value, paymentEmailRecipient);
                     }
                  }
               });

         // The result is created after ExecuteWithinTransaction returns, using the id assigned
         // inside the lambda.
         return new HistoricalPayment(editablePayment.PaymentInternalId.Value);
      }

      /// <summary>
      /// If the recipients were never loaded, the transaction runs with no statements and nothing
      /// changes. Otherwise the editable recipients are replaced by the current non-read-only
      /// entries, and other recipient rows are kept.
      /// </summary>
      internal void Save(HistoricalPayment historicalPayment)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
               {
                  if (historicalPayment.PaymentEmailRecipients.IsLoaded)
                  {
                     // This delete must run before the tracking rows below are removed. Its
                     // subquery looks up EditablePaymentEmailRecipients to find which
                     // PaymentRecipient rows to drop. Reversing the two steps would leave the old
                     // editable recipients in PaymentRecipient.
                     DeletePaymentEmailEditablePaymentRecipient(historicalPayment.PaymentInternalId);

                     // All of this payment's tracking rows are cleared. InsertPaymentRecipient
                     // below adds them back for each recipient it writes, so the tracking set
                     // always matches the current editable list.
                     DatabaseContext.Current.Database.ExecuteNonQuery(
                        DeleteEditablePaymentEmailRecipientsStatement,
                        true,
                        new DbIntParameter("paymentId", historicalPayment.PaymentInternalId));

                     // Read-only recipients are neither deleted above, unless their mail was
                     // tracked as editable, nor inserted here.
                     foreach (var paymentEmailRecipient in historicalPayment.PaymentEmailRecipients.Where(x => !x.IsReadOnly))
                     {
                        InsertPaymentRecipient(historicalPayment.PaymentInternalId, paymentEmailRecipient);
                     }
                  }
               });
      }

      /// <summary>
      /// Writes the Payment row. The payment type id stays 0 when the method's Type is neither
      /// NonCheck nor Check, or when the object is not of the class its Type names, since the
      /// as-cast then yields null.
      /// </summary>
      private void InsertPaymentHeader(int paymentInternalId, string paymentId, EditablePayment editablePayment, User user, CustomerActivity activity)
      {
         var paymentTypeInternalId = 0;

         switch (editablePayment.PaymentMethod.Type)
         {
            case PaymentMethodTypes.NonCheck:
               var nonCheckPaymentMethod = editablePayment.PaymentMethod as NonCheckPaymentMethod;
               if (nonCheckPaymentMethod != null)
               {
                  paymentTypeInternalId = nonCheckPaymentMethod.PaymentMethodTypeNonCheck.PaymentTypeInternalId;
               }

               break;
            case PaymentMethodTypes.Check:
               var checkPaymentMethod = editablePayment.PaymentMethod as CheckPaymentMethod;
               if (checkPaymentMethod != null)
               {
                  paymentTypeInternalId = checkPaymentMethod.PaymentMethodType.PaymentTypeInternalId;
               }

               break;
         }

         // The payer is looked up only when a sales team is set. Without one, both salesTeamId and
         // payerId are written as null.
         Customer payer = null;

         if (editablePayment.SalesTeam != null)
         {
            // The preferred payer comes from the customer's data for this sales team. When that is
            // null, the payer column is written as null.
            payer = editablePayment.Customer.GetSTData(editablePayment.SalesTeam).PreferredPayer;
         }

         // The payer's id is stored in PMT_PayToCustomer. The creation time comes from
         // CurrentDateTime.Instance rather than the database clock.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertPaymentHeaderStatement,
            false,
            new DbIntParameter("paymentId", paymentInternalId),
            new DbIntParameter("typeId", paymentTypeInternalId),
            new DbIntParameter("salesTeamId", editablePayment.SalesTeam?.SalesTeamInternalId),
            new DbIntParameter("customerId", editablePayment.Customer.CustomerInternalId),
            new DbIntParameter("payerId", payer?.CustomerInternalId),
            new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
            new DbStringParameter("paymentNumber", paymentId),
            new DbStringParameter("contactName", editablePayment.ContactName),
            new DbBlobParamter("contactSignature", editablePayment.ContactSignature),
            new DbIntParameter("creator", user.UserInternalId),
            new DbIntParameter("activityId", activity?.GetActivityInternalId()));
      }

      /// <summary>
      /// Writes a booking sheet payment item and then stamps the matching order row as paid. Each
      /// of the six codelist values becomes its item's internal id, or null when unset.
      /// </summary>
      private void InsertPaymentItemBookingSheetOrder(int paymentInternalId, int paymentItemId, EditablePaymentBookingSheetItem editablePaymentBookingSheetItem)
      {
         int? CL1 = null;

         if (editablePaymentBookingSheetItem.Codelist1Value != null)
         {
            CL1 = editablePaymentBookingSheetItem.Codelist1Value.CodelistItemInternalId;
         }

         int? CL2 = null;

         if (editablePaymentBookingSheetItem.Codelist2Value != null)
         {
            CL2 = editablePaymentBookingSheetItem.Codelist2Value.CodelistItemInternalId;
         }

         int? CL3 = null;

         if (editablePaymentBookingSheetItem.Codelist3Value != null)
         {
            CL3 = editablePaymentBookingSheetItem.Codelist3Value.CodelistItemInternalId;
         }

         int? CL4 = null;

         if (editablePaymentBookingSheetItem.Codelist4Value != null)
         {
            CL4 = editablePaymentBookingSheetItem.Codelist4Value.CodelistItemInternalId;
         }

         int? CL5 = null;

         if (editablePaymentBookingSheetItem.Codelist5Value != null)
         {
            CL5 = editablePaymentBookingSheetItem.Codelist5Value.CodelistItemInternalId;
         }

         int? CL6 = null;

         if (editablePaymentBookingSheetItem.Codelist6Value != null)
         {
            CL6 = editablePaymentBookingSheetItem.Codelist6Value.CodelistItemInternalId;
         }

         // The booking sheet order id, product group id and product id written here are the same
         // three values the update below uses to find the order row.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertPaymentItemBookingSheetOrderStatement,
            true,
            new DbIntParameter("paymentId", paymentInternalId),
            new DbIntParameter("paymentItemId", paymentItemId),
            new DbIntParameter("bookingSheetOrderId", editablePaymentBookingSheetItem.BookingSheetOrder.BookingSheetOrderInternalId),
            new DbIntParameter("BookingSheetGroupId", editablePaymentBookingSheetItem.BookingSheetOrderProduct.BookingSheetProductGroupInternalId),
            new DbIntParameter("BookingSheetProductId", editablePaymentBookingSheetItem.BookingSheetOrderProduct.ProductInternalId),
            new DbDecimalParameter("value", editablePaymentBookingSheetItem.Value),
            new DbIntParameter("CL1", CL1),
            new DbIntParameter("CL2", CL2),
            new DbIntParameter("CL3", CL3),
            new DbIntParameter("CL4", CL4),
            new DbIntParameter("CL5", CL5),
            new DbIntParameter("CL6", CL6),
            new DbStringParameter("TReserved", editablePaymentBookingSheetItem.TextField),
            new DbIntParameter("LReserved", editablePaymentBookingSheetItem.IntegerField),
            new DbDecimalParameter("NReserved", editablePaymentBookingSheetItem.DecimalField));

         // The paid time is read again from CurrentDateTime, so it can differ slightly from the
         // header's creation time.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            UpdateBookingSheetOrderRowPaidStatement,
            true,
            new DbDateTimeParameter("paid", CurrentDateTime.Instance.Get()),
            new DbIntParameter("headerId", editablePaymentBookingSheetItem.BookingSheetOrder.BookingSheetOrderInternalId),
            new DbIntParameter("productGroupId", editablePaymentBookingSheetItem.BookingSheetOrderProduct.BookingSheetProductGroupInternalId),
            new DbIntParameter("productId", editablePaymentBookingSheetItem.BookingSheetOrderProduct.ProductInternalId));
      }

      /// <summary>
      /// Writes an order payment item: the value without VAT, three VAT rate and amount pairs, and
      /// six nullable codelist ids that are null when unset.
      /// </summary>
      private void InsertPaymentItemOrder(int paymentInternalId, int paymentItemId, EditablePaymentOrderItem editablePaymentOrderItem)
      {
         int? CL1 = null;

         if (editablePaymentOrderItem.Codelist1Value != null)
         {
            CL1 = editablePaymentOrderItem.Codelist1Value.CodelistItemInternalId;
         }

         int? CL2 = null;

         if (editablePaymentOrderItem.Codelist2Value != null)
         {
            CL2 = editablePaymentOrderItem.Codelist2Value.CodelistItemInternalId;
         }

         int? CL3 = null;

         if (editablePaymentOrderItem.Codelist3Value != null)
         {
            CL3 = editablePaymentOrderItem.Codelist3Value.CodelistItemInternalId;
         }

         int? CL4 = null;

         if (editablePaymentOrderItem.Codelist4Value != null)
         {
            CL4 = editablePaymentOrderItem.Codelist4Value.CodelistItemInternalId;
         }

         int? CL5 = null;

         if (editablePaymentOrderItem.Codelist5Value != null)
         {
            CL5 = editablePaymentOrderItem.Codelist5Value.CodelistItemInternalId;
         }

         int? CL6 = null;

         if (editablePaymentOrderItem.Codelist6Value != null)
         {
            CL6 = editablePaymentOrderItem.Codelist6Value.CodelistItemInternalId;
         }

         // The final order's id fills ORD_TID, and the read-only order item's id fills ORDR_ID.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertPaymentItemOrderStatement,
            true,
            new DbIntParameter("paymentId", paymentInternalId),
            new DbIntParameter("paymentItemId", paymentItemId),
            new DbIntParameter("OrderId", editablePaymentOrderItem.FinalOrder.OrderInternalId),
            new DbIntParameter("OrderItemId", editablePaymentOrderItem.ReadOnlyOrderItem.OrderItemInternalId),
            new DbDecimalParameter("value", editablePaymentOrderItem.ValueWithoutVAT),
            new DbDecimalParameter("vatRate", editablePaymentOrderItem.VATRate),
            new DbDecimalParameter("vatValue", editablePaymentOrderItem.VAT),
            new DbDecimalParameter("vatRate2", editablePaymentOrderItem.VAT2Rate),
            new DbDecimalParameter("vatValue2", editablePaymentOrderItem.VAT2),
            new DbDecimalParameter("vatRate3", editablePaymentOrderItem.VAT3Rate),
            new DbDecimalParameter("vatValue3", editablePaymentOrderItem.VAT3),
            new DbIntParameter("CL1", CL1),
            new DbIntParameter("CL2", CL2),
            new DbIntParameter("CL3", CL3),
            new DbIntParameter("CL4", CL4),
            new DbIntParameter("CL5", CL5),
            new DbIntParameter("CL6", CL6),
            new DbStringParameter("TReserved", editablePaymentOrderItem.TextField),
            new DbIntParameter("LReserved", editablePaymentOrderItem.IntegerField),
            new DbDecimalParameter("NReserved", editablePaymentOrderItem.DecimalField));
      }

      /// <summary>
      /// Writes a compensation item through the order statement into PaymentItemORD. The codelist
      /// handling matches the order item method.
      /// </summary>
      private void InsertPaymentItemCompensation(int paymentInternalId, int paymentItemId, EditablePaymentCompensatedItem editablePaymentCompensatedItem)
      {
         int? CL1 = null;

         if (editablePaymentCompensatedItem.Codelist1Value != null)
         {
            CL1 = editablePaymentCompensatedItem.Codelist1Value.CodelistItemInternalId;
         }

         int? CL2 = null;

         if (editablePaymentCompensatedItem.Codelist2Value != null)
         {
            CL2 = editablePaymentCompensatedItem.Codelist2Value.CodelistItemInternalId;
         }

         int? CL3 = null;

         if (editablePaymentCompensatedItem.Codelist3Value != null)
         {
            CL3 = editablePaymentCompensatedItem.Codelist3Value.CodelistItemInternalId;
         }

         int? CL4 = null;

         if (editablePaymentCompensatedItem.Codelist4Value != null)
         {
            CL4 = editablePaymentCompensatedItem.Codelist4Value.CodelistItemInternalId;
         }

         int? CL5 = null;

         if (editablePaymentCompensatedItem.Codelist5Value != null)
         {
            CL5 = editablePaymentCompensatedItem.Codelist5Value.CodelistItemInternalId;
         }

         int? CL6 = null;

         if (editablePaymentCompensatedItem.Codelist6Value != null)
         {
            CL6 = editablePaymentCompensatedItem.Codelist6Value.CodelistItemInternalId;
         }

         // The compensation id goes into ORD_TID and the compensated item id into ORDR_ID, the
         // same columns that order ids use.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertPaymentItemOrderStatement,
            true,
            new DbIntParameter("paymentId", paymentInternalId),
            new DbIntParameter("paymentItemId", paymentItemId),
            new DbIntParameter("OrderId", editablePaymentCompensatedItem.FinalCompensation.CompensationInternalId),
            new DbIntParameter("OrderItemId", editablePaymentCompensatedItem.ReadOnlyCompensatedItem.CompensatedItemInternalId),
            new DbDecimalParameter("value", editablePaymentCompensatedItem.ValueWithoutVAT),
            new DbDecimalParameter("vatRate", editablePaymentCompensatedItem.VATRate),
            new DbDecimalParameter("vatValue", editablePaymentCompensatedItem.VAT),
            new DbDecimalParameter("vatRate2", editablePaymentCompensatedItem.VAT2Rate),
            new DbDecimalParameter("vatValue2", editablePaymentCompensatedItem.VAT2),
            new DbDecimalParameter("vatRate3", editablePaymentCompensatedItem.VAT3Rate),
            new DbDecimalParameter("vatValue3", editablePaymentCompensatedItem.VAT3),
            new DbIntParameter("CL1", CL1),
            new DbIntParameter("CL2", CL2),
            new DbIntParameter("CL3", CL3),
            new DbIntParameter("CL4", CL4),
            new DbIntParameter("CL5", CL5),
            new DbIntParameter("CL6", CL6),
            new DbStringParameter("TReserved", editablePaymentCompensatedItem.TextField),
            new DbIntParameter("LReserved", editablePaymentCompensatedItem.IntegerField),
            new DbDecimalParameter("NReserved", editablePaymentCompensatedItem.DecimalField));
      }

      /// <summary>
      /// Writes the check details for the payment. The photo is stored by its storage file name.
      /// </summary>
      private void InsertCheckPayment(int paymentInternalId, CheckPaymentMethod checkPaymentMethod)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertCheckPaymentStatement,
            false,
            new DbIntParameter("paymentId", paymentInternalId),
            new DbStringParameter("number", checkPaymentMethod.Number),
            new DbDateParameter("date", string.IsNullOrEmpty(checkPaymentMethod.Number) ? null : (DateTime?)checkPaymentMethod.Date),
            new DbStringParameter("bankName", checkPaymentMethod.BankName),
            new DbStringParameter("photo", checkPaymentMethod.PhotoName));
      }

      /// <summary>
      /// The history row holds only the check number and no payment id. It is written only when
      /// Save has a non-empty number.
      /// </summary>
      private void InsertCheckPaymentNumberHistory(CheckPaymentMethod checkPaymentMethod)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertCheckPaymentNumberHistoryStatement,
            false,
            new DbStringParameter("number", checkPaymentMethod.Number));
      }

      /// <summary>
      /// Removes only this payment's PaymentRecipient rows whose mail is listed as editable for the
      /// same payment. Recipients stored without a tracking row stay.
      /// </summary>
      private void DeletePaymentEmailEditablePaymentRecipient(int paymentInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            DeletePaymentEditableRecipients,
            false,
            new DbIntParameter("paymentId", paymentInternalId));
      }

      /// <summary>
      /// Each recipient produces two rows: the recipient itself and a tracking row keyed by payment
      /// and mail. DeletePaymentEmailEditablePaymentRecipient later relies on that tracking row.
      /// </summary>
      private void InsertPaymentRecipient(int paymentInternalId, PaymentEmailRecipient paymentEmailRecipient)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertPaymentRecipientStatement,
            false,
            new DbIntParameter("paymentId", paymentInternalId),
            new DbStringParameter("mail", paymentEmailRecipient.Email),
            new DbStringParameter("name", paymentEmailRecipient.Name));

         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertPaymentMailEditableRecipientStatement,
            false,
            new DbIntParameter("paymentId", paymentInternalId),
            new DbStringParameter("mail", paymentEmailRecipient.Email));
      }

      /// <summary>
      /// Adds the single marker row for the payment in EditablePayments.
      /// </summary>
      private void InsertEditablePayments(int paymentInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertEditablePaymentsStatement,
            false,
            new DbIntParameter("paymentId", paymentInternalId));
      }

      #region SQL

      /// <summary>
      /// The parameter order matches the column list. payerId fills PMT_PayToCustomer and
      /// activityId fills APP_ID.
      /// </summary>
      private const string InsertPaymentHeaderStatement = @"
         insert into Payment(
            PMT_ID,
            PMTT_ID,
            ST_ID,
            CUS_ID,
            PMT_PayToCustomer,
            PMT_DateCreated,
            PMT_PaymentNumber,
            PMT_ContactName,
            PMT_ContactSignature,
            PMT_Creator,            
            APP_ID)
         values (
            @paymentId,
            @typeId,
            @salesTeamId,
            @customerId,
            @payerId,
            @dateCreated,
            @paymentNumber,
            @contactName,
            @contactSignature,
            @creator,            
            @activityId)";

      /// <summary>
      /// The booking sheet order id, group id and product id go into BSOH_ID, BSPG_ID and PRD_ID,
      /// the same keys the paid update filters on.
      /// </summary>
      private const string InsertPaymentItemBookingSheetOrderStatement = @"
         insert into PaymentItemBSO(
            PMT_ID,
            PMTI_ID,
            BSOH_ID,
            BSPG_ID,
            PRD_ID,
            PMTI_Value,
            PMTI_CL1,
            PMTI_CL2,
            PMTI_CL3,
            PMTI_CL4,
            PMTI_CL5,
            PMTI_CL6,
            PMTI_TReserved,
            PMTI_LReserved,
            PMTI_NReserved)
         values (
            @paymentId,
            @paymentItemId,
            @bookingSheetOrderId,
            @BookingSheetGroupId,
            @BookingSheetProductId,
            @value,
            @CL1,
            @CL2,
            @CL3,
            @CL4,
            @CL5,
            @CL6,
            @TReserved,
            @LReserved,
            @NReserved)";

      /// <summary>
      /// Every BookingSheetOrderRow matching all three keys gets the timestamp, so several rows can
      /// be updated at once.
      /// </summary>
      private const string UpdateBookingSheetOrderRowPaidStatement = @"
         update BookingSheetOrderRow
            set BSOR_Paid = @paid
          where BSOH_ID = @headerId
            and BSPG_ID = @productGroupId
            and PRD_ID = @productId";

      /// <summary>
      /// This statement is shared by order and compensation items. The vatRate and vatValue pairs
      /// map to the PMTI_TaxP and PMTI_TaxS columns.
      /// </summary>
      private const string InsertPaymentItemOrderStatement = @"
         insert into PaymentItemORD(
            PMT_ID,
            PMTI_ID,
            ORD_TID,
            ORDR_ID,
            PMTI_Value,
            PMTI_TaxP,
            PMTI_TaxS,
            PMTI_TaxP2,
            PMTI_TaxS2,
            PMTI_TaxP3,
            PMTI_TaxS3,
            PMTI_CL1,
            PMTI_CL2,
            PMTI_CL3,
            PMTI_CL4,
            PMTI_CL5,
            PMTI_CL6,
            PMTI_TReserved,
            PMTI_LReserved,
            PMTI_NReserved)
         values (
            @paymentId,
            @paymentItemId,
            @OrderId,
            @OrderItemId,
            @value,
            @vatRate, 
            @vatValue, 
            @vatRate2, 
            @vatValue2,
            @vatRate3, 
            @vatValue3,
            @CL1,
            @CL2,
            @CL3,
            @CL4,
            @CL5,
            @CL6,
            @TReserved,
            @LReserved,
            @NReserved)";

      /// <summary>
      /// CHPMT_Date receives null whenever the check number is empty, as set in InsertCheckPayment.
      /// </summary>
      private const string InsertCheckPaymentStatement = @"
         insert into CheckPayment(
            PMT_ID,
            CHPMT_Number,
            CHPMT_Date,
            CHPMT_BankName,
            CHPMT_Photo_StorageFileName)
         values (
            @paymentId,
            @number,
            @date,
            @bankName,
            @photo)";

      /// <summary>
      /// The number is stored on its own, without any payment reference.
      /// </summary>
      private const string InsertCheckPaymentNumberHistoryStatement = @"
         insert into CheckPaymentNumberHistory(
            CHPMT_Number)
         values (
            @number)";

      /// <summary>
      /// The subquery limits the delete to mails tracked as editable for the same payment, and both
      /// conditions use the same paymentId.
      /// </summary>
      private const string DeletePaymentEditableRecipients = @"
         delete from PaymentRecipient
         where PMT_ID = @paymentId
           and PMTR_Mail in (select EditablePaymentEmailRecipients.EPER_Mail 
                               from EditablePaymentEmailRecipients 
                              where EditablePaymentEmailRecipients.PMT_ID = @paymentId)";

      /// <summary>
      /// A plain insert with payment id, mail and recipient name.
      /// </summary>
      private const string InsertPaymentRecipientStatement = @"
         insert into PaymentRecipient(
            PMT_ID,
            PMTR_Mail,
            PMTR_RecipientName)
         values (
            @paymentId,
            @mail,
            @name)";

      /// <summary>
      /// Tracking rows record only the payment and mail, and the subquery in
      /// DeletePaymentEditableRecipients matches on that mail.
      /// </summary>
      private const string InsertPaymentMailEditableRecipientStatement = @"
         insert into EditablePaymentEmailRecipients(
            PMT_ID,
            EPER_Mail)
         values (
            @paymentId,
            @mail)";

      /// <summary>
      /// One row per payment, written only by the first Save.
      /// </summary>
      private const string InsertEditablePaymentsStatement = @"
         insert into EditablePayments(
            PMT_ID)
         values (
            @paymentId)";

      /// <summary>
      /// Removes all tracking rows for the payment. It must run after
      /// DeletePaymentEditableRecipients, which still reads them.
      /// </summary>
      private const string DeleteEditablePaymentEmailRecipientsStatement = @"
         delete from EditablePaymentEmailRecipients
          where EditablePaymentEmailRecipients.PMT_ID = @paymentId";

      #endregion

      #region Budgets

      /// <summary>
      /// Created once in the constructor and used for each stored item of every payment this
      /// instance saves.
      /// </summary>
      private readonly BudgetSpendingRepository _budgetSpendingRepository;

      #endregion
   }
}
