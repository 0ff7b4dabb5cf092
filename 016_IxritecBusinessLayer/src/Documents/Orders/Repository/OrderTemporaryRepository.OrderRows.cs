/*
 * Creates and maintains a draft order's header, rows, base prices and totals in the temporary
 * order tables, with every statement run through DatabaseContext.Current.Database. InsertNewOrder
 * writes the header and then a commitment record for the same order id. InsertNewOrderRows adds
 * rows or, in quick-entry mode, raises the quantity of a matching existing row, all inside one
 * transaction. For each new row it gets the next row id, adds any delivery schedule and combo
 * members, computes the base price and saves a manual discount. Price and total methods first
 * update stored values and then read them back into the OrderDraft and EditableOrderItem objects,
 * so callers see what the database computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Campaigns.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Products.Repository;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
	/// <summary>
	/// Encapsulates the logic that retrieves all information needed about a single order
	/// from the database.
	/// </summary>
	internal partial class OrderTemporaryRepository
	{
		/// <summary>
		/// Inserts the header with status OrderDraft.StatusIdentifier. Every reference argument may
		/// be null and is turned into a null id parameter rather than causing an error.
		/// </summary>
		internal void InsertNewOrder(string orderInternalId, Customer customer, SalesTeam salesTeam, PaymentTerm paymentTerm,
			Customer wholesaler, CodelistItem orderType, DateTime? deliveryDate, ICustomerInfo billTo, ICustomerInfo shipTo, ICustomerInfo payer, OrderOtherHeaderFieldsInitializationValues orderOtherHeaderFieldsInitializationValues)
		{
			int? customerId = null;
			if (customer != null)
				customerId = customer.CustomerInternalId;

			int? salesTeamId = null;
			if (salesTeam != null)
				salesTeamId = salesTeam.SalesTeamInternalId;

			int? paymentTermId = null;
			if (paymentTerm != null)
				paymentTermId = paymentTerm.PaymentTermInternalId;

			int? wholesalerId = null;
			if (wholesaler != null)
				wholesalerId = wholesaler.CustomerInternalId;

			int? orderTypeId = null;
			if (orderType != null)
				orderTypeId = orderType.CodelistItemInternalId;

			// Bill-to, ship-to and payer are stored as ids only when their Type is Customer. Any
			// other ICustomerInfo kind leaves the id null, and the Type check is what makes the
			// cast to Customer below valid.
			int? billToId = null;
			if (billTo != null && billTo.Type == CustomerInfoType.Customer)
			{
				var customerBillTo = (Customer)billTo;
				billToId = customerBillTo.CustomerInternalId;
			}
			
			int? shipToId = null;
			if (shipTo != null && shipTo.Type == CustomerInfoType.Customer)
			{
				var customerShipTo = (Customer)shipTo;
				shipToId = customerShipTo.CustomerInternalId;
			}

			int? payerId = null;
			if (payer != null && payer.Type == CustomerInfoType.Customer)
			{
				var customerPayer = (Customer)payer;
				payerId = customerPayer.CustomerInternalId;
			}

			// The optional header-fields object may itself be null. The null-conditional access
			// then passes null for the delivery remark, all six codelists, the reserved values and
			// the note.
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewOrderStatement, false,
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
				new DbIntParameter("orderType", orderTypeId),
				new DbStringParameter("orderStatus", OrderDraft.StatusIdentifier, true),
				new DbIntParameter("customerId", customerId),
				new DbIntParameter("salesTeamId", salesTeamId),
				new DbIntParameter("paymentTermId", paymentTermId),
				new DbDateParameter("deliveryDate", deliveryDate),
				new DbIntParameter("billToId", billToId),
				new DbIntParameter("shipToId", shipToId),
				new DbIntParameter("payerId", payerId),
				new DbIntParameter("wholesalerId", wholesalerId),
				new DbStringParameter("deliveryRemark", orderOtherHeaderFieldsInitializationValues?.DeliveryRemark, true),
				new DbIntParameter("codelist1Id", orderOtherHeaderFieldsInitializationValues?.Codelist1?.CodelistItemInternalId),
				new DbIntParameter("codelist2Id", orderOtherHeaderFieldsInitializationValues?.Codelist2?.CodelistItemInternalId),
				new DbIntParameter("codelist3Id", orderOtherHeaderFieldsInitializationValues?.Codelist3?.CodelistItemInternalId),
				new DbIntParameter("codelist4Id", orderOtherHeaderFieldsInitializationValues?.Codelist4?.CodelistItemInternalId),
				new DbIntParameter("codelist5Id", orderOtherHeaderFieldsInitializationValues?.Codelist5?.CodelistItemInternalId),
				new DbIntParameter("codelist6Id", orderOtherHeaderFieldsInitializationValues?.Codelist6?.CodelistItemInternalId),
				new DbStringParameter("reservedText", orderOtherHeaderFieldsInitializationValues?.TextReserved, true),
				new DbIntParameter("reservedInteger", orderOtherHeaderFieldsInitializationValues?.IntegerReserved),
				new DbDecimalParameter("reservedDecimal", orderOtherHeaderFieldsInitializationValues?.DecimalReserved),
				new DbStringParameter("note", orderOtherHeaderFieldsInitializationValues?.Note, true));

			// Runs after the header insert and is keyed only by the same order id.
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewOrderCommitmentStatement, false,
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true));
		}

		/// <summary>
		/// Recalculates base prices for the whole order through UpdateOrderBasePrice. If the
		/// order's items are already loaded, it then reads each created item's price back into
		/// memory. If they are not loaded, only the stored prices change.
		/// </summary>
		internal void SetBasePriceOrder(OrderDraft orderDraft)
		{
			// The wholesaler is reached through WholesalerInternal, which can be null or hold a
			// null Value; either case gives a null id.
			int? wholesalerId = null;
			if (orderDraft.WholesalerInternal != null && orderDraft.WholesalerInternal.Value != null)
				wholesalerId = orderDraft.WholesalerInternal.Value.CustomerInternalId;

			int? customerId = null;
			if (orderDraft.Customer != null)
				customerId = orderDraft.Customer.CustomerInternalId;

			int? salesTeamId = null;
			if (orderDraft.SalesTeam != null)
				salesTeamId = orderDraft.SalesTeam.SalesTeamInternalId;

			UpdateOrderBasePrice(orderDraft.TemporaryOrderInternalId, customerId, wholesalerId, salesTeamId);

			if (orderDraft.OrderItems.IsLoaded)
			{
				// Runs one scalar query per created item, so the cost grows with the number of
				// rows.
				foreach (EditableOrderItem editableOrderItem in orderDraft.OrderItems.GetAllCreatedEditableOrderItem())
				{
					editableOrderItem.BasePrice = DatabaseContext.Current.Database.ExecuteScalar<decimal>(
						BasePriceStatement,
						true,
						new DbStringParameter(OrderInternalIdParameterName, orderDraft.TemporaryOrderInternalId, true),
						new DbIntParameter(OrderItemInternalIdParameterName, editableOrderItem.OrderItemInternalId));
				}
			}
		}

		/// <summary>
		/// Prices a single row. Combo products take their own update statement, and both paths use
		/// the order's PricingDate together with the customer, wholesaler and sales team ids built
		/// the same way as in SetBasePriceOrder.
		/// </summary>
		internal void SetBasePriceOrderItem(OrderDraft orderDraft, Product product, EditableOrderItem editableOrderItem)
		{
			int? wholesalerId = null;
			if (orderDraft.WholesalerInternal != null && orderDraft.WholesalerInternal.Value != null)
				wholesalerId = orderDraft.WholesalerInternal.Value.CustomerInternalId;

			int? customerId = null;
			if (orderDraft.Customer != null)
				customerId = orderDraft.Customer.CustomerInternalId;

			int? salesTeamId = null;
			if (orderDraft.SalesTeam != null)
				salesTeamId = orderDraft.SalesTeam.SalesTeamInternalId;

			if (product.IsComboProduct)
				UpdateComboProductBasePrice(orderDraft.TemporaryOrderInternalId, editableOrderItem.OrderItemInternalId, customerId,
					wholesalerId, salesTeamId, orderDraft.PricingDate);
			else
				UpdateBasePrice(orderDraft.TemporaryOrderInternalId, editableOrderItem.OrderItemInternalId, customerId,
					wholesalerId, salesTeamId, orderDraft.PricingDate);
			
			// The read-back has to follow the update; otherwise BasePrice would hold the
			// previously stored value.
			editableOrderItem.BasePrice =
				DatabaseContext.Current.Database.ExecuteScalar<decimal>(
					BasePriceStatement,
					true,	
					new DbStringParameter(OrderInternalIdParameterName, orderDraft.TemporaryOrderInternalId, true),
					new DbIntParameter(OrderItemInternalIdParameterName, editableOrderItem.OrderItemInternalId));
		}

		/// <summary>
		/// Reads the summed row values as one record. Gross weight, netto weight and volume stay
		/// nullable, while the count of eaches falls back to 0 when its sum is null, as for an
		/// order with no rows.
		/// </summary>
		internal void SetTotalsOrder(OrderDraft orderDraft)
		{
			using (DbDataReaderRow value = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetSumOrderItemValuesStatement, true,
				new DbStringParameter(OrderInternalIdParameterName, orderDraft.TemporaryOrderInternalId, true)))
			{
				orderDraft.GrossWeight = value.GetDecimalValue(SumOrderItemWeightColumnName);
				orderDraft.NettoWeight = value.GetDecimalValue(SumOrderItemNettoWeightColumnName);
				orderDraft.TotalVolume = value.GetDecimalValue(SumOrderItemVolumeColumnName);

				orderDraft.TotalNumberOfEaches = value.GetDecimalValue(SumNumberOfEachesColumnName) ?? 0.0m;
			}

			// Only gross weight and total volume are persisted, using the values just read.
			// NettoWeight and TotalNumberOfEaches are set on the OrderDraft only.
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderTotalUoMsStatement, true,
				new DbDecimalParameter("totalWeight", orderDraft.GrossWeight),
				new DbDecimalParameter("totalVolume", orderDraft.TotalVolume),
				new DbStringParameter(OrderInternalIdParameterName, orderDraft.TemporaryOrderInternalId, true));
		}

		/// <summary>
		/// Returns the scalar produced for this order. InsertNewOrderRows uses it both as the new
		/// row id and as its sequence number.
		/// </summary>
		internal int GetNextOrderRowId(string orderInternalId)
		{
			return DatabaseContext.Current.Database.ExecuteScalar<int>(GetNextOrderRowIdStatement, true,
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true));
		}

		/// <summary>
		/// All inserts and updates for the batch run inside one ExecuteWithinTransaction call. The
		/// returned list has one EditableOrderItem per input entry, in input order, whether that
		/// entry created a row or updated one.
		/// </summary>
		internal List<EditableOrderItem> InsertNewOrderRows(IEnumerable<EditableOrderItemCreatingData> orderItemData, OrderDraft order)
		{
			List<EditableOrderItem> editableOrderITems =new List<EditableOrderItem>();
			DatabaseContext.Current.Database.ExecuteWithinTransaction(delegate
			{
				foreach (EditableOrderItemCreatingData newOrderRow in orderItemData)
				{
					int? campaignInternalId = null;
					string campaignProductType = null;

					// A CampaignConditionProduct is checked first and gets the ConditionProduct
					// marker. Otherwise a CampaignProduct gets the CampaignProduct marker. Any
					// other product leaves both campaign values null.
					var campaignConditionProduct = (newOrderRow.Product as CampaignConditionProduct);
					if (campaignConditionProduct != null)
					{
						campaignInternalId = campaignConditionProduct.CampaignInternalId;
						campaignProductType = ConditionProduct;
					}
					else
					{
						CampaignProduct campaignProduct = (newOrderRow.Product as CampaignProduct);
						if (campaignProduct != null)
						{
							campaignInternalId = campaignProduct.CampaignInternalId;
							campaignProductType = CampaignProduct;
						}
					}

					// Only in quick-entry mode does the code look for an existing row of this
					// order with the same row type and product. In every other mode the lookup is
					// skipped and a new row is always inserted.
					int? orderRowInternalId = null;
					if (Configuration.OrderScreenMode == OrderScreenMode.QuickEntry)
						orderRowInternalId = DatabaseContext.Current.Database.ExecuteScalar<int?>(SelectOrderRowInternalIdStatement, true,
							new DbStringParameter(OrderInternalIdParameterName, order.TemporaryOrderInternalId, true),
							new DbIntParameter("ordrType", newOrderRow.Type == null ? (int?)null : newOrderRow.Type.CodelistItemInternalId),
							new DbIntParameter("prdId", newOrderRow.Product.ProductInternalId));

					// Inserts when no match was found or the order was created from a final order.
					// Example: in quick-entry mode, with product P already on row 3 under the same
					// type and an order not created from a final order, row 3 is updated to the
					// new quantity and no row is added.
					if (!orderRowInternalId.HasValue || order.IsCreatedFromFinal)
					{
						// Despite its name, this variable holds the new row id, which is passed as
						// both ordrId and ordrSeqno below.
						int orderInternalId = GetNextOrderRowId(order.TemporaryOrderInternalId);

						DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewOrderRowStatement, true,
							new DbStringParameter(OrderInternalIdParameterName, order.TemporaryOrderInternalId, true),
							new DbIntParameter("ordrId", orderInternalId),
							new DbIntParameter("ordrSeqno", orderInternalId),
							new DbIntParameter("ordrType", newOrderRow.Type == null ? (int?)null : newOrderRow.Type.CodelistItemInternalId),
							new DbIntParameter("reservedInteger", newOrderRow.IntegerReserved),
							new DbDecimalParameter("reservedDecimal", newOrderRow.DecimalReserved),
							new DbIntParameter("campaignId", campaignInternalId),
							new DbStringParameter("campaignProductType", campaignProductType, true),
							new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()),
							new DbIntParameter("customerId", order.Customer.CustomerInternalId),
							new DbIntParameter("prdId", newOrderRow.Product.ProductInternalId),
							new DbStringParameter("orderIntType", "Order", true));

						// A delivery schedule entry is written only when the input carries a
						// delivery date, and it uses the row's quantity.
						if (newOrderRow.DeliveryDate != null)
							InsertNewOrderItemDeliverySchedule(order.TemporaryOrderInternalId, orderInternalId,
								(DateTime)newOrderRow.DeliveryDate, newOrderRow.Quantity);
												
						EditableOrderItem newEditableOrderitem = new EditableOrderItem(order, orderInternalId, newOrderRow);
						editableOrderITems.Add(newEditableOrderitem);

						// Combo members are inserted before pricing, and the next call prices
						// combo products through UpdateComboProductBasePrice.
						if (newOrderRow.Product.IsComboProduct)
						{
							InsertTemporaryComboMembers(newEditableOrderitem, order);
						}

						SetBasePriceOrderItem(order, newOrderRow.Product, newEditableOrderitem);

						// A discount is saved here only for a manual discount definition that has
						// a non-null value; other discount modes are not written by this method.
						if (newOrderRow.DiscountDefinition != null)
						{
							if (newOrderRow.DiscountValue != null && newOrderRow.DiscountDefinition.Mode == DiscountMode.Manual)
							{
								ApplicableManualDiscount.SaveDiscountToDatabase(newOrderRow.DiscountValue, order,
									newEditableOrderitem.OrderItemInternalId, newOrderRow.DiscountDefinition.DiscountDefinitionInternalId);
							}
						}

						// Clears any validation state kept for this row id so the new row is
						// validated afresh.
						order.ValidationManager.ResetOrderItemValidation(newEditableOrderitem.OrderItemInternalId);
					}
					else
					{
						// Existing-row path: the product's combo member keys are loaded so that
						// each member's quantity is updated together with the parent row.
						IEnumerable<int> comboMemberProductIds = new List<int>();
						if (newOrderRow.Product != null)
						{	
							var allSubItems = newOrderRow.Product.GetComboProductMembers();
							allSubItems.LoadItems();
							comboMemberProductIds = allSubItems.GetPrimaryKeys();
						}
						UpdateOrderRowChangeQty(order.TemporaryOrderInternalId, orderRowInternalId.Value,
							comboMemberProductIds, newOrderRow.Quantity,
							newOrderRow.Package);

						// The existing row is wrapped by its id only, without the creating data.
						editableOrderITems.Add(new EditableOrderItem(order, orderRowInternalId.Value));
					}
				}
			});

			return editableOrderITems;
		}

		/// <summary>
		/// Deletes the row and then its delivery schedules, combo members, removed-manual-discount
		/// records and manual discounts, each keyed by order id and row id. These statements run
		/// one by one with no transaction opened here.
		/// </summary>
		internal void DeleteOrderRow(string orderInternalId, int orderRowInternalId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderRowStatement, true,
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
				new DbIntParameter("ordrId", orderRowInternalId));

			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteOrderItemAllDeliveryScheduleStatement, true,
					new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
					new DbIntParameter("orderItemId", orderRowInternalId));
			
			DatabaseContext.Current.Database.ExecuteNonQuery(@"
         delete from TemporaryOrderItemComboMember
         where OrderInternalId = @orderInternalId
           and OrderItemInternalId = @ordrId",
				 true,
				 new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
				 new DbIntParameter("ordrId", orderRowInternalId));

			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderRemovedManualDiscountOrderItemStatement, true,
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
				new DbIntParameter("ordrId", orderRowInternalId));

			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderManualDiscountsStatement, true,
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
				new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Sets the row quantity, then runs the combo-member statement once per member id. An empty
		/// sequence updates only the parent row.
		/// </summary>
		internal void UpdateOrderRowChangeQty(string orderInternalId, int orderRowInternalId,
			IEnumerable<int> comboMemberProductIds, decimal quantity,
			ProductPackage parentUnit)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowQuantityStatement, true,
				new DbDecimalParameter("Quantity", quantity),
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
				new DbIntParameter("ordrId", orderRowInternalId));

			foreach (int comboMemberProductId in comboMemberProductIds)
			{
				DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowComboMembersQuantityStatement, true,
						new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
						new DbIntParameter("ordrId", orderRowInternalId),
						new DbIntParameter("comboMemberId", comboMemberProductId));
			}
		}

		/// <summary>
		/// Writes the unit id, unit quantity and product id on the row, then updates each combo
		/// member's quantity with the same statement used for quantity changes.
		/// </summary>
		internal void UpdateOrderRowChangeUnit(string orderInternalId, int orderRowInternalId, int productInternalId, string unitId,
				int? unitIdQty, IEnumerable<int> comboMemberProductIds)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowUoMStatement, true,
				new DbStringParameter("UnitId", unitId, true),
				new DbIntParameter("UnitIdQty", unitIdQty),
				new DbIntParameter("ProductId", productInternalId),
				new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
				new DbIntParameter("ordrId", orderRowInternalId));

			foreach (int comboMemberProductId in comboMemberProductIds)
			{
				DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowComboMembersQuantityStatement, true,
						new DbStringParameter(OrderInternalIdParameterName, orderInternalId, true),
						new DbIntParameter("ordrId", orderRowInternalId),
						new DbIntParameter("comboMemberId", comboMemberProductId));
			}
		}
	}
}
