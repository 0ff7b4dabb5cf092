/*
 * Exposes a sequence together with a count that is fixed when the object is built, and hands
 * enumeration straight to the source. The List constructor reads Count once, so items added to the
 * list later are enumerated but not counted. The second constructor takes the caller's count
 * without checking it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Core.Presenters
{
   public class CollectionPresenter<T> : IEnumerable<T>
      where T : class
   {
      private readonly IEnumerable<T> _sourceCollection;
      private readonly int _count;

      public CollectionPresenter(List<T> sourceCollection)
      {
         _sourceCollection = sourceCollection;
         _count = sourceCollection.Count;
      }

      public CollectionPresenter(IEnumerable<T> sourceCollection, int count)
      {
         _sourceCollection = sourceCollection;
         _count = count;
      }

      public int Count
      {
         get { return _count; }
      }

      public IEnumerator<T> GetEnumerator()
      {
         return _sourceCollection.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
