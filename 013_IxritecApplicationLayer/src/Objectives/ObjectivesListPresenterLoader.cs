/*
 * Shared loading routine for the objective list presenters. On the scheduler it calls the supplied
 * load function, wraps each business object with the supplied factory, and returns the wrappers in
 * a CollectionPresenter. The result is read only after the scheduled work has completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Objectives
{
    internal class ObjectivesListPresenterLoader<TBusinessObject, TApplicationObject>
        where TApplicationObject : class
    {
        public async Task<CollectionPresenter<TApplicationObject>> GetApplicationObjectCollectionAsync(
            System.Func<IEnumerable<TBusinessObject>> loadItemsFunc, 
            System.Func<TBusinessObject, TApplicationObject> createALObjectFunc,
            int count = -1)
        {
            CollectionPresenter<TApplicationObject> collectionPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var businessObjectCollection = loadItemsFunc();
                var applicationObjectCollection = new List<TApplicationObject>();
                int objectLoadedCount = 0;
                foreach (var businessObject in businessObjectCollection)
                {
                    // Only a positive count limits the result. The check comes before wrapping, so
                    // with count 2 over 5 items the loop breaks when objectLoadedCount reaches 2
                    // and no third wrapper is created.
                    if (count > 0 && objectLoadedCount >= count)
                    {
                        break;
                    }
                    applicationObjectCollection.Add(createALObjectFunc(businessObject));
                    objectLoadedCount++;
                }

                collectionPresenter = new CollectionPresenter<TApplicationObject>(applicationObjectCollection);
            });

            return collectionPresenter;
        }
    }
}
