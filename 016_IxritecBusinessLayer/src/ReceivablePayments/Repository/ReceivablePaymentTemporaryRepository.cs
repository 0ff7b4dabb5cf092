/*
 * Stores the in-progress edit state of a receivable payment in two scratch tables,
 * TemporaryCashMovement and TemporarySelectedReceivable, with every row keyed by the payment's
 * TemporaryReceivablePaymentInternalId. Each method reads values from the editable object it is
 * given, wraps them in typed Db parameters and runs one fixed statement through
 * DatabaseContext.Current.Database.ExecuteNonQuery. The class keeps no fields of its own; the only
 * shared state is that ambient database context. A cash movement row has to be created with
 * InsertCashMovement before the per-column update methods can affect it, because each update
 * matches on the payment id and the cash movement id together, and a plain SQL update that matches
 * no row changes nothing. Open items are inserted for a payment in one pass and then have their
 * visibility and selection flags switched one item at a time.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
   /// <summary>
   /// Each method is one database round trip with no local caching, so the scratch tables always
   /// hold the latest value written, not a snapshot taken at insert time.
   /// </summary>
   internal class ReceivablePaymentTemporaryRepository
   {
      /// <summary>
      /// Fills only the key columns, the cash desk and the amount; Description, Note, the reserved
      /// columns and the document columns are left out here and are written later by the matching
      /// Update methods.
      /// </summary>
      private const string InsertCashMovementStatement =
         @"
         insert into TemporaryCashMovement(
            ReceivablePaymentInternalId,
            CashDeskInternalId,
            CashMovementInternalId,
            Amount)
         values
            (@receivablePaymentInternalId,
             @cashDeskInternalId,
             @cashMovementInternalId,
             @amount)";

      /// <summary>
      /// Only the payment id, the open item id and IsCredit come from the caller; every new row
      /// starts with IsFiltered = 1, IsVisible = 1 and IsSelected = 0, so an item is shown but not
      /// chosen until UpdateIsOpenItemSelected runs.
      /// </summary>
      private const string InsertOpenItemStatement =
         @"
         insert into TemporarySelectedReceivable(
            ReceivablePaymentInternalId,
            ReceivableInternalId,
            IsFiltered,
            IsVisible,
            IsSelected,
            IsCredit)
         values
            (@receivablePaymentInternalId,
             @openItemInternalId,
             1,
             1,
             0,
             @isCredit)";

      /// <summary>
      /// Deletes only the one row for this payment and cash movement pair; the payment's other cash
      /// movements stay in the table.
      /// </summary>
      private const string DeleteCashMovementStatement =
         @"
         delete from TemporaryCashMovement
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      /// <summary>
      /// This and each following TemporaryCashMovement update set exactly one column, using the
      /// same payment id plus cash movement id condition, so a call touches at most the row of that
      /// one movement.
      /// </summary>
      private const string UpdateAmountStatement =
         @"
         update TemporaryCashMovement
            set Amount = @amount
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateDescriptionStatement =
         @"
         update TemporaryCashMovement
            set Description = @description
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateReservedTextStatement =
         @"
         update TemporaryCashMovement
            set ReservedText = @reservedText
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateReservedIntegerStatement =
         @"
         update TemporaryCashMovement
            set ReservedInteger = @reservedInteger
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateReservedDecimalStatement =
         @"
         update TemporaryCashMovement
            set ReservedDecimal = @reservedDecimal
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateNoteStatement =
         @"
         update TemporaryCashMovement
            set Note = @note
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateDocumentNumberStatement =
         @"
         update TemporaryCashMovement
            set DocumentNumber = @documentNumber
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateDocumentDateStatement =
         @"
         update TemporaryCashMovement
            set DocumentDate = @documentDate
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";


      private const string UpdateEmittingEntityStatement =
         @"
         update TemporaryCashMovement
            set EmittingEntity = @emittingEntity
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      private const string UpdateDocumentPhotoNameStatement =
         @"
         update TemporaryCashMovement
            set DocumentPhotoName = @documentPhotoName
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and CashMovementInternalId = @cashMovementInternalId";

      /// <summary>
      /// IsFiltered is given the same value as IsVisible. Hiding an item therefore also marks it
      /// filtered out, showing it marks it filtered in, and after this statement the two flags are
      /// equal for that row.
      /// </summary>
      private const string UpdateOpenItemIsVisibleStatement =
         @"
         update TemporarySelectedReceivable
            set IsVisible = @isVisible,
                IsFiltered = @isVisible
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and ReceivableInternalId = @openItemInternalId";

      private const string UpdateOpenItemIsSelectedStatement =
         @"
         update TemporarySelectedReceivable
            set IsSelected = @isSelected
          where ReceivablePaymentInternalId = @receivablePaymentInternalId
            and ReceivableInternalId = @openItemInternalId";

      /// <summary>
      /// The amount written is the movement's Sum. The cash desk id is sent as an int, while both
      /// the payment id and the movement id are sent as strings, matching the parameter types the
      /// later updates use for the key.
      /// </summary>
      internal void InsertCashMovement(EditableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertCashMovementStatement, true,
            new DbStringParameter("receivablePaymentInternalId", editableCashMovement.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbIntParameter("cashDeskInternalId", editableCashMovement.CashDesk.CashDeskInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovement.TemporaryCashMovementInternalId),
            new DbDecimalParameter("amount", editableCashMovement.Sum));
      }

      /// <summary>
      /// Declared with the interface type but cast to EditableCashMovement to reach the temporary
      /// ids, so the argument must be an EditableCashMovement or the cast throws
      /// InvalidCastException before any SQL runs.
      /// </summary>
      internal void DeleteCashMovement(IReceivableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCashMovementStatement, true,
            new DbStringParameter("receivablePaymentInternalId", ((EditableCashMovement)editableCashMovement).EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", ((EditableCashMovement)editableCashMovement).TemporaryCashMovementInternalId));
      }

      #region EditableCashMovement

      /// <summary>
      /// Copies the current Sum into the Amount column. Call it after Sum changes, since the table
      /// is not refreshed any other way by this class.
      /// </summary>
      internal void UpdateAmount(EditableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAmountStatement, true,
            new DbDecimalParameter("amount", editableCashMovement.Sum),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovement.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovement.TemporaryCashMovementInternalId));
      }

      /// <summary>
      /// Writes Description as a string parameter; the value passed is whatever the movement
      /// currently holds.
      /// </summary>
      internal void UpdateDescription(EditableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDescriptionStatement, true,
            new DbStringParameter("description", editableCashMovement.Description),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovement.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovement.TemporaryCashMovementInternalId));
      }

      /// <summary>
      /// The ReservedText column is fed from TextField; in the same way ReservedInteger below takes
      /// IntegerField and ReservedDecimal takes DecimalField, so the column names and the property
      /// names do not match one to one.
      /// </summary>
      internal void UpdateReservedText(EditableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateReservedTextStatement, true,
            new DbStringParameter("reservedText", editableCashMovement.TextField),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovement.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovement.TemporaryCashMovementInternalId));
      }

      internal void UpdateReservedInteger(EditableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateReservedIntegerStatement, true,
            new DbIntParameter("reservedInteger", editableCashMovement.IntegerField),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovement.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovement.TemporaryCashMovementInternalId));
      }

      internal void UpdateReservedDecimal(EditableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateReservedDecimalStatement, true,
            new DbDecimalParameter("reservedDecimal", editableCashMovement.DecimalField),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovement.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovement.TemporaryCashMovementInternalId));
      }

      /// <summary>
      /// Writes the movement's Note into the Note column for its single row.
      /// </summary>
      internal void UpdateNote(EditableCashMovement editableCashMovement)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateNoteStatement, true,
            new DbStringParameter("note", editableCashMovement.Note),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovement.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovement.TemporaryCashMovementInternalId));
      }

      #endregion EditableCashMovement

      #region EditableCashMovementOfTypeDocument

      /// <summary>
      /// The document methods take EditableCashMovementOfTypeDocument so they can read
      /// DocumentNumber, DocumentDate, EmittingEntity and DocumentPhotoName, while still using the
      /// same inherited payment and movement ids as the key.
      /// </summary>
      internal void UpdateDocumentNumber(EditableCashMovementOfTypeDocument editableCashMovementOfTypeDocument)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDocumentNumberStatement, true,
            new DbStringParameter("documentNumber", editableCashMovementOfTypeDocument.DocumentNumber),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovementOfTypeDocument.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovementOfTypeDocument.TemporaryCashMovementInternalId));
      }

      /// <summary>
      /// DocumentDate is sent through a DbDateTimeParameter; the other document fields in this
      /// region are sent as strings.
      /// </summary>
      internal void UpdateDocumentDate(EditableCashMovementOfTypeDocument editableCashMovementOfTypeDocument)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDocumentDateStatement, true,
            new DbDateTimeParameter("documentDate", editableCashMovementOfTypeDocument.DocumentDate),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovementOfTypeDocument.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovementOfTypeDocument.TemporaryCashMovementInternalId));
      }

      internal void UpdateEmittingEntity(EditableCashMovementOfTypeDocument editableCashMovementOfTypeDocument)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateEmittingEntityStatement, true,
            new DbStringParameter("emittingEntity", editableCashMovementOfTypeDocument.EmittingEntity),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovementOfTypeDocument.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovementOfTypeDocument.TemporaryCashMovementInternalId));
      }

      /// <summary>
      /// Stores only the photo name string, not the photo itself.
      /// </summary>
      internal void UpdateDocumentPhotoName(EditableCashMovementOfTypeDocument editableCashMovementOfTypeDocument)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDocumentPhotoNameStatement, true,
            new DbStringParameter("documentPhotoName", editableCashMovementOfTypeDocument.DocumentPhotoName),
            new DbStringParameter("receivablePaymentInternalId", editableCashMovementOfTypeDocument.EditableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbStringParameter("cashMovementInternalId", editableCashMovementOfTypeDocument.TemporaryCashMovementInternalId));
      }

      #endregion EditableCashMovementOfTypeDocument

      /// <summary>
      /// Runs one insert per open item, each as its own ExecuteNonQuery call; an empty collection
      /// issues no statements. isCredit is true only when the item's Type is OpenItemType.Credit
      /// and false for any other type.
      /// </summary>
      internal void InsertOpenItems(EditableReceivablePayment editableReceivablePayment, OpenItemCollection openItemCollection)
      {
         foreach (OpenItem openItem in openItemCollection)
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOpenItemStatement, true,
               new DbStringParameter("receivablePaymentInternalId", editableReceivablePayment.TemporaryReceivablePaymentInternalId),
               new DbIntParameter("openItemInternalId", openItem.OpenItemInternalId),
               new DbBoolParamter("isCredit", openItem.Type == OpenItemType.Credit));
      }

      /// <summary>
      /// Example: isVisible = false sets both IsVisible and IsFiltered to 0 for the row of this
      /// payment and open item; true sets both back to 1.
      /// </summary>
      public void UpdateIsOpenItemVisible(EditableReceivablePayment editableReceivablePayment, bool isVisible, OpenItem openItem)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOpenItemIsVisibleStatement, true,
            new DbStringParameter("receivablePaymentInternalId", editableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbIntParameter("openItemInternalId", openItem.OpenItemInternalId),
            new DbBoolParamter("isVisible", isVisible));
      }

      /// <summary>
      /// Changes only IsSelected for one payment and open item pair; the visibility and filter
      /// flags set by UpdateIsOpenItemVisible are left as they are.
      /// </summary>
      public void UpdateIsOpenItemSelected(EditableReceivablePayment editableReceivablePayment, bool isSelected, OpenItem openItem)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOpenItemIsSelectedStatement, true,
            new DbStringParameter("receivablePaymentInternalId", editableReceivablePayment.TemporaryReceivablePaymentInternalId),
            new DbIntParameter("openItemInternalId", openItem.OpenItemInternalId),
            new DbBoolParamter("isSelected", isSelected));
      }
   }
}
