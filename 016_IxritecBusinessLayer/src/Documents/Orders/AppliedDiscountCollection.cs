/*
 * Builds the list of applied discounts for one order item. It parses a newline-separated discount
 * text and, when combo members are requested, the discount text stored on each combo member row of
 * that item. The constructor only stores its inputs; nothing is read until LoadItems runs, and
 * each call rebuilds the list from scratch. AddDiscounts handles both sources: for an open-edit
 * draft it first swaps in the current pricing data's text, then hands each line to
 * AppliedDiscountFactory.Create and logs any line that fails. Index access, Count and enumeration
 * read whatever list LoadItems last built.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Linq;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Documents.Orders.Repository;

   /// <summary>
   /// <para>
   /// Holds a collection of applied discounts as found on any <see cref="Order"/>.
   /// </para>
   /// </summary>
   public class AppliedDiscountCollection : IEnumerable<AppliedDiscount>
   {
      /// <summary>
      /// Both statements alias their columns to DisDesc, ProductId and ComboItemId, so one reader
      /// loop serves drafts and stored orders. Rows come back in ascending combo member id, which
      /// sets the order in which combo discounts are appended.
      /// </summary>
      private const string EditableComboMemberDiscountsStatement =
      @"
         select TemporaryOrderItemComboMember.DiscountDesc as DisDesc,
                TemporaryOrderItemComboMember.ProductInternalId as ProductId,
                TemporaryOrderItemComboMember.OrderItemComboMemberInternalId as ComboItemId
           from TemporaryOrderItemComboMember
          where TemporaryOrderItemComboMember.OrderInternalId = @orderId
            and TemporaryOrderItemComboMember.OrderItemInternalId = @orderItemId
          order by TemporaryOrderItemComboMember.OrderItemComboMemberInternalId asc";

      private const string ReadOnlyComboMemberDiscountsStatement =
      @"
         select OrderRowComboMember.ORCM_DisDesc as DisDesc,
                OrderRowComboMember.PRD_ID as ProductId,
                OrderRowComboMember.ORCM_ID as ComboItemId
           from OrderRowComboMember
          where OrderRowComboMember.ORD_TID = @orderId
            and OrderRowComboMember.ORDR_ID = @orderItemId
          order by OrderRowComboMember.ORCM_ID asc";

      private readonly string                _rawAppliedDiscounts;
      private readonly Order                 _order;
      private readonly int?                  _productInternalId;
      private readonly int?                  _orderItemInternalId;
      private readonly bool                  _withComboMembers;
      /// <summary>
      /// Starts as an empty list, so enumeration and Count give nothing rather than failing before
      /// LoadItems is called.
      /// </summary>
      private List<AppliedDiscount>          _discounts = new List<AppliedDiscount>();

      internal AppliedDiscountCollection(string rawAppliedDiscounts,
                                         Order  order,
                                         int?   productInternalId,
                                         int?   orderItemInternalId,
                                         bool   withComboMembers)
      {
         _rawAppliedDiscounts = rawAppliedDiscounts;
         _order               = order;
         _productInternalId   = productInternalId;
         _orderItemInternalId = orderItemInternalId;
         _withComboMembers    = withComboMembers;
      }

      /// <summary>
      /// <para>
      /// Returns an <see cref="AppliedDiscount"/> found in the current <see cref="Order"/>
      /// at the provided index.
      /// </para>
      /// </summary>
      /// <param name="index">Index of the <see cref="AppliedDiscount"/> to be found.</param>
      /// <exception cref="InvalidOperationException">The <see cref="Order"/> is classified, see <see cref="Order.CanViewOrderContent"/></exception>
      /// <returns></returns>
      public AppliedDiscount GetAppliedDiscountAtIndex(int index)
      {
         if (_discounts == null)
            throw new InvalidOperationException();
         else
            return _discounts[index];
      }

      /// <summary>
      /// <para>
      /// Holds the internal Ids to all applied discounts found for the <see cref="Order"/>.
      /// </para>
      /// </summary>
      /// <exception cref="InvalidOperationException">The <see cref="Order"/> is classified, see <see cref="Order.CanViewOrderContent"/></exception>
      public IEnumerable<int> LoadItems()
      {
         // A fresh list is created on every call, so calling LoadItems twice does not duplicate
         // entries.
         _discounts = new List<AppliedDiscount>();

         // Item-level discounts go in first, with no combo member id; combo member discounts
         // follow them.
         AddDiscounts(_discounts, _rawAppliedDiscounts, _order, _productInternalId, _orderItemInternalId, null);

         if (_withComboMembers)
         {
            // A draft reads the temporary combo member table and any other order reads the stored
            // one. Both are filtered by the order's temporary id and this item's id.
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQuery(
               _order is OrderDraft
                  ? EditableComboMemberDiscountsStatement
                  : ReadOnlyComboMemberDiscountsStatement,
               true,
               new DbStringParameter("orderId", _order.TemporaryOrderInternalId),
               new DbIntParameter("orderItemId", _orderItemInternalId)))
            {
               foreach (var drRow in dataReader)
               {
                  var disDesc    = drRow.GetStringValue("DisDesc", false);
                  var productId  = drRow.GetIntValue("ProductId");
                  var comboItemId = drRow.GetIntValue("ComboItemId");

                  // Each combo row supplies its own text, product id and combo member id, while
                  // the order item id stays that of the parent item.
                  AddDiscounts(_discounts, disDesc, _order, productId, _orderItemInternalId, comboItemId);
               }
            }
         }

         // The id projection is deferred, so ids are read from the list built by this call only
         // when the caller enumerates the result.
         return _discounts.Select(x => { return x.AppliedDiscountInternalId; } );
      }

      public int Count()
      {
         if (_discounts == null)
            throw new InvalidOperationException();
         else
            return _discounts.Count();
      }

      public IEnumerator<AppliedDiscount> GetEnumerator()
      {
         return _discounts.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      private void AddDiscounts(List<AppliedDiscount> discounts,
                                string rawAppliedDiscounts,
                                Order order,
                                int? productInternalId,
                                int? orderItemInternalId,
                                int?  comboMemberItemInternalId)
      {
         // Only an open-edit draft with both a product id and an order item id takes its text from
         // the pricing repository. If that lookup returns null, the passed text is kept.
         if (order is OrderDraft &&
             ((OrderDraft)order).OpenEdit &&
             productInternalId.HasValue &&
             orderItemInternalId.HasValue)
         {
            OrderItemPricingData orderItemPricingData = ((OrderDraft)order).CommonPricingRepository.GetActualOrderItemPricingData(orderItemInternalId.Value, comboMemberItemInternalId);
            rawAppliedDiscounts = orderItemPricingData != null ? orderItemPricingData.DisDesc : rawAppliedDiscounts;
         }
         if (!string.IsNullOrWhiteSpace(rawAppliedDiscounts))
         {
            // Lines are split on '\n' only. Blank or whitespace-only lines are skipped, and a null
            // or whitespace text adds nothing.
            var splits = rawAppliedDiscounts.Split('\n');

            foreach (var split in splits)
            {
               try
               {
                  if (!string.IsNullOrWhiteSpace(split))
                     discounts.Add(AppliedDiscountFactory.Create(split, order, orderItemInternalId, productInternalId, comboMemberItemInternalId));
               }
               catch (Exception e)
               {
                  // A line that fails to parse is logged with its full exception text and skipped,
                  // so the remaining lines are still added.
                  BusinessLayerStateInternal.Instance.Log(e.ToString());
               }
            }
         }
      }
   }
}
