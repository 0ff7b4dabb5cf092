/*
 * Loads point-of-sale material movements (rows of the ProdMove table) for one customer, optionally
 * narrowed to movements that include one product. The constructors give the base collection a
 * fixed SQL condition: final status, matching customer, one of four movement types, and not
 * hidden. The product variant adds an exists-subquery on ProdMoveRow. Items are sorted newest
 * first by PM_Date, and the lookup and loading methods hand off to the base collection, which
 * builds each item through Load from its PM_TID key.
 */
using Ixritec.BusinessLayer.Customers;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.PosMaterials
{
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    public class PosMaterialMovementCollection : BusinessObjectCollection<int, PosMaterialMovement>
    {
        private const string OnlyCustomerStatement = " AND\r\n" +
                                                     "         ProdMove.Cus_id = @cusId";
        private const string OnlyStatusOrderIsFinalStatement = "\r\n" +
                                                               "         and ProdMove.PM_Status = @pmStatus";
        /// <summary>
        /// The four placeholders are filled with database strings that the converter produces for
        /// the Delivery, Pickup, DeliveryRequest and PickupRequest types.
        /// </summary>
        private const string OnlyPosMaterialStatement = "\r\n" +
                                                        "        and (  ProdMove.PM_IntType = @delivery \r\n" +
                                                        "            or ProdMove.PM_IntType = @pickup\r\n" +
                                                        "            or ProdMove.PM_IntType = @deliveryRequest \r\n" +
                                                        "            or ProdMove.PM_IntType = @pickupRequest)";
        private const string OnlyVisiblePosMaterialStatement = "\r\n" +
                        "        and ProdMove.PM_HiddenInList = 0";

        private const string OnlyCreatedWithSpecifiedPosMaterialStatement =
            "\r\n" +
            "         and exists (select 1 \r\n" +
            "                     from ProdMoveRow\r\n" +
            "                     where ProdMoveRow.Prd_Id = @prd_id\r\n" +
            "                        and ProdMoveRow.PM_TID = prodMove.PM_TID)";

        internal PosMaterialMovementCollection(Customer customer)
            : this(customer,
                   new PosMaterialMovementTypeToDbValueConverter())
        {
        }

        /// <summary>
        /// Reuses the owning customer's filter, then appends the product condition through
        /// AddDefaultCondition after the base constructor has run.
        /// </summary>
        internal PosMaterialMovementCollection(PosMaterial posMaterial)
            : this(posMaterial.Customer,
                   new PosMaterialMovementTypeToDbValueConverter())
        {
            AddDefaultCondition(OnlyCreatedWithSpecifiedPosMaterialStatement,
                                new DbIntParameter("prd_id",
                                                   posMaterial.ProductInternalId));
        }

        /// <summary>
        /// Each parameter name must match a placeholder in the concatenated fragments, or that
        /// fragment's placeholder gets no value.
        /// </summary>
        private PosMaterialMovementCollection(
            Customer customer,
            PosMaterialMovementTypeToDbValueConverter posMaterialMovementTypeToDbValueConverter
            )
            : base("ProdMove.PM_TID as PosMaterialMovementId",
                "ProdMove",
                OnlyStatusOrderIsFinalStatement + OnlyCustomerStatement
                                                + OnlyPosMaterialStatement + OnlyVisiblePosMaterialStatement,
                new DbIntParameter("cusId", customer.CustomerInternalId),
                new DbStringParameter("pmStatus", PosMaterialMovement.StatusIdentifier),
                new DbStringParameter("delivery", posMaterialMovementTypeToDbValueConverter.GetDbIdentifier(PosMaterialMovementType.Delivery)),
                new DbStringParameter("deliveryRequest", posMaterialMovementTypeToDbValueConverter.GetDbIdentifier(PosMaterialMovementType.DeliveryRequest)),
                new DbStringParameter("pickupRequest", posMaterialMovementTypeToDbValueConverter.GetDbIdentifier(PosMaterialMovementType.PickupRequest)),
                new DbStringParameter("pickup", posMaterialMovementTypeToDbValueConverter.GetDbIdentifier(PosMaterialMovementType.Pickup))
                )
        {
            // datetime(..., 'localtime') converts PM_Date to local time before the descending
            // sort, so the most recent movement comes first.
            SetItemsOrder(new SortingDescription("datetime(ProdMove.PM_Date,'localtime')", SortingDirection.Descending));
        }

        /// <summary>
        /// The index is a position in the loaded items under the descending date order set in the
        /// constructor.
        /// </summary>
        public PosMaterialMovement GetPosMaterialMovement(int index)
        {
            return GetObjectAtIndex(index);
        }

        public PosMaterialMovement GetPosMaterialMovementByInternalId(int posMaterialMovementInternalId)
        {
            return GetObjectByInternalId(posMaterialMovementInternalId);
        }

        /// <summary>
        /// Hides the base LoadItems so that callers must pass this collection's own filter builder;
        /// it returns the loaded movement ids.
        /// </summary>
        public new IEnumerable<int> LoadItems(PosMaterialMovementCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// The primary key is the PM_TID value selected as PosMaterialMovementId.
        /// </summary>
        protected override PosMaterialMovement Load(int primaryKey)
        {
            return new PosMaterialMovement(primaryKey);
        }
    }
}
