/*
 * Represents one brand node of a historical monitoring answer and reads its stored answers through
 * a brand repository, using the storage proxy handed in by the collection that built it. Each
 * answer read passes the brand's own internal id together with its brand hierarchy id. Child
 * brands come from a collection created on first access and limited to the direct sub-brands of
 * this brand within the same answer. The repository is also created on first use and then reused
 * by every call on this instance.
 */
using System;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class HistoricalMonitoringProductBrand : ProductBrand
   {
      /// <summary>
      /// Built on first use, so brand nodes that are only browsed never construct a repository.
      /// </summary>
      private readonly Lazy<MonitoringProductBrandRepository> _repository;
      /// <summary>
      /// Comes from the owning collection, which fetches a read-only proxy in LoadItems before it
      /// builds any item; every repository call on this brand goes through it.
      /// </summary>
      private readonly HistoricalMonitoringAnswerStorageProxy _monitoringAnswerStorageProxy;
      private readonly Lazy<HistoricalMonitoringProductBrandCollection> _monitoringProductBrandCollection;

      internal HistoricalMonitoringProductBrand(int productBrandInternalId, HistoricalMonitoringAnswer answer, HistoricalMonitoringAnswerStorageProxy storageProxy)
         : base(productBrandInternalId)
      {
         _repository = new Lazy<MonitoringProductBrandRepository>(() => new MonitoringProductBrandRepository());
         // Uses the collection constructor that takes a parent id, so the children are the brands
         // whose HIN_SuperID equals this brand's id and that also appear in the answer.
         _monitoringProductBrandCollection = new Lazy<HistoricalMonitoringProductBrandCollection>(() => new HistoricalMonitoringProductBrandCollection(answer, productBrandInternalId));
         _monitoringAnswerStorageProxy = storageProxy;
      }

      /// <summary>
      /// The first read builds the child collection, and later reads return that same instance.
      /// </summary>
      public HistoricalMonitoringProductBrandCollection MonitoringProductBrandChildren
      {
         get { return _monitoringProductBrandCollection.Value; }
      }

      public void SetAnswerFromDigitalMerchandising(ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
      {
         // The brand hierarchy id is passed along with the brand id because a brand node is keyed
         // by both values in the answer rows.
         _repository.Value.SetAnswerFromDigitalMerchandising(_monitoringAnswerStorageProxy, ProductBrandInternalId, BrandHierarchyInternalId, question, answer);
      }

      public decimal? GetAnswer(ShareOfShelfMonitoringCategoryQuestion question)
      {
         return _repository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductBrandInternalId, BrandHierarchyInternalId, question);
      }

      public int? GetAnswer(FacingsMonitoringQuestion question)
      {
         return _repository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductBrandInternalId, BrandHierarchyInternalId, question);
      }

      public decimal? GetAnswer(LinearSpaceMonitoringQuestion question)
      {
         return _repository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductBrandInternalId, BrandHierarchyInternalId, question);
      }

      /// <summary>
      /// The whole brand object is passed, so the repository can read whichever identifiers it
      /// needs for the count.
      /// </summary>
      public int GetProductCountOfSubtree()
      {
         return _repository.Value.GetProductCountOfSubtree(_monitoringAnswerStorageProxy, this);
      }
   }
}
