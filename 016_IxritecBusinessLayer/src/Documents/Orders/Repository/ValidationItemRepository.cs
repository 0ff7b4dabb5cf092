/*
 * Checks one line of a temporary order draft against a set of rules and collects every rule it
 * breaks into an OrderItemValidation. GetOrderItemValidation is the single entry point: it runs
 * the fixed checks (mandatory unit, delivery schedule dates, next-packaging hint), then the checks
 * listed in the order configuration, and finally the change-reason check. Most checks run one SQL
 * statement against the TemporaryOrderItem row identified by the draft's TemporaryOrderInternalId
 * and the item id, and treat a returned row as a failure. The configured list is loaded lazily and
 * kept in instance fields until the draft's order type changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Products.Quota;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    /// <summary>
    /// Builds validation results for a draft order line. An instance caches the configured
    /// validation list, so reusing it across drafts of different order types relies on the reload
    /// in InintOrderItemValidationIfNeeded.
    /// </summary>
    internal class ValidationItemRepository
    {
        /// <summary>
        /// One configured order-item check, as returned by the order configuration repository.
        /// </summary>
        internal struct OrderItemValidationParameters
        {
            /// <summary>
            /// Chooses which check GetOrderItemValidation runs for this entry; kinds without a case
            /// in its switch are ignored.
            /// </summary>
            internal OrderItemValidationFailure OrderItemValidationFailure;
            /// <summary>
            /// Severity passed on to every result the check produces, so the same check can be
            /// configured as blocking or as a softer result.
            /// </summary>
            internal ValidationResultType ValidationResultType;
            /// <summary>
            /// Only read for CustomValidation entries, where it selects the custom SQL, field and
            /// message from the configuration.
            /// </summary>
            internal string CustomId;
        }

        #region statements

        /// <summary>
        /// Returns a row when the line has a positive quantity but no unit of measure. Lines with
        /// zero quantity pass even without a unit.
        /// </summary>
        private const string MandatoryStatement = @"
         select 1
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId
            and TemporaryOrderItem.UoM is null
            and TemporaryOrderItem.Quantity > 0";

        /// <summary>
        /// The left join finds no ListedProducts row when the product is not listed for this
        /// customer and sales team, so a returned row means "not listed". Lines count when their
        /// quantity is positive, or when their reason codelist id equals the rejection-reason id,
        /// so rejected zero-quantity lines are still checked.
        /// </summary>
        private const string OrderItemListedProductsStatement = @"
         select 1
           from TemporaryOrderItem
                left outer join ListedProducts
                  on ListedProducts.CustomerId = @ListingCusId
                 and ListedProducts.SalesTeamId = @ListingStId
                 and ListedProducts.ProductId = TemporaryOrderItem.ProductInternalId
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId
            and ListedProducts.ProductId is null
            and (   TemporaryOrderItem.Quantity > 0
                 or TemporaryOrderItem.ReasonCodelistId = @rejectedReasonId)";

        /// <summary>
        /// The expected unit is the product's minimal packaging unit when that name exists in
        /// ProdPackU; otherwise it is the packaging with the smallest PPU_QTY. A row means the
        /// line's UoM differs from it. A null UoM or a product without any packaging makes the
        /// comparison null, so no row is returned.
        /// </summary>
        private const string ProductsWithoutMinimalUnitStatement = @"
         select TemporaryOrderItem.OrderItemInternalId
           from TemporaryOrderItem
                left outer join Product
                  on Product.PRD_ID = TemporaryOrderItem.ProductInternalId
                left outer join ProdPackU as MinPPU
                  on     MinPPU.PRD_ID = Product.PRD_ID
                     and MinPPU.PPU_NAME = Product.PRD_MinimalPackagingUnit
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId
            and TemporaryOrderItem.Quantity > 0
            and (Coalesce(MinPPU.PPU_NAME,
                          (select ProdPackU.PPU_NAME
                             from ProdPackU
                            where ProdPackU.PRD_ID= Product.PRD_ID
                             order by ProdPackU.PPU_QTY asc limit 1)) <> TemporaryOrderItem.UoM)";

        /// <summary>
        /// Returns a row, with the expected unit name, when the product has a default packaging
        /// unit and the line uses a different one. Products without a default never fail.
        /// </summary>
        private const string ProductsWithoutDefaultUomStatement = @"
         select TemporaryOrderItem.OrderItemInternalId,
            Product.PRD_DefaultPackagingUnit as defaultUom
           from TemporaryOrderItem
                left outer join Product
                  on Product.PRD_ID = TemporaryOrderItem.ProductInternalId
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId
            and TemporaryOrderItem.Quantity > 0
            and Product.PRD_DefaultPackagingUnit is not null
            and Product.PRD_DefaultPackagingUnit <> TemporaryOrderItem.UoM";

        /// <summary>
        /// SoldQty is the atomic quantity already sold under the combo condition for this activity.
        /// For in-transit orders, it also adds how much the draft line's atomic quantity differs
        /// from the quantity stored on the final order row (the OrderRowQty entry with ORDRQ_ID 3).
        /// Example: 100 sold, draft 5 × 12 = 60, stored 4 × 12 = 48 gives 100 + 12 = 112.
        /// </summary>
        private const string ComboProductSoldQtyForActivityStatement = @"
         select (case when @isInTransitOrder = 1
                      then coalesce(TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM, 0) - coalesce(OrderedQty.ORDRQ_Qty * OrderedQty.ORDRQ_UnitQty, 0)
                      else 0 
                       end) + coalesce(ComboProductQtyPerActivityView.AtomicUnitSold, 0) as SoldQty
           from TemporaryOrderItem
      left join ComboProductQtyPerActivityView
             on ComboProductQtyPerActivityView.CPC_ID = @cpcId
            and ComboProductQtyPerActivityView.APP_ID = @appId
            and ComboProductQtyPerActivityView.PRD_ID = @productId
           left outer join Order_tab
             on Order_tab.ORD_TID = @finalOrderInternalId
            and Order_tab.APP_ID = ComboProductQtyPerActivityView.APP_ID
           left outer join OrderRow
             on OrderRow.ORD_TID = Order_tab.ORD_TID
            and OrderRow.ORDR_ID = TemporaryOrderItem.OrderItemInternalId
           left join OrderRowQty as OrderedQty
             on OrderedQty.ORD_TID = OrderRow.ORD_TID
            and OrderedQty.ORDR_ID = OrderRow.ORDR_ID
            and OrderedQty.ORDRQ_ID = 3
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId";

        /// <summary>
        /// Same calculation as the activity statement, but it reads the per-customer sold view and
        /// matches the final order by customer instead of by activity.
        /// </summary>
        private const string ComboProductSoldQtyForCustomerStatement = @"
         select (case when @isInTransitOrder = 1
                      then coalesce(TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM, 0) - coalesce(OrderedQty.ORDRQ_Qty * OrderedQty.ORDRQ_UnitQty, 0)
                      else 0 
                       end) + coalesce(ComboProductQtyPerCustomerView.AtomicUnitSold, 0) as SoldQty
           from TemporaryOrderItem
      left join ComboProductQtyPerCustomerView
             on ComboProductQtyPerCustomerView.CPC_ID = @cpcId
            and ComboProductQtyPerCustomerView.CUS_ID = @cusId
            and ComboProductQtyPerCustomerView.PRD_ID = @productId
           left outer join Order_tab
             on Order_tab.ORD_TID = @finalOrderInternalId
            and Order_tab.CUS_ID = ComboProductQtyPerCustomerView.CUS_ID
           left outer join OrderRow
             on OrderRow.ORD_TID = Order_tab.ORD_TID
            and OrderRow.ORDR_ID = TemporaryOrderItem.OrderItemInternalId
           left join OrderRowQty as OrderedQty
             on OrderedQty.ORD_TID = OrderRow.ORD_TID
            and OrderedQty.ORDR_ID = OrderRow.ORDR_ID
            and OrderedQty.ORDRQ_ID = 3
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId";

        /// <summary>
        /// Returns one row per delivery-schedule entry of the line, with two flags. The first is
        /// set when the delivery date falls before today, comparing local dates. The second is set
        /// when that weekday's delivery flag is missing from CustomerST.CST_FLAGS. SQLite's %w
        /// gives 0 for Sunday through 6 for Saturday. The inner join to CustomerST yields nothing
        /// if the customer and sales team pair has no row, and lines with zero quantity are
        /// skipped.
        /// </summary>
        private const string DeliverySchedulesStatement = @"
         select date(TemporaryOrderItemDeliverySchedule.DeliveryDate,'localtime') < date(@nowDate,'localtime') as DeliveryDateInThePastIsNotAllowed,
                case strftime('%w', date(TemporaryOrderItemDeliverySchedule.DeliveryDate,'localtime')) 
                  when '0' then ((CustomerST.CST_FLAGS & @flagDeliveryDayAlsoOnSunday) = 0)
                  when '1' then ((CustomerST.CST_FLAGS & @flagDeliveryDayAlsoOnMonday) = 0)
                  when '2' then ((CustomerST.CST_FLAGS & @flagDeliveryDayAlsoOnTuesday) = 0)
                  when '3' then ((CustomerST.CST_FLAGS & @flagDeliveryDayAlsoOnWednesday) = 0)
                  when '4' then ((CustomerST.CST_FLAGS & @flagDeliveryDayAlsoOnThursday) = 0)
                  when '5' then ((CustomerST.CST_FLAGS & @flagDeliveryDayAlsoOnFriday) = 0)
                  when '6' then ((CustomerST.CST_FLAGS & @flagDeliveryDayAlsoOnSaturday) = 0)
                  else 0
                end as DeliveryDateBeyondDeliveryDaysForCustomer,
                TemporaryOrderItemDeliverySchedule.DeliveryDate as DeliveryDate
           from TemporaryOrderItem
                join CustomerST
                  on CustomerST.CUS_ID = @customerId
                 and CustomerST.ST_ID = @salesTeamId
                left join TemporaryOrderItemDeliverySchedule
                  on TemporaryOrderItemDeliverySchedule.OrderInternalId = TemporaryOrderItem.OrderInternalId
                 and TemporaryOrderItemDeliverySchedule.OrderItemInternalId = TemporaryOrderItem.OrderItemInternalId
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId
            and TemporaryOrderItem.Quantity > 0";

        /// <summary>
        /// Returns a row when the line has a reason codelist id but no selected key, and that
        /// codelist has at least one key enabled for the sales team. In other words, a reason was
        /// required but not chosen.
        /// </summary>
        private const string EmptyChangeReasonStatement = @"
         select 1
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId
            and TemporaryOrderItem.ReasonCodelistKey is null
            and TemporaryOrderItem.ReasonCodelistId is not null
            and Exists (select 1 from Codelist
                        where Codelist.CL_ID = TemporaryOrderItem.ReasonCodelistId
                          and Exists (select 1 
                                      from CodelistST 
                                      where CodelistST.CL_ID = Codelist.CL_ID
                                        and CodelistST.CL_KEY = Codelist.CL_KEY
                                        and CodelistST.ST_ID = @validOrderItemSalesTeamId))";

        /// <summary>
        /// Picks the next larger packaging of the product. That is the smallest PPU_Qty above the
        /// line's current eaches per unit, preferring the default packaging on ties and then
        /// ordering by name. Products with the fractional-quantity flag set are excluded, and the
        /// inner join returns nothing when no larger packaging exists.
        /// </summary>
        private const string NextPackagingNotificationPercentageStatement = @"
         select TemporaryOrderItem.ProductInternalId as productInternalId,
                TemporaryOrderItem.Quantity as currentQty,
                TemporaryOrderItem.UoM as currentUnitName,
                TemporaryOrderItem.EachesPerUoM as currentUnitQty,
                ProdPackU.PPU_Name as targetUnitName,
                ProdPackU.PPU_Qty as targetUnitQty
           from TemporaryOrderItem
           join ProdPackU 
             on ProdPackU.PRD_ID = TemporaryOrderItem.ProductInternalId
            and ProdPackU.PPU_Qty > TemporaryOrderItem.EachesPerUoM
           join Product
             on Product.PRD_ID = TemporaryOrderItem.ProductInternalId
          where TemporaryOrderItem.OrderInternalId = @validOrderInternalId
            and TemporaryOrderItem.OrderItemInternalId = @validOrderItemInternalId
            and ((Product.PRD_Flags & @fractionalQtyFlag) = 0)
       order by ProdPackU.PPU_Qty asc, ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit desc, ProdPackU.PPU_Name asc
          limit 1";
        #endregion statements
        /// <summary>
        /// Configured checks for _orderType; null until the first call to
        /// InintOrderItemValidationIfNeeded.
        /// </summary>
        private IEnumerable<OrderItemValidationParameters> _orderItemValidations;
        /// <summary>
        /// Order type the cached list belongs to; compared with the draft's type to decide when to
        /// reload.
        /// </summary>
        private CodelistItem _orderType;

        #region public methods
        /// <summary>
        /// Reports whether the configuration lists any order-item check. The fixed checks in
        /// GetOrderItemValidation are not counted.
        /// </summary>
        internal bool IsAnyOrderItemValidation(OrderDraft orderDraft)
        {
            InintOrderItemValidationIfNeeded(orderDraft);
            return _orderItemValidations.Any();
        }

        /// <summary>
        /// Tells whether the quota check is configured for the draft's order type, not whether any
        /// quota is actually exceeded.
        /// </summary>
        internal bool IsProductQuotaWasExceededOrderItemValidation(OrderDraft orderDraft)
        {
            InintOrderItemValidationIfNeeded(orderDraft);
            return _orderItemValidations.Any(x => x.OrderItemValidationFailure.Equals(OrderItemValidationFailure.ProductQuotaWasExceeded));
        }

        /// <summary>
        /// The result always starts empty, and each check appends its own failures. productId is
        /// only used by the product-based checks (combo, returnable, custom, quota), and each of
        /// these does nothing when productId is null.
        /// </summary>
        internal OrderItemValidation GetOrderItemValidation(OrderDraft orderDraft, int itemId, int? productId)
        {
            OrderItemValidation orderItemValidation = new OrderItemValidation();

            // Always runs, regardless of configuration.
            ValidationMandatoryFieldHasNoValue(orderDraft, itemId, orderItemValidation);

            // Delivery dates are checked only when the draft uses delivery schedules at all. The
            // weekday rule inside is further limited to the customer-delivery-days mode.
            if (!orderDraft.DeliveryScheduleTypeOfPermit().Equals(DeliveryScheduleType.NotUsed))
            {
                ValidationDeliverySchedulesStatement(orderDraft, itemId, orderItemValidation);
            }

            // The hint runs only for a percentage strictly between 0 and 100. Zero turns it off,
            // and 100 or more would compare against a level no partial package can reach.
            int nextPackagingNotificationPercentage = orderDraft.GetNextPackagingNotificationPercentage();
            if (nextPackagingNotificationPercentage > 0 && nextPackagingNotificationPercentage < 100)
            {
                ValidationNextPackagingNotificationPercentageStatement(orderDraft, itemId, orderItemValidation);
            }

            // Ensures the cached list matches the draft's order type before iterating it; checks
            // run in configuration order.
            InintOrderItemValidationIfNeeded(orderDraft);
            foreach (OrderItemValidationParameters orderItemValidationParameters in _orderItemValidations)
            {
                switch (orderItemValidationParameters.OrderItemValidationFailure)
                {
                    case OrderItemValidationFailure.CantAddOnlyListedProducts:
                        {
                            ValidationCantAddOnlyListedProducts(orderDraft, itemId, orderItemValidation, orderItemValidationParameters.ValidationResultType);
                            break;
                        }
                    case OrderItemValidationFailure.CantAddProductsWithoutMinimalUnit:
                        {
                            ValidationCantAddProductsWithoutMinimalUnit(orderDraft, itemId, orderItemValidation, orderItemValidationParameters.ValidationResultType);
                            break;
                        }
                    case OrderItemValidationFailure.CantAddProductsInNotDefaultUom:
                        {
                            ValidationAllowOnlyDefaultUom(orderDraft, itemId, orderItemValidation, orderItemValidationParameters.ValidationResultType);
                            break;
                        }
                    case OrderItemValidationFailure.AvailableComboProductQtyForCustomerGroupWasExceeded:
                        {
                            ValidationAvailableComboProductQtyWasExceeded(orderDraft, itemId, productId, orderItemValidation, orderItemValidationParameters.ValidationResultType);
                            break;
                        }
                    case OrderItemValidationFailure.QuantityReturnableDoesNotMeetRequirements:
                        {
                            ValidationReturnableQuantity(orderDraft, productId, orderItemValidation, orderItemValidationParameters.ValidationResultType);
                            break;
                        }
                    case OrderItemValidationFailure.CustomValidation:
                        {
                            ValidationCustomValidation(orderDraft, itemId, productId, orderItemValidation, orderItemValidationParameters.CustomId, orderItemValidationParameters.ValidationResultType);
                            break;
                        }
                    case OrderItemValidationFailure.ProductQuotaWasExceeded:
                        {
                            // Set as soon as a quota check is configured, even if no quota turns
                            // out to be exceeded.
                            orderItemValidation.ContainsProductValidation = true;
                            ValidationProductQuotas(orderDraft, productId, orderItemValidation, orderItemValidationParameters.ValidationResultType);
                            break;
                        }
                }
            }

            // Runs last and only adds a failure for drafts created from a final order.
            ValidateChangeReason(orderDraft, itemId, orderItemValidation);

            return orderItemValidation;
        }
        #endregion public methods

        #region private methods

        /// <summary>
        /// Adds an Error-level MandatoryFieldHasNoValue when MandatoryStatement finds the line
        /// without a unit; the severity is fixed, not configured.
        /// </summary>
        private void ValidationMandatoryFieldHasNoValue(OrderDraft orderDraft, int itemId, OrderItemValidation orderItemValidation)
        {
            using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(MandatoryStatement, true,
                new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                new DbIntParameter("validOrderItemInternalId", itemId)
                ))
            {
                if (result != null)
                {
                    OrderItemValidationResult validation = new OrderItemValidationResult(ValidationResultType.Error, OrderItemValidationFailure.MandatoryFieldHasNoValue);
                    orderItemValidation.AddFailedValidation(validation);
                }
            }
        }

        /// <summary>
        /// Each failure kind is added at most once per item, even if several schedule rows break
        /// the rule. Before adding, it checks FailedValidations for an existing entry of that kind,
        /// which also covers entries already present in the result.
        /// </summary>
        private void ValidationDeliverySchedulesStatement(OrderDraft orderDraft, int itemId, OrderItemValidation orderItemValidation)
        {
            using (var result = DatabaseContext.Current.Database.ExecuteQuery(DeliverySchedulesStatement, true,
                new DbDateParameter("nowDate", CurrentDateTime.Instance.Get()),
                new DbIntParameter("flagDeliveryDayAlsoOnSunday", CustomerSTData.FlagDeliveryDayAlsoOnSunday),
                new DbIntParameter("flagDeliveryDayAlsoOnMonday", CustomerSTData.FlagDeliveryDayAlsoOnMonday),
                new DbIntParameter("flagDeliveryDayAlsoOnThursday", CustomerSTData.FlagDeliveryDayAlsoOnThursday),
                new DbIntParameter("flagDeliveryDayAlsoOnWednesday", CustomerSTData.FlagDeliveryDayAlsoOnWednesday),
                new DbIntParameter("flagDeliveryDayAlsoOnTuesday", CustomerSTData.FlagDeliveryDayAlsoOnTuesday),
                new DbIntParameter("flagDeliveryDayAlsoOnFriday", CustomerSTData.FlagDeliveryDayAlsoOnFriday),
                new DbIntParameter("flagDeliveryDayAlsoOnSaturday", CustomerSTData.FlagDeliveryDayAlsoOnSaturday),
                new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                new DbIntParameter("salesTeamId", orderDraft.SalesTeam.SalesTeamInternalId),
                new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                new DbIntParameter("validOrderItemInternalId", itemId)
                ))
            {
                foreach (var data in result)
                {
                    // Past dates are rejected in every schedule mode that reaches this method.
                    if (orderItemValidation.FailedValidations.FirstOrDefault(x => x.Identification.Equals(OrderItemValidationFailure.DeliveryScheduleDateInThePastIsNotAllowed)) == null)
                    {
                        if (data.GetBoolValue("DeliveryDateInThePastIsNotAllowed") == true)
                        {
                            OrderItemValidationResult validation = new OrderItemValidationResult(ValidationResultType.Error, OrderItemValidationFailure.DeliveryScheduleDateInThePastIsNotAllowed);
                            orderItemValidation.AddFailedValidation(validation);
                        }
                    }

                    // Weekday flags from the query are used only when schedules follow the
                    // customer's delivery days.
                    if (orderDraft.DeliveryScheduleTypeOfPermit().Equals(DeliveryScheduleType.BasedOnCustomersDeliveryDays))
                    {
                        if (orderItemValidation.FailedValidations.FirstOrDefault(x => x.Identification.Equals(OrderItemValidationFailure.DeliveryScheduleDateBeyondDeliveryDaysForCustomer)) == null)
                        {
                            if (data.GetBoolValue("DeliveryDateBeyondDeliveryDaysForCustomer") == true)
                            {
                                OrderItemValidationResult validation = new OrderItemValidationResult(ValidationResultType.Error, OrderItemValidationFailure.DeliveryScheduleDateBeyondDeliveryDaysForCustomer);
                                orderItemValidation.AddFailedValidation(validation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Suggests topping the line up to the next larger packaging when it is close enough to
        /// filling one. Example with percentage 80, current unit 1 piece, next unit 6 pieces,
        /// quantity 5: missing is 1, ideal is 83.3, actual is 83.3, and the threshold min(83.3, 80)
        /// = 80 is at most 83.3. So it proposes adding 1 piece to reach 1 package. With quantity 2,
        /// ideal is 33.3 and nothing is added.
        /// </summary>
        private void ValidationNextPackagingNotificationPercentageStatement(OrderDraft orderDraft, int itemId, OrderItemValidation orderItemValidation)
        {
            using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(NextPackagingNotificationPercentageStatement, true,
                new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                new DbIntParameter("validOrderItemInternalId", itemId),
                new DbIntParameter("fractionalQtyFlag", Product.FlagWithFractionalQuantity)
                ))
            {
                if (result != null)
                {
                    // Value is read without a null check; the query's inner joins are relied on to
                    // supply these columns.
                    int productId = result.GetIntValue("productInternalId").Value;
                    int qty = result.GetIntValue("currentQty").Value;
                    string oldUnitName = result.GetStringValue("currentUnitName");
                    int oldUnitQty = result.GetIntValue("currentUnitQty").Value;
                    int newUnitQty = result.GetIntValue("targetUnitQty").Value;
                    string newUnitName = result.GetStringValue("targetUnitName");
                    // Total pieces on the line, converting the current unit to atomic units.
                    int atomQty = qty * oldUnitQty;

                    // Pieces still needed to complete the next larger package. Example: 5 pieces
                    // with a 6-piece package gives 6 - 5 % 6 = 1.
                    int missingPieces = newUnitQty - atomQty % newUnitQty; // after next step
                    // An exact multiple gives missingPieces equal to newUnitQty (12 pieces,
                    // 6-piece package: 6 - 0 = 6). There is nothing to round up then, so no hint
                    // is given.
                    if (missingPieces != newUnitQty)
                    {
                        int nextPackagingNotificationPercentage = orderDraft.GetNextPackagingNotificationPercentage();
                        // How full the last started larger package is, as a percentage; 5 of 6
                        // pieces gives 83.3.
                        double idealeNextPackagingNotificationPercentage = (double)(newUnitQty - missingPieces) / (double)newUnitQty * 100.0;
                        // Fill level reached when exactly one current unit is missing. Example:
                        // unit 4, package 6 gives (6 - 4) / 6 = 33.3.
                        double actualNextPackagingNotificationPercentage = (double)(newUnitQty - oldUnitQty) / (double)newUnitQty * 100.0;
                        // The configured percentage is lowered to that one-unit level when it is
                        // higher. Otherwise a package one current unit short could never trigger
                        // the hint.
                        double notificationPercentage = actualNextPackagingNotificationPercentage < nextPackagingNotificationPercentage ? actualNextPackagingNotificationPercentage : nextPackagingNotificationPercentage;
                        if (notificationPercentage <= idealeNextPackagingNotificationPercentage)
                        {
                            // The hint is only offered when the gap is a whole number of current
                            // units. Example: unit 4, package 6, quantity 1 leaves 2 pieces
                            // missing, 2 % 4 ≠ 0, so nothing is added.
                            if (missingPieces % oldUnitQty == 0)
                            {
                                // Quantity in the larger packaging after adding the missing
                                // pieces; division is exact because missingPieces + atomQty is a
                                // multiple of newUnitQty.
                                int newQty = (missingPieces + atomQty) / newUnitQty;
                                // add validation
                                OrderItemValidationResult validation = new OrderItemNextPackagingNotificationPercentageValidationResult(missingPieces / oldUnitQty, new ProductPackage(productId, oldUnitName), newQty, new ProductPackage(productId, newUnitName));
                                orderItemValidation.AddFailedValidation(validation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks listing only when the customer is marked as listed for the draft's sales team;
        /// unlisted customers may order any product.
        /// </summary>
        private void ValidationCantAddOnlyListedProducts(OrderDraft orderDraft, int itemId, OrderItemValidation orderItemValidation, ValidationResultType validationResultType)
        {
            // so that listed products are up to date
            ListedProducts.InsertListedProducts(orderDraft.Customer.CustomerInternalId, orderDraft.SalesTeam.SalesTeamInternalId);

            if (orderDraft.Customer.GetIsListed(orderDraft.SalesTeam))
            {
                using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(OrderItemListedProductsStatement, true,
                new DbIntParameter("ListingCusId", orderDraft.Customer.CustomerInternalId),
                new DbIntParameter("ListingStId", orderDraft.SalesTeam.SalesTeamInternalId),
                new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                new DbIntParameter("validOrderItemInternalId", itemId),
                new DbIntParameter("rejectedReasonId", (int)CodelistItemId.OrderRowRejectionReason)
                ))
                {
                    // A row means the product is absent from this customer's listing.
                    if (result != null)
                    {
                        OrderItemValidationResult validation = new OrderItemValidationResult(validationResultType, OrderItemValidationFailure.CantAddOnlyListedProducts);
                        orderItemValidation.AddFailedValidation(validation);
                    }
                }
            }
        }

        /// <summary>
        /// Fails the line when its unit differs from the product's expected smallest unit, as
        /// described at ProductsWithoutMinimalUnitStatement.
        /// </summary>
        private void ValidationCantAddProductsWithoutMinimalUnit(OrderDraft orderDraft, int itemId, OrderItemValidation orderItemValidation, ValidationResultType validationResultType)
        {
            List<DbParameter> parameters = new List<DbParameter>
            {
                new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                new DbIntParameter("validOrderItemInternalId", itemId)
            };

            using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductsWithoutMinimalUnitStatement, true, parameters.ToArray()))
            {
                if (result != null)
                {
                    OrderItemValidationResult validation = new OrderItemValidationResult(validationResultType, OrderItemValidationFailure.CantAddProductsWithoutMinimalUnit);
                    orderItemValidation.AddFailedValidation(validation);
                }
            }
        }

        /// <summary>
        /// Fails the line when it is not in the product's default packaging unit, and passes that
        /// unit on so the result can name it.
        /// </summary>
        private void ValidationAllowOnlyDefaultUom(OrderDraft orderDraft, int itemId, OrderItemValidation orderItemValidation, ValidationResultType validationResultType)
        {
            List<DbParameter> parameters = new List<DbParameter>
            {
                new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                new DbIntParameter("validOrderItemInternalId", itemId)
            };

            using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductsWithoutDefaultUomStatement, true, parameters.ToArray()))
            {
                if (result != null)
                {
                    // Non-null here because the statement filters on PRD_DefaultPackagingUnit is
                    // not null.
                    string defaultUom = result.GetStringValue("defaultUom");
                    OrderItemValidationResult validation = new OrderItemOnlyDefaultUomValidationResult(validationResultType, defaultUom);
                    orderItemValidation.AddFailedValidation(validation);
                }
            }
        }

        /// <summary>
        /// Skipped entirely without a product or a draft delivery date. ProductQuotaCollection is
        /// built from the draft, and its quotas are loaded before iterating.
        /// </summary>
        private void ValidationProductQuotas(OrderDraft orderDraft, int? productId, OrderItemValidation orderItemValidation, ValidationResultType validationResultType)
        {
            if (productId != null)
            {
                if (orderDraft.DeliveryDate != null)
                {
                    ProductQuotaCollection quotaCollection = new ProductQuotaCollection(productId.Value, orderDraft);
                    quotaCollection.LoadItems();
                    foreach (ProductQuota quota in quotaCollection)
                    {
                        // Remaining quota; it goes negative once spent exceeds the quota value.
                        decimal leftValue = quota.Value - quota.GetSpentValue();
                        // Only strictly negative remainders fail, so using up a quota exactly is
                        // allowed.
                        if (leftValue < 0.0000M)
                        {
                            // Reports the overshoot as a positive amount. Example: value 10, spent
                            // 12.5 gives a remainder of -2.5, reported as 2.5.
                            OrderItemValidationResult validation = new OrderItemProductQuotaValidationResult(validationResultType, quota, Math.Abs(leftValue));
                            orderItemValidation.AddFailedValidation(validation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a check defined in the order configuration under customId. The configured SQL is
        /// executed for the product and item, and its configured field decides the outcome.
        /// </summary>
        private void ValidationCustomValidation(OrderDraft orderDraft, int itemId, int? productId, OrderItemValidation orderItemValidation, string customId, ValidationResultType validationResultType)
        {
            XmlConfigurationSqlParameters? sqlParameters = orderDraft.OrderConfigurationRepository.Value.GetCustomOrderItemValidation(customId);

            // An unknown customId or a missing product skips the check silently.
            if (sqlParameters != null && productId != null)
            {
                using (DbDataReaderRow reader = orderDraft.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(sqlParameters.Value.SqlStatement, productId, itemId))
                {
                    // Any field value other than the string "0" counts as a failure, including a
                    // null field value; a query returning no row passes.
                    if (reader != null && reader.GetStringValue(sqlParameters.Value.SqlField) != "0")
                    {
                        // The message text from the configuration has its macros filled from the
                        // same result row.
                        string validationText = orderDraft.OrderConfigurationRepository.Value.ReplaceMacroValidation(sqlParameters.Value.Text, reader);
                        OrderItemValidationResult validation = new OrderItemValidationResult(validationResultType, OrderItemValidationFailure.CustomValidation, customId, validationText);
                        orderItemValidation.AddFailedValidation(validation);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the configured check list on first use and again whenever the draft's order type
        /// differs from the cached one. The collection is kept as returned, without copying.
        /// </summary>
        private void InintOrderItemValidationIfNeeded(OrderDraft orderDraft)
        {
            if (_orderItemValidations == null || orderDraft.Type != _orderType)
            {
                _orderItemValidations = orderDraft.OrderConfigurationRepository.Value.GetOrderItemValidations();
                _orderType = orderDraft.Type;
            }
        }

        /// <summary>
        /// Evaluates each combo condition for the customer and product in load order. The first
        /// condition found exceeded adds one failure and ends the loop, so later conditions are not
        /// checked.
        /// </summary>
        private void ValidationAvailableComboProductQtyWasExceeded(OrderDraft orderDraft, int itemId, int? productId, OrderItemValidation orderItemValidation, ValidationResultType validationResultType)
        {
            if (productId != null)
            {
                ComboProductConditionCollection conditionCollection = new ComboProductConditionCollection(orderDraft.Customer, productId.Value);
                conditionCollection.LoadItems();
                foreach (ComboProductCondition condition in conditionCollection)
                {
                    // Per-activity conditions need an activity with an id; drafts without one skip
                    // these conditions without failing.
                    if (condition.ConditionType == ComboProductConditionType.PerActivity && orderDraft.Activity != null)
                    {
                        if (orderDraft.Activity.ActivityInternalId != null)
                        {
                            List<DbParameter> parameters = new List<DbParameter>
                            {
                                new DbIntParameter("cpcId", condition.ComboProductConditionId),
                                new DbIntParameter("appId", orderDraft.Activity.ActivityInternalId),
                                new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                                new DbIntParameter("validOrderItemInternalId", itemId),
                                new DbIntParameter("productId", productId),
                                new DbIntParameter("finalOrderInternalId", orderDraft.OrderInternalId),
                                new DbBoolParamter("isInTransitOrder", orderDraft.IsOfInTransitRelatedOrderType ?? false)
                            };

                            using (DbDataReaderRow reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ComboProductSoldQtyForActivityStatement, true, parameters.ToArray()))
                            {
                                if (reader != null)
                                {
                                    decimal? soldQty = reader.GetDecimalValue("SoldQty");
                                    // Exceeding means strictly more than MaxAtomicQty; reaching
                                    // the maximum exactly passes.
                                    if (soldQty != null && soldQty.Value > condition.MaxAtomicQty)
                                    {
                                        OrderItemValidationResult validation = new OrderItemValidationResult(validationResultType, OrderItemValidationFailure.AvailableComboProductQtyForActivityWasExceeded);
                                        orderItemValidation.AddFailedValidation(validation);

                                        // Leaves the foreach over conditions, so at most one combo
                                        // failure is reported per item.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Not an else branch: a condition is checked per customer whenever its type is
                    // PerCustomer.
                    if (condition.ConditionType == ComboProductConditionType.PerCustomer)
                    {
                        List<DbParameter> parameters = new List<DbParameter>
                        {
                            new DbIntParameter("cpcId", condition.ComboProductConditionId),
                            new DbIntParameter("cusId", orderDraft.Customer.CustomerInternalId),
                            new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                            new DbIntParameter("validOrderItemInternalId", itemId),
                            new DbIntParameter("productId", productId),
                            new DbIntParameter("finalOrderInternalId", orderDraft.OrderInternalId),
                            new DbBoolParamter("isInTransitOrder", orderDraft.IsOfInTransitRelatedOrderType ?? false)
                        };

                        using (DbDataReaderRow reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ComboProductSoldQtyForCustomerStatement, true, parameters.ToArray()))
                        {
                            if (reader != null)
                            {
                                decimal? soldQty = reader.GetDecimalValue("SoldQty");
                                if (soldQty != null && soldQty.Value > condition.MaxAtomicQty)
                                {
                                    OrderItemValidationResult validation = new OrderItemValidationResult(validationResultType, OrderItemValidationFailure.AvailableComboProductQtyForCustomerWasExceeded);
                                    orderItemValidation.AddFailedValidation(validation);

                                    // Same early exit as the activity branch.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Here productId is the returnable product itself, for example a crate. The check fails
        /// when the draft holds fewer of it, in atomic units, than the products that need it
        /// require.
        /// </summary>
        private void ValidationReturnableQuantity(OrderDraft orderDraft, int? productId, OrderItemValidation orderItemValidation, ValidationResultType validationResultType)
        {
            if (productId != null)
            {
                // Sums, over draft lines whose product uses this returnable, the line's pieces
                // divided by PR_ProductQty. Example: 30 bottles at 12 per crate gives 2.5.
                // AtomicQty is the draft's own quantity of the returnable, and the unit name is
                // its packaging with PPU_Qty 1 and the lowest PPU_ID.
                using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(@"
           select sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProductReturnable.PR_ProductQty) as ReturnableQuantity,
                TemporaryOrderItemReturnableProduct.Quantity * TemporaryOrderItemReturnableProduct.EachesPerUoM as AtomicQty,
                (select AtomicProdPackU.PPU_Name
                   from ProdPackU as AtomicProdPackU
                  where AtomicProdPackU.PRD_ID = TemporaryOrderItemReturnableProduct.ProductInternalId
                    and AtomicProdPackU.PPU_Qty = 1
                  order by AtomicProdPackU.PPU_ID asc limit 1) as AtomicPackagingUnit
           from Product as ReturnableProduct 
                join ProductReturnable
                  on ProductReturnable.PR_ReturnableID = ReturnableProduct.PRD_ID
                join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderId
                 and TemporaryOrderItem.ProductInternalId = ProductReturnable.PR_ProductID
                left outer join TemporaryOrderItem as TemporaryOrderItemReturnableProduct 
                  on TemporaryOrderItemReturnableProduct.OrderInternalId = TemporaryOrderItem.OrderInternalId
                 and TemporaryOrderItemReturnableProduct.ProductInternalId = ReturnableProduct.PRD_ID
          where ReturnableProduct.PRD_ID = @productReturnableID", true,
               new DbIntParameter("productReturnableID", productId),
               new DbStringParameter("orderId", orderDraft.TemporaryOrderInternalId)))
                {
                    if (result != null)
                    {
                        // Rounds the requirement up to whole returnables; 2.5 becomes 3. A null
                        // sum, when no linked lines exist, becomes 0.
                        int returnableQuantity = (int)Math.Ceiling(result.GetDecimalValue("ReturnableQuantity") ?? 0M);

                        decimal? atomicQty = result.GetDecimalValue("AtomicQty");
                        // A null AtomicQty, when the returnable is not on the draft, skips the
                        // check; otherwise 3 required against 2 entered fails.
                        if (atomicQty != null && returnableQuantity > atomicQty.Value)
                        {
                            string atomicUnitName = result.GetStringValue("AtomicPackagingUnit");
                            // Without a one-piece packaging the result carries no unit.
                            ProductPackage atomicUnit = atomicUnitName != null ? new ProductPackage(productId.Value, atomicUnitName) : null;

                            OrderItemValidationResult validation = new OrderItemQuantityReturnableValidationResult(validationResultType, returnableQuantity, atomicUnit);
                            orderItemValidation.AddFailedValidation(validation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires a change reason on lines of drafts created from a final order. It adds an
        /// Error-level MissingChangeReason when EmptyChangeReasonStatement finds a reason codelist
        /// that is set but has no key chosen.
        /// </summary>
        private void ValidateChangeReason(OrderDraft orderDraft, int itemId, OrderItemValidation result)
        {
            if (orderDraft.IsCreatedFromFinal)
            {
                using (var statementResult = DatabaseContext.Current.Database.ExecuteQueryTopOne(EmptyChangeReasonStatement, true,
                    new DbStringParameter("validOrderInternalId", orderDraft.TemporaryOrderInternalId),
                    new DbIntParameter("validOrderItemInternalId", itemId),
                    new DbIntParameter("validOrderItemSalesTeamId", orderDraft.SalesTeam.SalesTeamInternalId)
                    ))
                {
                    // Any returned row means the reason key is missing while the sales team has
                    // choices available.
                    if (statementResult != null)
                    {
                        OrderItemValidationResult validation = new OrderItemValidationResult(ValidationResultType.Error, OrderItemValidationFailure.MissingChangeReason);
                        result.AddFailedValidation(validation);
                    }
                }
            }
        }

        #endregion private methods
    }
}
