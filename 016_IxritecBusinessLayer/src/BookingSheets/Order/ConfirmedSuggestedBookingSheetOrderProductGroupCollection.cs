/*
 * Builds the product groups of an editable booking sheet order and exposes a filtered view of
 * them. The first LoadItems call fills a cached full list through InitProductGroup. That list
 * comes from a suggested product group collection limited to products whose budget fits the
 * order's customer, user and sales team, with each key wrapped with the order. Each LoadItems call
 * then replaces the current view, which Count, the lookups and enumeration read. Count and the
 * getters throw InvalidOperationException before any LoadItems call, and the Filled and All
 * properties read the cached list, which is only set by LoadItems.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;


namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   public class ConfirmedSuggestedBookingSheetOrderProductGroupCollection : IEnumerable<ConfirmedSuggestedBookingSheetOrderProductGroup>
   {
      /// <summary>
      /// Order that supplies the definition, customer, user and sales team for the budget
      /// restriction, and that is handed to every wrapped product group.
      /// </summary>
      private readonly EditableBookingSheetOrder _bookingSheetOrder;
      /// <summary>
      /// Current view: an empty list until the first LoadItems call, then whatever subset the last
      /// call selected.
      /// </summary>
      private List<ConfirmedSuggestedBookingSheetOrderProductGroup> _productGroups;
      /// <summary>
      /// Full cached set: null until InitProductGroup runs, then kept for the object's lifetime, so
      /// later LoadItems calls only filter again and never query again.
      /// </summary>
      private List<ConfirmedSuggestedBookingSheetOrderProductGroup> _allProductGroups;

      internal ConfirmedSuggestedBookingSheetOrderProductGroupCollection(EditableBookingSheetOrder bookingSheetOrder)
      {
         _productGroups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();
         _bookingSheetOrder = bookingSheetOrder;
      }

      /// <summary>
      /// Each of these properties returns a new list, so a caller changing the result does not
      /// change the cached set.
      /// </summary>
      internal IEnumerable<ConfirmedSuggestedBookingSheetOrderProductGroup> FilledSuggestedProductGroups
      {
         get
         {
            return _allProductGroups.Where(x => x.SumSuggestedQty.HasValue).ToList();
         }
      }

      internal IEnumerable<ConfirmedSuggestedBookingSheetOrderProductGroup> FilledConfirmedProductGroups
      {
         get
         {
            return _allProductGroups.Where(x => x.SumConfirmedQty.HasValue).ToList();
         }
      }

      /// <summary>
      /// Same predicate as FilledProductGroups: a group counts as filled when either its suggested
      /// or its confirmed sum has a value.
      /// </summary>
      internal IEnumerable<ConfirmedSuggestedBookingSheetOrderProductGroup> FilledProducts
      {
         get
         {
            return _allProductGroups.Where(x => x.SumConfirmedQty.HasValue || x.SumSuggestedQty.HasValue).ToList();
         }
      }

      internal bool IsLoaded
      {
         get;
         private set;
      }

      internal List<ConfirmedSuggestedBookingSheetOrderProductGroup> FilledProductGroups
      {
         get
         {
            return _allProductGroups.Where(x => x.SumConfirmedQty.HasValue || x.SumSuggestedQty.HasValue).ToList();
         }
      }

      /// <summary>
      /// Returns a copy of the whole cached set, ignoring any filter applied by LoadItems.
      /// </summary>
      internal List<ConfirmedSuggestedBookingSheetOrderProductGroup> AllProductGroups
      {
         get
         {
            return _allProductGroups.ToList();
         }
      }

      /// <summary>
      /// Unfiltered load: the view becomes a copy of all groups, and their ids are returned in the
      /// cached order.
      /// </summary>
      public IEnumerable<int> LoadItems()
      {
         InitProductGroup();
         _productGroups = _allProductGroups.ToList();
         IsLoaded = true;
         return _productGroups.Select(x => x.ProductGroupInternalId);
      }

      public IEnumerable<int> LoadItems(BookingSheetOrderProductGroupCollectionFilterBuilder filterBuilder)
      {
         InitProductGroup();

         // Filled is checked before NonFilled, so when a builder sets both flags, only the filled
         // filter applies.
         if (filterBuilder.FilledBookingSheetProductGroupsOnly)
         {
            if (filterBuilder.FilteredProductsOnly.HasValue)
            {
               // Only Suggested and Confirmed are handled here; any other value leaves the view as
               // it was before this call.
               switch (filterBuilder.FilteredProductsOnly.Value)
               {
                  case FilteredBookingSheetOrderProductsOnly.Suggested:
                     _productGroups = _allProductGroups.Where(x => x.SumSuggestedQty.HasValue).ToList();
                     break;
                  case FilteredBookingSheetOrderProductsOnly.Confirmed:
                     _productGroups = _allProductGroups.Where(x => x.SumConfirmedQty.HasValue).ToList();
                     break;
               }
            }
            else
            {
               // Without a product type, filled means confirmed only: a group with a suggested sum
               // of 5 and no confirmed sum is left out.
               _productGroups = _allProductGroups.Where(x => x.SumConfirmedQty.HasValue).ToList();
            }
         }
         else if (filterBuilder.NonFilledBookingSheetProductGroupsOnly)
         {
            if (filterBuilder.FilteredProductsOnly.HasValue)
            {
               switch (filterBuilder.FilteredProductsOnly.Value)
               {
                  case FilteredBookingSheetOrderProductsOnly.Suggested:
                     _productGroups = _allProductGroups.Where(x => !x.SumSuggestedQty.HasValue).ToList();
                     break;
                  case FilteredBookingSheetOrderProductsOnly.Confirmed:
                     _productGroups = _allProductGroups.Where(x => !x.SumConfirmedQty.HasValue).ToList();
                     break;
               }
            }
            else
            {
               // Without a product type, the non-filled default asks the group whether it contains
               // any non-filled confirmed products, rather than testing its confirmed sum.
               _productGroups = _allProductGroups.Where(x => x.ContainsNonFilledConfirmedProducts).ToList();
            }
         }
         else
         {
            // With neither flag set, the view shares the cached list itself rather than taking a
            // copy.
            _productGroups = _allProductGroups;
         }
         
         IsLoaded = true;
         return _productGroups.Select(x => x.ProductGroupInternalId);
      }

      public int Count()
      {
         if (!IsLoaded)
         {
            throw new System.InvalidOperationException();
         }

         return _productGroups.Count;
      }

      public ConfirmedSuggestedBookingSheetOrderProductGroup GetConfirmedSuggestedBookingSheetOrderProductGroup(int productGroupInternalId)
      {
         if (!IsLoaded)
         {
            throw new System.InvalidOperationException();
         }

         // Searches only the current view, so an id that was filtered out returns null even though
         // the group exists in the cached set.
         return _productGroups.FirstOrDefault(x => x.ProductGroupInternalId == productGroupInternalId);
      }

      public ConfirmedSuggestedBookingSheetOrderProductGroup GetConfirmedSuggestedBookingSheetOrderProductGroupAtIndex(int index)
      {
         if (!IsLoaded)
         {
            throw new System.InvalidOperationException();
         }

         // Indexes the current view; an index outside 0 to Count() - 1 throws
         // ArgumentOutOfRangeException.
         return _productGroups[index];
      }

      #region IEnumerable Members

      /// <summary>
      /// Unlike Count and the getters, enumeration does not check IsLoaded, so before any LoadItems
      /// call it yields nothing.
      /// </summary>
      public IEnumerator<ConfirmedSuggestedBookingSheetOrderProductGroup> GetEnumerator()
      {
         return _productGroups.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      #endregion
      
      private void InitProductGroup()
      {
         if (_allProductGroups == null)
         {
            var suggestedBookingSheetProductGroupCollection = new SuggestedBookingSheetProductGroupCollection(_bookingSheetOrder.BookingSheetDefinition);
            // The budget restriction has to be set before LoadItems on the suggested collection,
            // so that the keys it returns are already limited to correctly budgeted products.
            suggestedBookingSheetProductGroupCollection.SetOnlyProductsWithCorrectBudget(_bookingSheetOrder.Customer, _bookingSheetOrder.User, _bookingSheetOrder.BookingSheetDefinition.SalesTeam);
            _allProductGroups = suggestedBookingSheetProductGroupCollection.LoadItems().Select(pk => new ConfirmedSuggestedBookingSheetOrderProductGroup(pk, _bookingSheetOrder)).ToList();
         }
      }
   }
}
