/*
 * Saves edits to a temporary order and its rows, running one parameterized statement per change,
 * keyed by the order internal id and, for rows, the row id. UpdateOrderPricingData is the batch
 * path. Inside one transaction delegate it writes each item's totals, refreshes that item's manual
 * discounts through InitManualDiscounts, and then writes the order totals. The other methods each
 * update one field. Most turn an object argument into a nullable key, where null clears the
 * column. Customer setters store a key only for a registered Customer, and the payer setter also
 * drops a temporary one-time payer.
 */
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
	internal partial class OrderTemporaryRepository
	{
		/// <summary>
		/// Writes are ordered: all item rows first, then the order header, all in one
		/// ExecuteWithinTransaction call. A null orderPricingData updates only the items. An empty
		/// items sequence updates only the header. Item values are sent as they are, and no totals
		/// are recomputed here.
		/// </summary>
		internal void UpdateOrderPricingData(OrderPricingData orderPricingData, IEnumerable<OrderItemPricingData> items)
		{
			DatabaseContext.Current.Database.ExecuteWithinTransaction(delegate
			{
				foreach (OrderItemPricingData itemPricingData in items)
				{
					// A combo member row needs its own statement with the extra comboMemberId key.
					// Any other item is matched by order id and row id only. Both branches send
					// the same thirteen value parameters.
					if (itemPricingData.OrderRowComboMemberInternalId != null)
					{
						// disDesc is the only string in this set passed with trim: false, so the
						// discount description reaches the database without trimming.
						DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDocumentItemComboMembersTotalsStatement, true, new DbDecimalParameter("VAT", itemPricingData.VatSum), new DbDecimalParameter("VAT2", itemPricingData.Vat2Sum), new DbDecimalParameter("VAT3", itemPricingData.Vat3Sum), new DbDecimalParameter("ValueWithoutVAT", itemPricingData.ValueWithoutVat), new DbDecimalParameter("ValueWithoutDiscountsAndVAT", itemPricingData.ValueWithoutDiscountsAndVat), new DbDecimalParameter("InitialValue", itemPricingData.InitialValueWithoutVAT), new DbStringParameter("disDesc", itemPricingData.DisDesc, trim: false), new DbDecimalParameter("subtotal1", itemPricingData.Subtotal1), new DbDecimalParameter("subtotal2", itemPricingData.Subtotal2), new DbDecimalParameter("subtotal3", itemPricingData.Subtotal3), new DbDecimalParameter("subtotal4", itemPricingData.Subtotal4), new DbDecimalParameter("subtotal5", itemPricingData.Subtotal5), new DbStringParameter("orderInternalId", itemPricingData.OrderInternalId), new DbIntParameter("ordrId", itemPricingData.OrderRowInternalId), new DbIntParameter("comboMemberId", itemPricingData.OrderRowComboMemberInternalId));
					}
					else
					{
						DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDocumentItemTotalsStatement, true, new DbDecimalParameter("VAT", itemPricingData.VatSum), new DbDecimalParameter("VAT2", itemPricingData.Vat2Sum), new DbDecimalParameter("VAT3", itemPricingData.Vat3Sum), new DbDecimalParameter("ValueWithoutVAT", itemPricingData.ValueWithoutVat), new DbDecimalParameter("ValueWithoutDiscountsAndVAT", itemPricingData.ValueWithoutDiscountsAndVat), new DbDecimalParameter("InitialValue", itemPricingData.InitialValueWithoutVAT), new DbStringParameter("disDesc", itemPricingData.DisDesc, trim: false), new DbDecimalParameter("subtotal1", itemPricingData.Subtotal1), new DbDecimalParameter("subtotal2", itemPricingData.Subtotal2), new DbDecimalParameter("subtotal3", itemPricingData.Subtotal3), new DbDecimalParameter("subtotal4", itemPricingData.Subtotal4), new DbDecimalParameter("subtotal5", itemPricingData.Subtotal5), new DbStringParameter("orderInternalId", itemPricingData.OrderInternalId), new DbIntParameter("ordrId", itemPricingData.OrderRowInternalId));
					}
					// When AvailableManualDiscounts is null, the row's manual discounts are left
					// unchanged. An empty collection still reaches InitManualDiscounts and takes
					// its empty-list branch.
					if (itemPricingData.AvailableManualDiscounts != null)
					{
						// Only the DiscountInternalId of each available discount is passed on. For
						// example, discounts with ids 3 and 7 become the list [3, 7].
						InitManualDiscounts(itemPricingData.OrderInternalId, itemPricingData.OrderRowInternalId, itemPricingData.AvailableManualDiscounts.Select((Discount x) => x.DiscountInternalId).ToList());
					}
				}
				if (orderPricingData != null)
				{
					DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderTotalValueStatement, true, new DbDecimalParameter("totalValueWithoutVAT", orderPricingData.TotalValueWithoutVat), new DbDecimalParameter("totalValue", orderPricingData.TotalValue), new DbDecimalParameter("totalValueWithoutDiscountsAndVAT", orderPricingData.TotalValueWithoutDiscountsAndVat), new DbDecimalParameter("roundTotalValue", orderPricingData.RoundTotalValue), new DbStringParameter("orderInternalId", orderPricingData.OrderInternalId));
				}
			});
		}

		/// <summary>
		/// Brings a row's manual discount records in line with the given id list, and requires a
		/// non-null list because Any() is called on it. The ids are spliced into each statement as
		/// text by replacing the macro placeholder, while the order and item ids stay bound
		/// parameters.
		/// </summary>
		internal void InitManualDiscounts(string orderInternalId, int? orderRowInternalId, List<int> manualDiscounts)
		{
			// With ids [3, 7], the placeholder in each of the four statements becomes "3,7". They
			// run in a fixed order: insert init, delete init, insert not-init, delete not-init.
			if (manualDiscounts.Any())
			{
				DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewInitManualDiscountStatement.Replace(MacroInitManualDiscounts, string.Join(",", manualDiscounts)), true, new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("orderItemInternalId", orderRowInternalId));
				DatabaseContext.Current.Database.ExecuteNonQuery(DeleteInitManualDiscountsStatement.Replace(MacroInitManualDiscounts, string.Join(",", manualDiscounts)), true, new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("orderItemInternalId", orderRowInternalId));
				DatabaseContext.Current.Database.ExecuteNonQuery(InsertNotInitManualDiscountsStatement.Replace(MacroInitManualDiscounts, string.Join(",", manualDiscounts)), true, new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("orderItemInternalId", orderRowInternalId));
				DatabaseContext.Current.Database.ExecuteNonQuery(DeleteNotInitManualDiscountStatement.Replace(MacroInitManualDiscounts, string.Join(",", manualDiscounts)), true, new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("orderItemInternalId", orderRowInternalId));
			}
			else
			{
				// For an empty list, the placeholder receives the literal -1 instead of a joined
				// list. After that, the row's temporary manual discounts are deleted. That
				// statement binds the row id as ordrId, not as orderItemInternalId.
				DatabaseContext.Current.Database.ExecuteNonQuery(InsertNotInitManualDiscountsStatement.Replace(MacroInitManualDiscounts, "-1"), true, new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("orderItemInternalId", orderRowInternalId));
				DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryOrderManualDiscountsStatement, true, new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
			}
		}

		/// <summary>
		/// A null reason writes a null key, which clears the row's change reason. Otherwise it
		/// stores the item's CodelistItemInternalId.
		/// </summary>
		internal void UpdateOrderRowChangeReason(string orderInternalId, int orderRowInternalId, CodelistItem changeReasonValue)
		{
			int? value = null;
			if (changeReasonValue != null)
			{
				value = changeReasonValue.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowChangeReasonValueStatement, true, new DbIntParameter("changeReasonCodelistKey", value), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Picks the reason codelist from the quantity change status, writes the codelist id and a
		/// default reason key to the row, and returns the default it chose. A status other than
		/// Increase, Decrease or Rejected leaves both the codelist and the default null, so both
		/// columns are written as null and null is returned.
		/// </summary>
		internal CodelistItem UpdateOrderRowChangeReasonType(string orderInternalId, int orderRowInternalId, SalesTeam salesTeam, OrderRowQtyChangeStatus status, CodelistItem itemChangeReasonValue)
		{
			int? value = null;
			CodelistItem defaultChangeReason = null;
			CodelistItemCollection changeReasonsCodelist = null;
			switch (status)
			{
			case OrderRowQtyChangeStatus.Increase:
				value = (int)CodelistItemId.OrderRowIncreaseReason;
				changeReasonsCodelist = new CodelistItemCollection(CodelistItemId.OrderRowIncreaseReason, salesTeam);
				break;
			case OrderRowQtyChangeStatus.Decrease:
				value = (int)CodelistItemId.OrderRowDecreaseReason;
				changeReasonsCodelist = new CodelistItemCollection(CodelistItemId.OrderRowDecreaseReason, salesTeam);
				break;
			case OrderRowQtyChangeStatus.Rejected:
				value = (int)CodelistItemId.OrderRowRejectionReason;
				changeReasonsCodelist = new CodelistItemCollection(CodelistItemId.OrderRowRejectionReason, salesTeam);
				break;
			}
			// The row's current reason is kept only if it belongs to the codelist chosen above.
			// For example, a Decrease reason on a row whose quantity now increases fails this test
			// and falls through to the single-item rule.
			if (itemChangeReasonValue != null && itemChangeReasonValue.CodelistInternalId == value)
			{
				defaultChangeReason = itemChangeReasonValue;
			}
			else if (changeReasonsCodelist != null && changeReasonsCodelist.LoadItems().Count() == 1)
			{
				// A codelist for the sales team with exactly one item makes that item the default.
				// With zero items, or two or more, no default is chosen and the key is written as
				// null.
				defaultChangeReason = changeReasonsCodelist.First();
			}
			// The codelist id and its key are set in one statement, so a status change never
			// leaves a reason key paired with the wrong codelist id.
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowChangeReasonTypeStatement, true, new DbIntParameter("changeReasonCodelistId", value), new DbIntParameter("changeReasonCodelistKey", defaultChangeReason?.CodelistItemInternalId), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
			return defaultChangeReason;
		}

		/// <summary>
		/// A null value clears row codelist field 1, and any other value stores its
		/// CodelistItemInternalId. The row is matched by order id and row id.
		/// </summary>
		internal void UpdateOrderRowCodelist1(string orderInternalId, int orderRowInternalId, CodelistItem codelist1Value)
		{
			int? value = null;
			if (codelist1Value != null)
			{
				value = codelist1Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowCodelist1Statement, true, new DbIntParameter("Codelist1Value", value), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Same null-clears rule as field 1, applied to row codelist field 2 with its own statement
		/// and Codelist2Value parameter.
		/// </summary>
		internal void UpdateOrderRowCodelist2(string orderInternalId, int orderRowInternalId, CodelistItem codelist2Value)
		{
			int? value = null;
			if (codelist2Value != null)
			{
				value = codelist2Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowCodelist2Statement, true, new DbIntParameter("Codelist2Value", value), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Row codelist field 3, handled the same way with the Codelist3Value parameter.
		/// </summary>
		internal void UpdateOrderRowCodelist3(string orderInternalId, int orderRowInternalId, CodelistItem codelist3Value)
		{
			int? value = null;
			if (codelist3Value != null)
			{
				value = codelist3Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowCodelist3Statement, true, new DbIntParameter("Codelist3Value", value), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Row codelist field 4, handled the same way with the Codelist4Value parameter.
		/// </summary>
		internal void UpdateOrderRowCodelist4(string orderInternalId, int orderRowInternalId, CodelistItem codelist4Value)
		{
			int? value = null;
			if (codelist4Value != null)
			{
				value = codelist4Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowCodelist4Statement, true, new DbIntParameter("Codelist4Value", value), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Row codelist field 5, handled the same way with the Codelist5Value parameter.
		/// </summary>
		internal void UpdateOrderRowCodelist5(string orderInternalId, int orderRowInternalId, CodelistItem codelist5Value)
		{
			int? value = null;
			if (codelist5Value != null)
			{
				value = codelist5Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowCodelist5Statement, true, new DbIntParameter("Codelist5Value", value), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Row codelist field 6, handled the same way with the Codelist6Value parameter.
		/// </summary>
		internal void UpdateOrderRowCodelist6(string orderInternalId, int orderRowInternalId, CodelistItem codelist6Value)
		{
			int? value = null;
			if (codelist6Value != null)
			{
				value = codelist6Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowCodelist6Statement, true, new DbIntParameter("Codelist6Value", value), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Three overloads share this name, and the argument type picks which reserved column is
		/// written: string, int? or decimal?. A bare null literal fits all three and does not
		/// compile, so callers pass a typed value or a cast null.
		/// </summary>
		internal void UpdateOrderRowReserveds(string orderInternalId, int orderRowInternalId, string textField)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowTextFieldStatement, true, new DbStringParameter("TextField", textField), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Writes the reserved integer column. A null int? stores null.
		/// </summary>
		internal void UpdateOrderRowReserveds(string orderInternalId, int orderRowInternalId, int? integerField)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowIntegerFieldStatement, true, new DbIntParameter("IntegerField", integerField), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// Writes the reserved decimal column. A null decimal? stores null.
		/// </summary>
		internal void UpdateOrderRowReserveds(string orderInternalId, int orderRowInternalId, decimal? decimalField)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowDecimalFieldStatement, true, new DbDecimalParameter("DecimalField", decimalField), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// The note is stored exactly as passed, including null, with the default DbStringParameter
		/// handling.
		/// </summary>
		internal void UpdateOrderRowNote(string orderInternalId, int orderRowInternalId, string note)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderRowNoteStatement, true, new DbStringParameter("Note", note), new DbStringParameter("orderInternalId", orderInternalId), new DbIntParameter("ordrId", orderRowInternalId));
		}

		/// <summary>
		/// A key is stored only when the bill-to has Type Customer. A null bill-to, or any other
		/// info type, writes null. The cast requires every info reporting Type Customer to be a
		/// Customer object, or it throws an InvalidCastException.
		/// </summary>
		internal void UpdateOrderBillTo(string orderInternalId, ICustomerInfo billTo)
		{
			int? value = null;
			if (billTo != null && billTo.Type == CustomerInfoType.Customer)
			{
				Customer customer = (Customer)billTo;
				value = customer.CustomerInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderBillToStatement, true, new DbIntParameter("billTo", value), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// Ship-to follows the bill-to rule: only a Customer-typed info gives a key, anything else
		/// clears the column. Unlike the payer setter, it removes no one-time record.
		/// </summary>
		internal void UpdateOrderShipTo(string orderInternalId, ICustomerInfo shipTo)
		{
			int? value = null;
			if (shipTo != null && shipTo.Type == CustomerInfoType.Customer)
			{
				Customer customer = (Customer)shipTo;
				value = customer.CustomerInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderShipToStatement, true, new DbIntParameter("shipTo", value), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// Payer follows the same Customer-only rule. Choosing a registered customer also removes
		/// any temporary one-time payer record for the order.
		/// </summary>
		internal void UpdateOrderPayer(string orderInternalId, ICustomerInfo payer)
		{
			int? value = null;
			if (payer != null && payer.Type == CustomerInfoType.Customer)
			{
				Customer customer = (Customer)payer;
				value = customer.CustomerInternalId;
				// The one-time payer is removed before the payer key is written, and only on the
				// Customer branch. A null or non-Customer payer writes null and leaves any
				// one-time payer record in place.
				RemoveTemporaryOneTimeCustomer(orderInternalId, OrderCustomerInfoType.Payer);
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderPayerStatement, true, new DbIntParameter("payer", value), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// The wholesaler is typed as Customer, so there is no type check. Null clears the column,
		/// and otherwise its CustomerInternalId is stored.
		/// </summary>
		internal void UpdateOrderWholesaler(string orderInternalId, Customer wholesaler)
		{
			int? value = null;
			if (wholesaler != null)
			{
				value = wholesaler.CustomerInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderWholesalerStatement, true, new DbIntParameter("wholesaler", value), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// Stores the PaymentTermInternalId as ptId, or null when no payment term is given, which
		/// clears the order's payment term.
		/// </summary>
		internal void UpdateOrderPaymentTerm(string orderInternalId, PaymentTerm paymentTerm)
		{
			int? value = null;
			if (paymentTerm != null)
			{
				value = paymentTerm.PaymentTermInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderPaymentTermStatement, true, new DbIntParameter("ptId", value), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// A null date is bound as a null date parameter and clears the delivery date.
		/// </summary>
		internal void UpdateOrderDeliveryDate(string orderInternalId, System.DateTime? deliveryDate)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderDeliveryDateStatement, true, new DbDateParameter("deliveryDate", deliveryDate), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// The remark text is written as given, including null, to the order header row matched by
		/// orderInternalId.
		/// </summary>
		internal void UpdateOrderDeliveryRemark(string orderInternalId, string deliveryRemark)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderDeliveryRemarkStatement, true, new DbStringParameter("deliveryRemark", deliveryRemark), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// Order-level codelist 1 is keyed only by order id, unlike the row variants. A null value
		/// clears the column.
		/// </summary>
		internal void UpdateOrderCodelist1(string orderInternalId, CodelistItem codelist1Value)
		{
			int? value = null;
			if (codelist1Value != null)
			{
				value = codelist1Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderCodelist1Statement, true, new DbIntParameter("Codelist1Value", value), new DbStringParameter("orderInternalId", orderInternalId));
		}

		/// <summary>
		/// Order-level codelist 2 follows the same rule with the Codelist2Value parameter.
		/// </summary>
		internal void UpdateOrderCodelist2(string orderInternalId, CodelistItem codelist2Value)
		{
			int? value = null;
			if (codelist2Value != null)
			{
				value = codelist2Value.CodelistItemInternalId;
			}
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateOrderCodelist2Statement, true, new DbIntParameter("Codelist2Value", value), new DbStringParameter("orderInternalId", orderInternalId));
		}
	}
}
