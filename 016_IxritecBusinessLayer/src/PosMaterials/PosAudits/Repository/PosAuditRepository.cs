/*
 * Persists an edited POS audit as one POSAudit header plus its POSAuditRow items, under an id from
 * DatabaseIdGenerator, and returns a FinalPosAudit that refers to it. SavePosAudit drives the
 * flow. It inserts the header, then saves each item's form answer and inserts the item. If the
 * user's configuration enables it, it then builds delivery and pickup movements from the gaps
 * between counted and expected quantities and saves them through PosMaterialMovementRepository.
 * The id is written back onto the audit object, which is how a repeated call is recognized.
 */
namespace Ixritec.BusinessLayer.PosMaterials.PosAudits.Repository
{
    using System;
    using System.Linq;
    using Infrastructure;
    using Infrastructure.Database;
    using Infrastructure.Database.DbWrappers;
    using Infrastructure.Database.IdGenerator;
    using PosMaterials.Repository;

    public class PosAuditRepository
    {
        /// <summary>
        /// Created on first use, so the movement repository is built only when an adjustment
        /// actually saves a delivery or pickup.
        /// </summary>
        private readonly Lazy<PosMaterialMovementRepository> _posMaterialMovementRepository;

        /// <summary>
        /// PA_LReserved, PA_TReserved and PA_NReserved receive the audit's integer, text and
        /// decimal fields. The printing copy reads them back from these columns.
        /// </summary>
        private const string InsertPosAuditStatement = @"
         insert into POSAudit(
            PA_ID 
           ,PA_Placed 
           ,PA_LReserved 
           ,PA_TReserved 
           ,PA_NReserved 
           ,CUS_ID 
           ,USR_ID 
           ,APP_ID)
         values (
            @paId, 
            @paPlaced,            
            @lreserved,            
            @tReserved, 
            @nReserved,
            @customerId, 
            @userId,            
            @activityId)";

        /// <summary>
        /// PAR_MissingReason stores only the reason's codelist item id. The codelist itself is
        /// fixed when the row is read for printing.
        /// </summary>
        private const string InsertPosAuditItemsStatement = @"
         insert into POSAuditRow(
           PA_ID,
           PAR_ID,
           PAR_ExpectedQuantity,
           PAR_Quantity,
           PAR_SerialNumber,
           PAR_TagNumber,
           PAR_MissingReason,
           PRD_ID,
           FA_ID,
           PAR_Photo_StorageFileName)
         values (
            @paInternalId,
            @paItemInternalId, 
            @expectedQuantity,
            @quantity, 
            @serialNumber, 
            @tagNumber, 
            @reason, 
            @productId,
            @formAnswerId,
            @photo)";

        /// <summary>
        /// Only sets up the lazy repository; no database work happens here.
        /// </summary>
        internal PosAuditRepository()
        {
            _posMaterialMovementRepository = new Lazy<PosMaterialMovementRepository>(() => new PosMaterialMovementRepository());
        }

