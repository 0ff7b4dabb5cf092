/*
 * Lazily builds the read-only rebate definitions of one product group, optionally in the context
 * of one booking sheet order. LoadItems must run first. It fetches the rebate keys through
 * BookingSheetRebateCollection and constructs one ReadOnlyRebateDefinition per key, each running
 * its own query. It then marks the collection loaded and returns the keys. Until then, Count and
 * index access throw InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   internal class ReadOnlyRebateDefinitionCollection : RebateDefinitionCollection
   {
      /// <summary>
      /// Null until the first LoadItems call; it is built once and reused on later calls.
      /// </summary>
      private List<ReadOnlyRebateDefinition> _allReadOnlyRebateDefinitions;
      private readonly BookingSheetOrder _bookingSheetOrder;
      private readonly BookingSheetProductGroup _bookingSheetProductGroup;
      /// <summary>
      /// Set only by LoadItems; Count and GetRebateDefinitionAtIntex check it before touching the
      /// list.
      /// </summary>
      private bool _isLoaded;

      internal ReadOnlyRebateDefinitionCollection(BookingSheetProductGroup bookingSheetProductGroup, BookingSheetOrder bookingSheetOrder)
      {
         _bookingSheetProductGroup = bookingSheetProductGroup;
         _bookingSheetOrder = bookingSheetOrder;
      }

      public override bool IsLoaded
      {
         get{ return _isLoaded; }
      }

      public override IEnumerable<int> LoadItems()
      {
         this.InitProductGroup();
         _isLoaded = true;
         // Ids come from the cached list, so repeated calls do not query the database again.
         return _allReadOnlyRebateDefinitions.Select(x => x.RebateInternalId);
      }

      public override int Count
      {
         get
         {
            if (!IsLoaded)
            {
               throw new InvalidOperationException();
            }
            return _allReadOnlyRebateDefinitions.Count;
         }
      }

      public override RebateDefinition GetRebateDefinitionAtIntex(int index)
      {
         if (!IsLoaded)
         {
            throw new InvalidOperationException();
         }
         return _allReadOnlyRebateDefinitions[index];
      }

      public override IEnumerator<RebateDefinition> GetEnumerator()
      {
         return _allReadOnlyRebateDefinitions.GetEnumerator();
      }

      private void InitProductGroup()
      {
         if (_allReadOnlyRebateDefinitions == null)
         {
            // A null order yields a null order id for both the key query and every definition
            // built from it.
            BookingSheetRebateCollection primaryKeysCollection = new BookingSheetRebateCollection(_bookingSheetProductGroup, _bookingSheetOrder?.BookingSheetOrderInternalId);
            _allReadOnlyRebateDefinitions =
               primaryKeysCollection.LoadItems().Select(pk => new ReadOnlyRebateDefinition(_bookingSheetProductGroup, pk, _bookingSheetOrder?.BookingSheetOrderInternalId))
                                    .ToList();
         }
      }
   }
}
