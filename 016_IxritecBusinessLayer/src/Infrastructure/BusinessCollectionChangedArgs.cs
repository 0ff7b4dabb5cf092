/*
 * Carries a standard collection-change notification together with a nullable item count, both set
 * in the constructor and read-only from outside.
 */
using System.Collections.Specialized;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class BusinessCollectionChangedArgs
    {
        public BusinessCollectionChangedArgs(NotifyCollectionChangedEventArgs collectionChangedEventArgs, int? count)
        {
            this.CollectionChangedEventArgs = collectionChangedEventArgs;
            this.Count = count;
        }

        public NotifyCollectionChangedEventArgs CollectionChangedEventArgs { get; private set; }

        public int? Count { get; private set; }
    }
}