        /// <summary>
        /// Saves the audit once and returns a FinalPosAudit for its id. A second call on the same
        /// object finds PosDetailInternalId set, logs a warning and returns the stored id without
        /// writing anything.
        /// </summary>
        internal FinalPosAudit SavePosAudit(EditablePosAudit editablePosAudit)
        {
            int posAuditInternalId;

            if (editablePosAudit.PosDetailInternalId.HasValue)
            {
                posAuditInternalId = editablePosAudit.PosDetailInternalId.Value;
                BusinessLayerStateInternal.Instance.LogWarning($"PosAudit with id: {posAuditInternalId} is already saved.");
            }
            else
            {
                var items = editablePosAudit.PosAuditItems.AllPosAuditItems;
                var generator = new DatabaseIdGenerator(editablePosAudit.Activity.User.Device);
                // The id is generated before the transaction starts, but it is stored on the audit
                // only after the transaction succeeds, so a failed save can be retried.
                posAuditInternalId = generator.GenerateTabId(DatabaseTable.POSAuditInternalId);

                DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    InsertPosAudit(editablePosAudit, posAuditInternalId);

                    // Items are sorted by their internal id and renumbered from 1, so PAR_ID is
                    // the position in that order: ids 5, 9 and 12 become rows 1, 2 and 3.
                    var posMaterialDetail = items.OrderBy(x => x.PosAuditItemInternalId).ToList();
                    int rowCount = 1;
                    foreach (var posAuditItem in posMaterialDetail)
                    {
                        // Each attached form answer is saved in the same transaction, before the
                        // row that stores its id. AllowedSave is switched on only around that Save
                        // call.
                        if (posAuditItem.FormAnswer != null)
                        {
                            posAuditItem.FormAnswer.AllowedSave = true;
                            posAuditItem.FormAnswer.Save();
                            posAuditItem.FormAnswer.AllowedSave = false;
                        }

                        this.InsertPosAuditItem(posAuditItem, posAuditInternalId, rowCount);
                        rowCount++;
                    }

                    // The adjustment runs inside the same transaction as the audit inserts, so
                    // movements and audit are written together, and it runs only when the user's
                    // configuration asks for it.
                    if (editablePosAudit.Activity.User.Configuration.AdjustPosMaterialAfterAudit)
                    {
                        AdjustPosMaterialsAfterAudit(editablePosAudit);
                    }
                });
                editablePosAudit.PosDetailInternalId = posAuditInternalId;
            }

