/*
 * Lists the rows of one material movement, keyed by row number and ordered by product name, and
 * builds each row on demand as a typed item. The base collection gets the key expression, the
 * ProdMoveRow-to-Product join, and a filter bound to this movement's internal id. When an item is
 * requested by key or by index, Load first reads only that row's serial number. It then constructs
 * one of four subclasses, chosen by the movement type and by whether the serial number is blank.
 * Each subclass constructor then reads the full row again.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialMovementItemCollection : BusinessObjectCollection<int, PosMaterialMovementItem>
      {
            private readonly PosMaterialMovement _posMaterialMovement;
            /// <summary>
            /// The Product join is what makes it possible to sort by Product.PRD_NAME in the
            /// constructor.
            /// </summary>
            private const string DataSourceStatement = @"
         ProdMoveRow 
            join Product as Product 
              on Product.PRD_ID = ProdMoveRow.PRD_ID";

            /// <summary>
            /// Appended after an existing condition, which is why it begins with AND. It limits the
            /// collection to rows of this movement.
            /// </summary>
            private const string OnlyHeaderRowsStatement = " AND\r\n         ProdMoveRow.PM_TID = @pm_tid";

            private const string SerialNumberStatement = @"
         select ProdMoveRow.PMR_SerialNumber as SerialNumber
         from ProdMoveRow
         where ProdMoveRow.PM_TID = @pm_tid
           and ProdMoveRow.PMR_Row = @pmr_row";

            /// <summary>
            /// PMR_Row is aliased as the key, so the keys are row numbers within this movement, not
            /// global ids.
            /// </summary>
            internal PosMaterialMovementItemCollection(PosMaterialMovement posMaterialMovement)
                  : base("ProdMoveRow.PMR_Row as PosMaterialMovementItemId",
                        DataSourceStatement, OnlyHeaderRowsStatement, new DbIntParameter("pm_tid", posMaterialMovement.PosMaterialMovementInternalId))
            {
                  _posMaterialMovement = posMaterialMovement;
                  SetItemsOrder(new SortingDescription("Product.PRD_NAME", SortingDirection.Ascending));
            }

            public PosMaterialMovementItem GetPosMaterialMovementItem(int posMaterialMovementItemInternalId)
            {
                  return GetObjectByInternalId(posMaterialMovementItemInternalId);
            }

            public PosMaterialMovementItem GetPosMaterialMovementItemAtIndex(int index)
            {
                  return GetObjectAtIndex(index);
            }

            /// <summary>
            /// Uses two queries per item: this serial-number probe, and then the subclass
            /// constructor's full row read.
            /// </summary>
            protected override PosMaterialMovementItem Load(int primaryKey)
            {
                  using (var posMaterialMovementItemDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        SerialNumberStatement, true,
                        new DbIntParameter("pm_tid", _posMaterialMovement.PosMaterialMovementInternalId),
                        new DbIntParameter("pmr_row", primaryKey)))
                  {
                        var serialNumber = posMaterialMovementItemDataReaderRow.GetStringValue("SerialNumber", true);

                        // Delivery and DeliveryRequest produce delivery items. Every other type,
                        // such as Pickup or PickupRequest, falls through to the pickup items.
                        if (_posMaterialMovement.Type == PosMaterialMovementType.Delivery
                              || _posMaterialMovement.Type == PosMaterialMovementType.DeliveryRequest)
                        {
                              // Whitespace-only serial numbers count as missing. For example, "  "
                              // yields the WithoutSerialNumber variant.
                              if (string.IsNullOrWhiteSpace(serialNumber))
                              {
                                    return new PosMaterialDeliveryMovementItemWithoutSerialNumber(
                                          _posMaterialMovement, primaryKey);
                              }
                              return new PosMaterialDeliveryMovementItemWithSerialNumber(_posMaterialMovement, primaryKey);
                        }
                        if (string.IsNullOrWhiteSpace(serialNumber))
                              return new PosMaterialPickupMovementItemWithoutSerialNumber(
                                    _posMaterialMovement, primaryKey);
                        return new PosMaterialPickupMovementItemWithSerialNumber(_posMaterialMovement, primaryKey);
                  }
            }
      }
}
