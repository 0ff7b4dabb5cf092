/*
 * Abstract contract for a loadable list of rebate definitions that exposes load state, count and
 * index access; the non-generic enumerator forwards to the typed one so both interfaces work.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public abstract class RebateDefinitionCollection : IEnumerable<RebateDefinition>
   {
      public abstract IEnumerator<RebateDefinition> GetEnumerator();
      public abstract IEnumerable<int> LoadItems();
      public abstract int Count { get; }
      public abstract bool IsLoaded { get; }
      public abstract RebateDefinition GetRebateDefinitionAtIntex(int index);

      IEnumerator IEnumerable.GetEnumerator()
      {
         return this.GetEnumerator();
      }
   }
}