            return new FinalPosAudit(posAuditInternalId);
        }

        /// <summary>
        /// The placed date is the current time of saving, not a date carried by the audit object.
        /// </summary>
        private void InsertPosAudit(EditablePosAudit editablePosAudit, int posAuditInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertPosAuditStatement,
                true,
            
            new DbIntParameter("paId", posAuditInternalId),
            new DbDateTimeParameter("paPlaced", CurrentDateTime.Instance.Get()),
            new DbIntParameter("lreserved", editablePosAudit.IntegerField),
            new DbStringParameter("tReserved", editablePosAudit.TextField, true),
            new DbDecimalParameter("nReserved", editablePosAudit.DecimalField),
            new DbIntParameter("userId", editablePosAudit.Activity.User.UserInternalId),
            new DbIntParameter("customerId", editablePosAudit.Customer.CustomerInternalId),
            new DbIntParameter("activityId", editablePosAudit.Activity.GetActivityInternalId()));
        }

        /// <summary>
        /// numberRow becomes PAR_ID. Serial, tag and photo are null for items without a serial
        /// number, and reason and form answer ids are null when absent.
        /// </summary>
        private void InsertPosAuditItem(EditablePosAuditItem item, int posAuditInternalId, int numberRow)
        {
            var itemWithSerialNumber = item as EditablePosAuditItemWithSerialNumber;
            string serialNumber = itemWithSerialNumber?.SerialNumber;
            string tagNumber = itemWithSerialNumber?.TagNumber;
            string photo = itemWithSerialNumber?.ImageName;
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertPosAuditItemsStatement,
                true,
                new DbIntParameter("paInternalId", posAuditInternalId),
                new DbIntParameter("paItemInternalId", numberRow),
                new DbDecimalParameter("expectedQuantity", item.ExpectedQuantity),
                new DbDecimalParameter("quantity", item.Quantity),
                new DbStringParameter("serialNumber", serialNumber, true),
                new DbStringParameter("tagNumber", tagNumber, true),
                new DbIntParameter("reason", item.Reason?.CodelistItemInternalId),
                new DbIntParameter("productId", item.Product.ProductInternalId),
                new DbIntParameter("formAnswerId", item.FormAnswer?.AnswerInternalId),
                new DbStringParameter("photo", photo, true));
        }

        /// <summary>
        /// Turns audit differences into movements. A counted surplus becomes a delivery of the
        /// product, a shortfall becomes a pickup of the POS material, and equal quantities add
        /// nothing. Each movement is saved only if it received at least one item.
        /// </summary>
        private void AdjustPosMaterialsAfterAudit(EditablePosAudit editablePosAudit)
        {
            var deliveryMovement = new EditablePosMaterialDeliveryMovement(editablePosAudit.Customer, editablePosAudit.Activity, PosMaterialMovementType.Delivery);
            var pickupMovement = new EditablePosMaterialPickupMovement(editablePosAudit.Customer, editablePosAudit.Activity, PosMaterialMovementType.Pickup);

            foreach (var auditItem in editablePosAudit.PosAuditItems)
            {
                // For example, expected 2 and counted 5 add a delivery item, while expected 4 and
                // counted 1 add a pickup item.
                if (auditItem.Quantity - auditItem.ExpectedQuantity > 0)
                {
                    var movementItem = deliveryMovement.DeliveryItems.AddDeliveryItem(auditItem.Product);

                    CopyAuditItemPropertiesToDeliveryMovementItem(auditItem, movementItem);
                }
                else if (auditItem.ExpectedQuantity - auditItem.Quantity > 0)
                {
                    var movementItem = pickupMovement.PickupItems.AddPickupItem(auditItem.PosMaterial);

                    CopyAuditItemPropertiesToPickupMovementItem(auditItem, movementItem);
                }
            }

            if (deliveryMovement.DeliveryItems.Any())
            {
                _posMaterialMovementRepository.Value.SavePosMaterialDeliveryMovement(deliveryMovement, true, false);
            }

            if (pickupMovement.PickupItems.Any())
            {
                _posMaterialMovementRepository.Value.SavePosMaterialPickupMovement(pickupMovement, true, false);
            }
        }

        /// <summary>
        /// Descriptive codelist, text, number and note fields are copied only for items the audit
        /// marks as new; for other items the movement item keeps the values AddDeliveryItem gave
        /// it.
        /// </summary>
        private void CopyAuditItemPropertiesToDeliveryMovementItem(EditablePosAuditItem auditItem, EditablePosMaterialDeliveryMovementItem movementItem)
        {
            if (auditItem.IsItemNew())
            {
                movementItem.Codelist1Value = auditItem.Codelist1Value;
                movementItem.Codelist2Value = auditItem.Codelist2Value;
                movementItem.Codelist3Value = auditItem.Codelist3Value;
                movementItem.Codelist4Value = auditItem.Codelist4Value;
                movementItem.Codelist5Value = auditItem.Codelist5Value;
                movementItem.Codelist6Value = auditItem.Codelist6Value;
                movementItem.TextField = auditItem.TextField;
                movementItem.IntegerField = auditItem.IntegerField;
                movementItem.DecimalField = auditItem.DecimalField;
                movementItem.Note = auditItem.Note;
            }

            // Serial-numbered items receive serial and tag but no quantity. Other items receive
            // the surplus, so 5 counted against 2 expected delivers 3. The casts throw
            // InvalidCastException if AddDeliveryItem returned a different subtype.
            if (auditItem.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
            {
                ((EditablePosMaterialDeliveryMovementItemWithSerialNumber) movementItem).SerialNumber =
                    ((EditablePosAuditItemWithSerialNumber) auditItem).SerialNumber;
                ((EditablePosMaterialDeliveryMovementItemWithSerialNumber) movementItem).TagNumber =
                    ((EditablePosAuditItemWithSerialNumber) auditItem).TagNumber;
            }
            else
            {
                ((EditablePosMaterialDeliveryMovementItemWithoutSerialNumber) movementItem).Quantity =
                    (auditItem.Quantity - auditItem.ExpectedQuantity);
            }
        }

        /// <summary>
        /// Only items without a serial number get a quantity, the shortfall: 4 expected and 1
        /// counted picks up 3. Serial-numbered pickup items stay as AddPickupItem created them.
        /// </summary>
        private void CopyAuditItemPropertiesToPickupMovementItem(EditablePosAuditItem auditItem, EditablePosMaterialPickupMovementItem movementItem)
        {
            if (auditItem.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
            {
                ((EditablePosMaterialPickupMovementItemWithoutSerialNumber) movementItem).Quantity =
                    auditItem.ExpectedQuantity - auditItem.Quantity;
            }
        }
    }
}
