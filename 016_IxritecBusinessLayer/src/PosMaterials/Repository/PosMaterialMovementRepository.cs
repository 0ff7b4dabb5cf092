/*
 * Records a point-of-sale material movement (a delivery, a pickup or a request for either) and
 * keeps the POSDetail stock records in step with it. The two internal entry points unpack an
 * editable movement into flat arguments and pass them to one shared save routine. That routine can
 * check the user's configured permissions, draws new ids, and then, inside a single database
 * transaction, writes the ProdMove header, a ProdMoveRow for each item with positive quantity, and
 * the matching POSDetail change. Helper methods cast each item to its concrete class, chosen by
 * the item's movement-kind and serial-kind flags, to read its quantity, serial, tag, photo and
 * reason. Only plain Delivery and Pickup movements change POSDetail; request movements write the
 * header and rows alone.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.PosMaterials.Repository
{
  /// <summary>
  /// Holds no instance state besides constant SQL text; every call works through the ambient
  /// DatabaseContext.Current.Database.
  /// </summary>
  class PosMaterialMovementRepository
  {
    /// <summary>
    /// Header insert: PM_TID takes the generated integer id and PM_ID the generated prefixed string
    /// id, so both must be drawn before this runs.
    /// </summary>
    private const string InsertPosMaterialMovementStatement = @"
         insert into ProdMove(
            PM_TID,
            PM_IntType,
            PM_ID,
            PM_Date,
            PM_Status,
            PM_ProposedDate,
            PM_CL1,
            PM_CL2,
            PM_CL3,
            PM_CL4,
            PM_CL5,
            PM_CL6,
            PM_TReserved,
            PM_LReserved,
            PM_NReserved,
            PM_Note,
            CUS_ID,
            USR_ID,
            APP_ID,
            PM_HiddenInList,
            TRIP_ID)
         values (
            @pmTid, 
            @pmType,            
            @pmId,            
            @pmDate, 
            @pmStatus,
            @pmProposedDate,
            @pmCL1,
            @pmCL2,
            @pmCL3,
            @pmCL4,
            @pmCL5,
            @pmCL6,
            @pmTReserved,
            @pmLReserved,
            @pmNReserved,
            @pmNote,
            @customerId, 
            @userId,            
            @activityId,
            @hiddenInList,
            @tripId)";

    /// <summary>
    /// Row insert: PM_TID links back to the header, and PMR_Row receives the 1-based position
    /// assigned by the save loop rather than the item's own id.
    /// </summary>
    private const string InsertPosMaterialMovementItemsStatement = @"
         insert into ProdMoveRow(
           PM_TID,
           PMR_Row,
           PRD_ID,
           PMR_Quantity,
           PMR_SerialNumber,
           PMR_TagNumber,
           PMR_TakeAwayReason,
           PMR_LReserved,
           PMR_TReserved,
           PMR_NReserved,
           PMR_CL1,
           PMR_CL2,
           PMR_CL3,
           PMR_CL4,
           PMR_CL5,
           PMR_CL6,
           PMR_Photo_StorageFileName, 
           PMR_Note)
         values (
            @pmTid,
            @pmItemInternalId, 
            @productId,
            @quantity, 
            @serialNumber, 
            @tagNumber, 
            @reason, 
            @reservedInteger, 
            @reservedText,
            @reservedDecimal,
            @codelist1, 
            @codelist2, 
            @codelist3,
            @codelist4, 
            @codelist5, 
            @codelist6, 
            @photo, 
            @note)";

    /// <summary>
    /// Creates a stock record. Serial items use it with quantity 1 plus serial and tag; non-serial
    /// items use it with serial and tag set to null.
    /// </summary>
    private const string InsertPosDetailStatement = @"
            insert into POSDetail (
                 PD_ID,
                 PD_SerialNumber,
                 PD_TagNumber,
                 PD_Quantity,
                 PD_LastDelivered,
                 PRD_ID,
                 CUS_ID)
            Values(
                 @pd_id,
                 @serialNumber,
                 @tagNumber,
                 @quantity,
                 @lastDelivered,
                 @prd_id,
                 @cus_id)";

    /// <summary>
    /// Finds a serial-numbered record for the product that is not at any customer (CUS_ID is null).
    /// A record still assigned to a customer does not match, so delivering that serial again takes
    /// the insert path and adds a new row.
    /// </summary>
    private const string GetPOSDetailWithSerialNumberIdStatement = @"
         select PD_ID as PosDetailId
         from POSDetail
         where prd_id = @prd_id
            and CUS_ID is null
            and PD_SerialNumber = @serialNumber";

    /// <summary>
    /// Finds the record holding a non-serial product at one customer; the serial number is not part
    /// of this filter.
    /// </summary>
    private const string GetPOSDetailWithoutSerialNumberIdStatement = @"
         select PD_ID as PosDetailId
         from POSDetail
         where PRD_ID = @prd_id
           and CUS_ID = @cus_id";

    /// <summary>
    /// Lowers the stored quantity by the picked-up amount; used only when some stock remains
    /// afterwards.
    /// </summary>
    private const string UpdatePosDetailQuantityStatement = @"
         update POSDetail
            set PD_Quantity = (PD_Quantity - @quantity)
         where PD_ID = @pd_id";

    /// <summary>
    /// Adds the delivered amount to an existing non-serial record and stamps the delivery time.
    /// </summary>
    private const string UpdatePosDetailQuantityAndDateStatement = @"
         update POSDetail
            set PD_Quantity = PD_Quantity + @quantity,
                PD_LastDelivered = @lastDelivered
         where PD_ID = @pd_id";

    /// <summary>
    /// Assigns a free serial-numbered record to the customer; quantity is forced to 1 because one
    /// serial stands for one piece.
    /// </summary>
    private const string UpdatePosDetailWithSerialNumberStatement = @"
         update POSDetail
            set PD_Quantity = 1, 
                CUS_ID = @cus_id,
                PD_LastDelivered = @lastDelivered
         where PD_ID = @pd_id";

    /// <summary>
    /// A serial pickup detaches the record from the customer but keeps the row, so the free-serial
    /// lookup above can find it again on a later delivery.
    /// </summary>
    private const string RemovePosDetailWithSerialNumberStatement = @"
         update POSDetail
            set CUS_ID = null
         where PD_ID = @pd_id";

    /// <summary>
    /// Picking up all remaining non-serial stock deletes the record outright instead of leaving a
    /// zero quantity.
    /// </summary>
    private const string RemovePosDetailWithoutSerialNumberStatement = @"
         delete from POSDetail  
         where PD_ID = @pd_id";

    /// <summary>
    /// Reads the current stock so a non-serial pickup can choose between reducing the record and
    /// deleting it.
    /// </summary>
    private const string SelectQuantityForPosDetailWithoutSerialNumberStatement = @"
         select PD_Quantity from POSDetail  
         where PD_ID = @pd_id";

    /// <summary>
    /// Entry point for a delivery movement object; hiddenInList is stored in PM_HiddenInList, and
    /// passing checkPermission false skips the user permission check entirely.
    /// </summary>
    internal PosMaterialMovement SavePosMaterialDeliveryMovement(EditablePosMaterialDeliveryMovement editablePosMaterialDeliveryMovement, bool hiddenInList = false, bool checkPermission = true)
    {
      // The items are materialised once, so the permission check and the save loop work on the
      // same set.
      EditablePosMaterialMovementItem[] items = editablePosMaterialDeliveryMovement.DeliveryItems.AllPosMaterialMovementItems.ToArray();
      return SavePosMaterialMovement(
        editablePosMaterialDeliveryMovement.Activity,
        editablePosMaterialDeliveryMovement.Type,
        editablePosMaterialDeliveryMovement.ProposedDate,
        editablePosMaterialDeliveryMovement.Codelist1Value,
        editablePosMaterialDeliveryMovement.Codelist2Value,
        editablePosMaterialDeliveryMovement.Codelist3Value,
        editablePosMaterialDeliveryMovement.Codelist4Value,
        editablePosMaterialDeliveryMovement.Codelist5Value,
        editablePosMaterialDeliveryMovement.Codelist6Value,
        editablePosMaterialDeliveryMovement.TextField,
        editablePosMaterialDeliveryMovement.IntegerField,
        editablePosMaterialDeliveryMovement.DecimalField,
        editablePosMaterialDeliveryMovement.Note,
        items,
        hiddenInList,
        checkPermission);
    }

    /// <summary>
    /// Same path as the delivery entry point, with the items taken from PickupItems.
    /// </summary>
    internal PosMaterialMovement SavePosMaterialPickupMovement(EditablePosMaterialPickupMovement editablePosMaterialPickupMovement, bool hiddenInList = false, bool checkPermission = true)
    {
      EditablePosMaterialMovementItem[] items = editablePosMaterialPickupMovement.PickupItems.AllPosMaterialMovementItems.ToArray();
      return SavePosMaterialMovement(
        editablePosMaterialPickupMovement.Activity,
        editablePosMaterialPickupMovement.Type,
        editablePosMaterialPickupMovement.ProposedDate,
        editablePosMaterialPickupMovement.Codelist1Value,
        editablePosMaterialPickupMovement.Codelist2Value,
        editablePosMaterialPickupMovement.Codelist3Value,
        editablePosMaterialPickupMovement.Codelist4Value,
        editablePosMaterialPickupMovement.Codelist5Value,
        editablePosMaterialPickupMovement.Codelist6Value,
        editablePosMaterialPickupMovement.TextField,
        editablePosMaterialPickupMovement.IntegerField,
        editablePosMaterialPickupMovement.DecimalField,
        editablePosMaterialPickupMovement.Note,
        items,
        hiddenInList,
        checkPermission);
    }

    /// <summary>
    /// Shared save path. Ids are drawn before the transaction starts, and the header, rows and
    /// stock changes then all run inside that one transaction. The returned object is built from
    /// the integer id only.
    /// </summary>
    private PosMaterialMovement SavePosMaterialMovement(CustomerActivity activity, PosMaterialMovementType movementType, DateTime proposedDate, CodelistItem codelist1,
      CodelistItem codelist2, CodelistItem codelist3, CodelistItem codelist4, CodelistItem codelist5, CodelistItem codelist6, string textReserved, int? integerReserved,
      decimal? decimalReserved, string note, EditablePosMaterialMovementItem[] items, bool hiddenInList, bool checkPermission)
    {
      // The check runs before any id is generated or any row is written, so a refused movement
      // throws InvalidOperationException with nothing stored.
      if (checkPermission)
      {
        CheckPermission(items, movementType, activity.User);
      }

      // Ids are generated for the device of the activity's user.
      DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(activity.User.Device);
      string posMaterialMovementId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.ProductMoveId);
      // The string id and the integer id come from separate counters, ProductMoveId and
      // ProductMoveInternalId.
      int posMaterialMovementInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.ProductMoveInternalId);
      // Converts the movement enum into the string value stored in PM_IntType.
      PosMaterialMovementTypeToDbValueConverter posMaterialCategoryToIdentifierConverter = new PosMaterialMovementTypeToDbValueConverter();

      DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
      {
        InsertPosMaterialMovement(
          activity,
          posMaterialMovementInternalId, 
          posMaterialMovementId,
          posMaterialCategoryToIdentifierConverter.GetDbIdentifier(movementType),
          proposedDate,
          codelist1,
          codelist2,
          codelist3,
          codelist4,
          codelist5,
          codelist6,
          textReserved,
          integerReserved,
          decimalReserved,
          note,
          hiddenInList);

        // Sorting by the items' internal id fixes the order in which rows receive numbers; items
        // with ids 7, 3 and 5 become rows 1, 2 and 3 in the order 3, 5, 7.
        List<EditablePosMaterialMovementItem> sortedItems = items.OrderBy(x => x.PosMaterialMovementItemInternalId).ToList();
        int numberRow = 1;
        foreach (EditablePosMaterialMovementItem item in sortedItems)
        {
          InsertPosMaterialMovementItem(item, posMaterialMovementInternalId, numberRow);
          // Called for every item whether or not its row was written; the leaf methods apply their
          // own quantity and movement-type checks.
          UpdatePosMaterialDetail(item, activity, movementType);
          // The counter advances for every item, including items whose row insert is skipped for
          // zero quantity, so stored row numbers can have gaps: with ids 3, 5 and 7 and item 5 at
          // quantity 0, rows 1 and 3 are stored.
          numberRow++;
        }
      });

      return new PosMaterialMovement(posMaterialMovementInternalId);
    }

    /// <summary>
    /// PM_Date is the current time from CurrentDateTime, while PM_ProposedDate is the caller's
    /// date. Status is always PosMaterialMovement.StatusIdentifier. Missing codelists and a missing
    /// trip are passed through null-conditionals and stored as null.
    /// </summary>
    private void InsertPosMaterialMovement(CustomerActivity activity, int posMaterialMovementInternalId, string posMaterialMovementId, string type, DateTime proposedDate,
       CodelistItem codelist1, CodelistItem codelist2, CodelistItem codelist3, CodelistItem codelist4, CodelistItem codelist5, CodelistItem codelist6,
      string textReserved, int? integerReserved, decimal? decimalReserved, string note, bool hiddenInList)
    {
      DatabaseContext.Current.Database.ExecuteNonQuery(
        InsertPosMaterialMovementStatement,
        true,
        new DbIntParameter("pmTid", posMaterialMovementInternalId),
        new DbStringParameter("pmType", type),
        new DbStringParameter("pmId", posMaterialMovementId),
        new DbDateTimeParameter("pmDate", CurrentDateTime.Instance.Get()),
        new DbStringParameter("pmStatus", PosMaterialMovement.StatusIdentifier),
        new DbDateParameter("pmProposedDate", proposedDate),
        new DbIntParameter("pmCL1", codelist1?.CodelistItemInternalId),
        new DbIntParameter("pmCL2", codelist2?.CodelistItemInternalId),
        new DbIntParameter("pmCL3", codelist3?.CodelistItemInternalId),
        new DbIntParameter("pmCL4", codelist4?.CodelistItemInternalId),
        new DbIntParameter("pmCL5", codelist5?.CodelistItemInternalId),
        new DbIntParameter("pmCL6", codelist6?.CodelistItemInternalId),
        new DbStringParameter("pmTReserved", textReserved),
        new DbIntParameter("pmLReserved", integerReserved),
        new DbDecimalParameter("pmNReserved", decimalReserved),
        new DbStringParameter("pmNote", note),
        new DbIntParameter("userId", activity.User.UserInternalId), 
        new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
        new DbIntParameter("activityId", activity.GetActivityInternalId()),
        new DbBoolParamter("hiddenInList", hiddenInList),
        new DbIntParameter("tripId", activity.Trip?.TripInternalId));
    }

    /// <summary>
    /// Writes one row. An item whose derived quantity is zero or negative produces no row. Serial
    /// items always derive quantity 1, so only non-serial items can be skipped here.
    /// </summary>
    private void InsertPosMaterialMovementItem(EditablePosMaterialMovementItem item, int posMaterialMovementInternalId, int numberRow)
    {
      decimal quantity = GetMovementItemQuantity(item);

      if (quantity > Decimal.Zero)
      {
        // Serial, tag and photo come back null for non-serial items, and the reason comes back
        // null for delivery items.
        string serialNumber = GetMovementItemSerialNumber(item);
        string tagNumber = GetMovementItemTagNumber(item);
        string imagePath = GetMovementItemImage(item);
        CodelistItem reason = GetTakeReason(item);

        DatabaseContext.Current.Database.ExecuteNonQuery(
          InsertPosMaterialMovementItemsStatement,
          true,
          new DbIntParameter("pmTid", posMaterialMovementInternalId),
          new DbIntParameter("pmItemInternalId", numberRow),
          new DbIntParameter("productId", item.Product.ProductInternalId),
          new DbDecimalParameter("quantity", quantity),
          new DbStringParameter("serialNumber", serialNumber),
          new DbStringParameter("tagNumber", tagNumber),
          new DbIntParameter("reason", reason?.CodelistItemInternalId),
          new DbIntParameter("codelist1", item.Codelist1Value?.CodelistItemInternalId),
          new DbIntParameter("codelist2", item.Codelist2Value?.CodelistItemInternalId),
          new DbIntParameter("codelist3", item.Codelist3Value?.CodelistItemInternalId),
          new DbIntParameter("codelist4", item.Codelist4Value?.CodelistItemInternalId),
          new DbIntParameter("codelist5", item.Codelist5Value?.CodelistItemInternalId),
          new DbIntParameter("codelist6", item.Codelist6Value?.CodelistItemInternalId),
          new DbStringParameter("reservedText", item.TextField),
          new DbIntParameter("reservedInteger", item.IntegerField),
          new DbDecimalParameter("reservedDecimal", item.DecimalField),
          new DbStringParameter("photo", imagePath),
          new DbStringParameter("note", item.Note));
      }
    }

    /// <summary>
    /// Dispatches on the item's own movement kind, not on the movement's type: Delivery and
    /// DeliveryRequest items take the delivery path, and every other kind takes the pickup path.
    /// The casts throw InvalidCastException if an item's concrete class does not agree with its
    /// flags.
    /// </summary>
    private void UpdatePosMaterialDetail(EditablePosMaterialMovementItem item, CustomerActivity customerActivity, PosMaterialMovementType movementType)
    {
      if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest)
      {
        UpdatePosMaterialDeliveryDetail((EditablePosMaterialDeliveryMovementItem)item, customerActivity, movementType);
      }
      else
      {
        UpdatePosMaterialPickupDetail((EditablePosMaterialPickupMovementItem)item, movementType);
      }
    }

    private void UpdatePosMaterialDeliveryDetail(EditablePosMaterialDeliveryMovementItem item, CustomerActivity customerActivity, PosMaterialMovementType movementType)
    {
      // Second dispatch, on serial kind; the cast depends on the item's class matching this flag.
      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        UpdatePosMaterialWithSerialNumberDeliveryDetail((EditablePosMaterialDeliveryMovementItemWithSerialNumber)item, customerActivity, movementType);
      }
      else
      {
        UpdatePosMaterialWithoutSerialNumberDeliveryDetail((EditablePosMaterialDeliveryMovementItemWithoutSerialNumber)item, customerActivity, movementType);
      }
    }

    private void UpdatePosMaterialPickupDetail(EditablePosMaterialPickupMovementItem item, PosMaterialMovementType movementType)
    {
      // Same serial-kind dispatch for pickup items.
      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        UpdatePosMaterialWithSerialNumberPickupDetail((EditablePosMaterialPickupMovementItemWithSerialNumber)item, movementType);
      }
      else
      {
        UpdatePosMaterialWithoutSerialNumberPickupDetail((EditablePosMaterialPickupMovementItemWithoutSerialNumber)item, movementType);
      }
    }

    /// <summary>
    /// Serial delivery: reuses a free record with the same product and serial, or creates one.
    /// Stock changes only when the movement type is Delivery or Pickup, so requests leave POSDetail
    /// untouched.
    /// </summary>
    private void UpdatePosMaterialWithSerialNumberDeliveryDetail(EditablePosMaterialDeliveryMovementItemWithSerialNumber item, CustomerActivity activity, PosMaterialMovementType movementType)
    {
      // A serial item always counts as one piece.
      const int quantity = 1;
      
      if (movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.Pickup)
      {
        // The match uses product and serial only; the tag number plays no part in it.
        int? posMaterialDetailId = GetPosMaterialDetailWithSerialNumberId(item.Product.ProductInternalId, item.SerialNumber);

        if (posMaterialDetailId != null)
        {
          DatabaseContext.Current.Database.ExecuteNonQuery(
            UpdatePosDetailWithSerialNumberStatement,
            true,
            new DbIntParameter("pd_id", posMaterialDetailId),
            new DbIntParameter("cus_id", activity.Customer.CustomerInternalId),
            new DbDateTimeParameter("lastDelivered", CurrentDateTime.Instance.Get()));
        }
        else
        {
          DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(activity.User.Device);
          int posDetailId = databaseIdGenerator.GenerateTabId(DatabaseTable.POSDetailInternalId);
          
            // A new record needs a non-blank serial; an empty or whitespace serial throws
            // InvalidOperationException before the insert. The reuse path above has no such check.
            if (string.IsNullOrWhiteSpace(item.SerialNumber))
            {
                throw new InvalidOperationException();
            }
           

          DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertPosDetailStatement,
            true,
            new DbIntParameter("pd_id", posDetailId),
            new DbStringParameter("serialNumber", item.SerialNumber),
            new DbStringParameter("tagNumber", item.TagNumber),
            new DbDecimalParameter("quantity", quantity),
            new DbDateTimeParameter("lastDelivered", CurrentDateTime.Instance.Get()),
            new DbIntParameter("prd_id", item.Product.ProductInternalId),
            new DbIntParameter("cus_id", activity.Customer.CustomerInternalId));
        }
      }
    }

    /// <summary>
    /// Non-serial delivery keeps one record per product and customer: the quantity is added to an
    /// existing record, or a new record is created. For example, a customer holding 4 who receives
    /// 3 ends with 7.
    /// </summary>
    private void UpdatePosMaterialWithoutSerialNumberDeliveryDetail(EditablePosMaterialDeliveryMovementItemWithoutSerialNumber item, CustomerActivity activity, PosMaterialMovementType movementType)
    {
      if (movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.Pickup)
      {
        // The lookup runs before the quantity check, so it also runs for zero-quantity items,
        // which then change nothing.
        int? posMaterialDetailId = GetPosMaterialDetailWithoutSerialNumberId(item.Product.ProductInternalId, activity.Customer.CustomerInternalId);

        // A zero or negative quantity leaves stock unchanged, just as its movement row is skipped.
        if (item.Quantity > Decimal.Zero)
        {
          if (posMaterialDetailId != null)
          {
            DatabaseContext.Current.Database.ExecuteNonQuery(
              UpdatePosDetailQuantityAndDateStatement,
              true,
              new DbIntParameter("pd_id", posMaterialDetailId),
              new DbDateTimeParameter("lastDelivered", CurrentDateTime.Instance.Get()),
              new DbDecimalParameter("quantity", item.Quantity));
          }
          else
          {
            // New ids come from the POSDetailInternalId counter for the user's device, the same
            // counter the serial path uses.
            DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(activity.User.Device);
            int posDetailId = databaseIdGenerator.GenerateTabId(DatabaseTable.POSDetailInternalId);

            DatabaseContext.Current.Database.ExecuteNonQuery(
              InsertPosDetailStatement,
              true,
              new DbIntParameter("pd_id", posDetailId),
              new DbStringParameter("serialNumber", null),
              new DbStringParameter("tagNumber", null),
              new DbDecimalParameter("quantity", item.Quantity),
              new DbDateTimeParameter("lastDelivered", CurrentDateTime.Instance.Get()),
              new DbIntParameter("prd_id", item.Product.ProductInternalId),
              new DbIntParameter("cus_id", activity.Customer.CustomerInternalId));
          }
        }
      }
    }

    /// <summary>
    /// Serial pickup detaches the record named by SourcePosMaterialInternalId. A null source id is
    /// sent as 0 through GetValueOrDefault.
    /// </summary>
    private void UpdatePosMaterialWithSerialNumberPickupDetail(EditablePosMaterialPickupMovementItemWithSerialNumber item, PosMaterialMovementType movementType)
    {
      if (movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.Pickup)
      {
        DatabaseContext.Current.Database.ExecuteNonQuery(
          RemovePosDetailWithSerialNumberStatement,
          true,
          new DbIntParameter("pd_id", item.SourcePosMaterialInternalId.GetValueOrDefault()));
      }
    }

    /// <summary>
    /// Non-serial pickup reduces or removes the source record. With 5 in stock, a pickup of 3
    /// leaves 2; a pickup of 5 or of 7 deletes the record, so the stored quantity never goes below
    /// zero.
    /// </summary>
    private void UpdatePosMaterialWithoutSerialNumberPickupDetail(EditablePosMaterialPickupMovementItemWithoutSerialNumber item, PosMaterialMovementType movementType)
    {
      if (movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.Pickup)
      {
        if (item.Quantity > Decimal.Zero)
        {
          // Reads the source record's current quantity; a null source id is sent as 0, as in the
          // statements below.
          decimal takenAvailableQuantity = DatabaseContext.Current.Database.ExecuteScalar<decimal>(
            SelectQuantityForPosDetailWithoutSerialNumberStatement,
            true,
            new DbIntParameter("pd_id", item.SourcePosMaterialInternalId.GetValueOrDefault()));

          // The comparison is strict, so a pickup equal to the stored amount counts as emptying
          // and takes the delete branch.
          if (item.Quantity < takenAvailableQuantity)
          {
            DatabaseContext.Current.Database.ExecuteNonQuery(
              UpdatePosDetailQuantityStatement,
              true,
              new DbIntParameter("pd_id", item.SourcePosMaterialInternalId.GetValueOrDefault()),
              new DbDecimalParameter("quantity", item.Quantity));
          }
          else
          {
            DatabaseContext.Current.Database.ExecuteNonQuery(
              RemovePosDetailWithoutSerialNumberStatement,
              true,
              new DbIntParameter("pd_id", item.SourcePosMaterialInternalId.GetValueOrDefault()));
          }
        }
      }
    }

    /// <summary>
    /// Returns the PD_ID of a free serial record for the product, or null. Only the single returned
    /// row is read.
    /// </summary>
    private int? GetPosMaterialDetailWithSerialNumberId(int productInternalId, string serialNumber)
    {
      int? ret = null;

      using (DbDataReaderRow dr = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetPOSDetailWithSerialNumberIdStatement,
                                                                                        true,
                                                                                        new DbIntParameter("prd_id",
                                                                                                              productInternalId),
                                                                                        new DbStringParameter("serialNumber",
                                                                                                              serialNumber)))
      {
        // A null row means no match, leaving null, which makes the caller insert a new record.
        if (dr != null)
        {
          ret = dr.GetIntValue("PosDetailId");
        }
      }

      return ret;
    }

    /// <summary>
    /// Returns the PD_ID of the customer's record for a non-serial product, or null; the caller
    /// either adds to that record or inserts one.
    /// </summary>
    private int? GetPosMaterialDetailWithoutSerialNumberId(int productInternalId, int customerInternalId)
    {
      int? ret = null;

      using (DbDataReaderRow dr = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetPOSDetailWithoutSerialNumberIdStatement,
                                                                                        true,
                                                                                        new DbIntParameter("prd_id",
                                                                                                              productInternalId),
                                                                                        new DbIntParameter("cus_id",
                                                                                                              customerInternalId)))
      {
        if (dr != null)
        {
          ret = dr.GetIntValue("PosDetailId");
        }
      }

      return ret;
    }

    /// <summary>
    /// Quantity is 1 unless the item is non-serial, in which case its own Quantity is read from the
    /// delivery or pickup class. A non-serial pickup of 2.5 gives 2.5; any serial item gives 1.
    /// </summary>
    private static decimal GetMovementItemQuantity(EditablePosMaterialMovementItem item)
    {
      decimal quantity = Decimal.One;

      // The two blocks test opposite movement kinds, so at most one of them overrides the default.
      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest)
        {
          quantity = ((EditablePosMaterialDeliveryMovementItemWithoutSerialNumber)item).Quantity;
        }
      }

      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest)
        {
          quantity = ((EditablePosMaterialPickupMovementItemWithoutSerialNumber)item).Quantity;
        }
      }

      return quantity;
    }

    /// <summary>
    /// The serial number is read only for serial items, from the delivery or pickup class as the
    /// item's kind dictates; every other item gives null.
    /// </summary>
    private static string GetMovementItemSerialNumber(EditablePosMaterialMovementItem item)
    {
      string serialNumber = null;

      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest)
        {
          serialNumber = ((EditablePosMaterialDeliveryMovementItemWithSerialNumber)item).SerialNumber;
        }
      }

      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest)
        {
          serialNumber = ((EditablePosMaterialPickupMovementItemWithSerialNumber)item).SerialNumber;
        }
      }

      return serialNumber;
    }

    /// <summary>
    /// Same selection as the serial number, applied to the tag number.
    /// </summary>
    private static string GetMovementItemTagNumber(EditablePosMaterialMovementItem item)
    {
      string tagNumber = null;

      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest)
        {
          tagNumber = ((EditablePosMaterialDeliveryMovementItemWithSerialNumber)item).TagNumber;
        }
      }

      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest)
        {
          tagNumber = ((EditablePosMaterialPickupMovementItemWithSerialNumber)item).TagNumber;
        }
      }

      return tagNumber;
    }

    /// <summary>
    /// Same selection, applied to the stored photo file name, which is written to
    /// PMR_Photo_StorageFileName.
    /// </summary>
    private static string GetMovementItemImage(EditablePosMaterialMovementItem item)
    {
      string image = null;

      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest)
        {
          image = ((EditablePosMaterialDeliveryMovementItemWithSerialNumber)item).ImageName;
        }
      }

      if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
      {
        if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest)
        {
          image = ((EditablePosMaterialPickupMovementItemWithSerialNumber)item).ImageName;
        }
      }

      return image;
    }

    /// <summary>
    /// Only pickup and pickup-request items carry a reason; deliveries store null in
    /// PMR_TakeAwayReason.
    /// </summary>
    private static CodelistItem GetTakeReason(EditablePosMaterialMovementItem item)
    {
      CodelistItem reason = null;

      if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest)
      {
        reason = ((EditablePosMaterialPickupMovementItem)item).Reason;
      }
      return reason;
    }

    /// <summary>
    /// Classifies items against the movement's type, not the items' own kinds. Delivery items count
    /// as serial or non-serial by the product's IsProductWithSerialNumber flag, and pickup items by
    /// their PosMaterialSerialNumberType. A movement that mixes both kinds needs both permissions.
    /// The non-serial check runs first, so its message is the one thrown when both permissions are
    /// missing.
    /// </summary>
    private void CheckPermission(EditablePosMaterialMovementItem[] items, PosMaterialMovementType movementType, User user)
    {
      var isCreateMovementWithSerialNumberAllowed = GetIsCreateMovementWithSerialNumberAllowed(movementType, user);
      var isCreateMovementWithoutSerialNumberAllowed = GetIsCreateMovementWithoutSerialNumberAllowed(movementType, user);
      if (items.Any(x => IsSomeItemWithoutSerialNumberForGiveMovement(x, movementType) || IsSomeItemWithoutSerialNumberForPickupMovement(movementType, x)) && !isCreateMovementWithoutSerialNumberAllowed)
      {
        throw new InvalidOperationException($"Missing permission to create movement: {movementType} with PosMaterial Without Serial Number");
      }
      if (items.Any(x => IsSomeItemWithSerialNumberForPickupMovement(movementType, x) || IsSomeItemWithSerialNumberForGiveMovement(movementType, x)) && !isCreateMovementWithSerialNumberAllowed)
      {
        throw new InvalidOperationException($"Missing permission to create movement: {movementType} with PosMaterial With Serial Number");
      }
    }

    /// <summary>
    /// True for a serial item on a pickup or pickup-request movement.
    /// </summary>
    private static bool IsSomeItemWithSerialNumberForPickupMovement(PosMaterialMovementType movementType, EditablePosMaterialMovementItem item)
    {
      return item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber 
          && (movementType == PosMaterialMovementType.Pickup || movementType == PosMaterialMovementType.PickupRequest);
    }

    /// <summary>
    /// On deliveries, the product's flag decides, not the item's serial kind.
    /// </summary>
    private static bool IsSomeItemWithSerialNumberForGiveMovement(PosMaterialMovementType movementType, EditablePosMaterialMovementItem item)
    {
      return item.Product.IsProductWithSerialNumber
          && (movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.DeliveryRequest);
    }

    /// <summary>
    /// True for a non-serial item on a pickup or pickup-request movement.
    /// </summary>
    private static bool IsSomeItemWithoutSerialNumberForPickupMovement(PosMaterialMovementType movementType, EditablePosMaterialMovementItem x)
    {
      return x.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber  
                                                && (movementType == PosMaterialMovementType.Pickup || movementType == PosMaterialMovementType.PickupRequest);
    }

    /// <summary>
    /// A delivery item counts as non-serial when its product is not flagged as serial.
    /// </summary>
    private static bool IsSomeItemWithoutSerialNumberForGiveMovement(EditablePosMaterialMovementItem item, PosMaterialMovementType movementType)
    {
      return !item.Product.IsProductWithSerialNumber
          && (movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.DeliveryRequest);
    }

    /// <summary>
    /// Reads the delivery setting for Delivery and DeliveryRequest and the pickup setting for every
    /// other type. A request movement is allowed only when the setting equals MovementRequest, and
    /// a plain movement only when it equals Movement. A setting of Movement therefore rejects a
    /// PickupRequest, and a setting of MovementRequest rejects a plain Pickup.
    /// </summary>
    private bool GetIsCreateMovementWithSerialNumberAllowed(PosMaterialMovementType movementType, User user)
    {
      PosMaterialMovementPermission movementPermission = movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.DeliveryRequest
        ? user.Configuration.IsCreatePosMaterialDeliveryMovementWithSerialNumberAllowed
        : user.Configuration.IsCreatePosMaterialPickupMovementWithSerialNumberAllowed;
      bool isRequestMovement = movementType == PosMaterialMovementType.DeliveryRequest || movementType == PosMaterialMovementType.PickupRequest;

      return (isRequestMovement && movementPermission == PosMaterialMovementPermission.MovementRequest) ||
             (!isRequestMovement && movementPermission == PosMaterialMovementPermission.Movement);
    }

    /// <summary>
    /// Same rule as the serial check, applied to the non-serial delivery and pickup settings.
    /// </summary>
    private bool GetIsCreateMovementWithoutSerialNumberAllowed(PosMaterialMovementType movementType, User user)
    {
      PosMaterialMovementPermission movementPermission = movementType == PosMaterialMovementType.Delivery || movementType == PosMaterialMovementType.DeliveryRequest
        ? user.Configuration.IsCreatePosMaterialDeliveryMovementWithoutSerialNumberAllowed
        : user.Configuration.IsCreatePosMaterialPickupMovementWithoutSerialNumberAllowed;
      bool isRequestMovement = movementType == PosMaterialMovementType.DeliveryRequest || movementType == PosMaterialMovementType.PickupRequest;

      return (isRequestMovement && movementPermission == PosMaterialMovementPermission.MovementRequest) ||
             (!isRequestMovement && movementPermission == PosMaterialMovementPermission.Movement);
    }
  }
}
