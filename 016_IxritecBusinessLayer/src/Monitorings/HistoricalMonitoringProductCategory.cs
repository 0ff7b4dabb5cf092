/*
 * Represents one product category of a historical monitoring answer and exposes its answers,
 * answer sums, targets, target exception counts and product counts. Answers, sums and product
 * counts go through a category repository that is created on first use, together with the storage
 * proxy the collection supplied. Targets are asked of that proxy directly. Exception counts use
 * the answer repository, which is taken from the monitoring answer when the category is
 * constructed. Child categories are built on first access as a collection of the direct children
 * of this category.
 */
using System;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class HistoricalMonitoringProductCategory : ProductCategory
   {
      /// <summary>
      /// Created on first access, through the collection constructor that takes a parent id, so it
      /// holds only the direct child categories found in the same answer.
      /// </summary>
      private readonly Lazy<HistoricalMonitoringProductCategoryCollection> _monitoringProductCategoryCollection;
      private readonly Lazy<MonitoringProductCategoryRepository> _monitoringProductCategoryRepository;
      private readonly HistoricalMonitoringAnswerStorageProxy _monitoringAnswerStorageProxy;
      /// <summary>
      /// Fetched eagerly in the constructor, unlike the category repository, so building a category
      /// always calls GetMonitoringAnswerRepository on the answer.
      /// </summary>
      private readonly MonitoringAnswerRepository _monitoringAnswerRepository;

      internal HistoricalMonitoringProductCategory(int productCategoryInternalId, HistoricalMonitoringAnswer monitoringAnswer, HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy)
         : base(productCategoryInternalId)
      {
         _monitoringProductCategoryCollection = new Lazy<HistoricalMonitoringProductCategoryCollection>(() => new HistoricalMonitoringProductCategoryCollection(monitoringAnswer, productCategoryInternalId));
         _monitoringAnswerStorageProxy = monitoringAnswerStorageProxy;
         _monitoringProductCategoryRepository = new Lazy<MonitoringProductCategoryRepository>(() => new MonitoringProductCategoryRepository());
         _monitoringAnswerRepository = monitoringAnswer.GetMonitoringAnswerRepository();
      }

      public HistoricalMonitoringProductCategoryCollection MonitoringProductCategoryChildren
      {
         get { return _monitoringProductCategoryCollection.Value; }
      }

      /// <summary>
      /// Internal accessors let other code in the assembly reuse this category's repository and
      /// proxy rather than build new ones.
      /// </summary>
      internal MonitoringProductCategoryRepository MonitoringProductCategoryRepository
      {
         get { return _monitoringProductCategoryRepository.Value; }
      }

      internal HistoricalMonitoringAnswerStorageProxy MonitoringAnswerStorageProxy
      {
         get { return _monitoringAnswerStorageProxy; }
      }

      public void SetAnswerFromDigitalMerchandising(ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
      {
         // Nothing here checks edit mode before writing.
         _monitoringProductCategoryRepository.Value.SetAnswerFromDigitalMerchandising(_monitoringAnswerStorageProxy, ProductCategoryInternalId, question, answer);
      }

      public ShareOfShelfMonitoringTarget GetTarget(ShareOfShelfMonitoringCategoryQuestion question)
      {
         // The proxy receives the whole category object rather than its id.
         return _monitoringAnswerStorageProxy.GetShareOfShelfMonitoringTarget(this, question);
      }

      public OutOfStockMonitoringTarget GetTarget(OutOfStockMonitoringQuestion question)
      {
         return _monitoringAnswerStorageProxy.GetOutOfStockMonitoringTarget(this, question);
      }

      public DistributionMonitoringTarget GetTarget(DistributionMonitoringQuestion question)
      {
         return _monitoringAnswerStorageProxy.GetDistributionMonitoringTarget(this, question);
      }

      /// <summary>
      /// The question, the preferred answer type and the boolean value are all passed to
      /// GetBoolAnswerSum, and the result is null when the repository returns null.
      /// </summary>
      public int? GetAnswerSum(DistributionMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool answer)
      {
         return _monitoringProductCategoryRepository.Value.GetBoolAnswerSum(_monitoringAnswerStorageProxy, this, question, preferedMonitoringAnswerType, answer);
      }

      public int? GetAnswerSum(OutOfStockMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool answer)
      {
         return _monitoringProductCategoryRepository.Value.GetBoolAnswerSum(_monitoringAnswerStorageProxy, this, question, preferedMonitoringAnswerType, answer);
      }

      /// <summary>
      /// Numeric facings answers are summed through GetIntAnswerSum, which takes no boolean filter.
      /// </summary>
      public int? GetAnswerSum(FacingsMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType)
      { 
         return _monitoringProductCategoryRepository.Value.GetIntAnswerSum(_monitoringAnswerStorageProxy, this, question, preferedMonitoringAnswerType);
      }

      public decimal? GetAnswer(DistributionMonitoringQuestion question)
      {
         // Single answer reads pass only the category id, while sums and product counts pass the
         // category object.
         return _monitoringProductCategoryRepository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductCategoryInternalId, question);
      }

      public decimal? GetAnswer(OutOfStockMonitoringQuestion question)
      {
         return _monitoringProductCategoryRepository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductCategoryInternalId, question);
      }

      public int? GetAnswer(FacingsMonitoringQuestion question)
      {
         return _monitoringProductCategoryRepository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductCategoryInternalId, question);
      }

      public decimal? GetAnswer(LinearSpaceMonitoringQuestion question)
      {
         return _monitoringProductCategoryRepository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductCategoryInternalId, question);
      }

      public decimal? GetAnswer(ShareOfShelfMonitoringCategoryQuestion question)
      {
         return _monitoringProductCategoryRepository.Value.GetAnswer(_monitoringAnswerStorageProxy, ProductCategoryInternalId, question);
      }

      public int GetTargetExceptionCountOfSubtree(FacingsMonitoringQuestion question)
      {
         // Target exception counts come from the answer repository, keyed by the question and this
         // category's id, not from the category repository.
         return _monitoringAnswerRepository.GetTargetExceptionCount(question, ProductCategoryInternalId);
      }

      public int GetTargetExceptionCountOfSubtree(ShareOfShelfMonitoringCategoryQuestion monitoringCategoryQuestion)
      {
         return _monitoringAnswerRepository.GetTargetExceptionCount(monitoringCategoryQuestion, ProductCategoryInternalId);
      }

      public int GetTargetExceptionCountOfSubtree(OutOfStockMonitoringQuestion question)
      {
         return _monitoringAnswerRepository.GetTargetExceptionCount(question, ProductCategoryInternalId);
      }

      public int GetTargetExceptionCountOfSubtree(DistributionMonitoringQuestion question)
      {
         return _monitoringAnswerRepository.GetTargetExceptionCount(question, ProductCategoryInternalId);
      }

      public int GetProductCountOfSubtree()
      {
         return _monitoringProductCategoryRepository.Value.GetProductCountOfSubtree(_monitoringAnswerStorageProxy, this);
      }

      /// <summary>
      /// This overload passes isAnswered and the question, so the repository can count products by
      /// answered state for that question.
      /// </summary>
      public int GetProductCountOfSubtree(bool isAnswered, MonitoringQuestion monitoringQuestion)
      {
         return _monitoringProductCategoryRepository.Value.GetProductCountOfSubtree(_monitoringAnswerStorageProxy, this, isAnswered, monitoringQuestion);
      }
   }
}
