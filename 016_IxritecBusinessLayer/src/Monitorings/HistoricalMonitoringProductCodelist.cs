/*
 * Represents one codelist item of a historical monitoring answer, identified by codelist id and
 * item key. It reads and writes that item's answers through a codelist repository created on first
 * use and the storage proxy given at construction. Facings and linear space answers can be written
 * only while the monitoring answer is open for editing. The share-of-shelf write from digital
 * merchandising goes straight to the repository without that check.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Monitorings.Repository;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class HistoricalMonitoringProductCodelist : CodelistItem
   {
      private readonly Lazy<MonitoringProductCodelistRepository> _repository;
      private readonly HistoricalMonitoringAnswerStorageProxy _monitoringAnswerStorageProxy;

      internal HistoricalMonitoringProductCodelist(int clId, int clKey, HistoricalMonitoringAnswerStorageProxy monitoringAnswerStorageProxy)
         : base(clId, clKey)
      {
         _repository = new Lazy<MonitoringProductCodelistRepository>(() => new MonitoringProductCodelistRepository());
         _monitoringAnswerStorageProxy = monitoringAnswerStorageProxy;
      }

      /// <summary>
      /// Internal accessors expose the repository and proxy to other code in the assembly, so it
      /// works against the same storage as this item.
      /// </summary>
      internal MonitoringProductCodelistRepository MonitoringProductCodelistRepository
      {
         get { return _repository.Value; }
      }

      internal HistoricalMonitoringAnswerStorageProxy MonitoringAnswerStorageProxy
      {
         get { return _monitoringAnswerStorageProxy; }
      }

      public decimal? GetAnswer(ShareOfShelfMonitoringCategoryQuestion question)
      {
         // Reads pass the codelist id and item key separately, while writes and product counts
         // pass the item object itself.
         return _repository.Value.GetAnswer(_monitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question);
      }

      public int? GetAnswer(FacingsMonitoringQuestion question)
      {
         return _repository.Value.GetAnswer(_monitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question);
      }

      public decimal? GetAnswer(LinearSpaceMonitoringQuestion question)
      {
         return _repository.Value.GetAnswer(_monitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question);
      }

      public void SetAnswer(FacingsMonitoringQuestion question, int? answer)
      {
         // The edit check runs before the repository is touched, so nothing is written when the
         // answer is closed.
         CheckIsOpenEditMonitoringAnswer();
         _repository.Value.SetAnswer(_monitoringAnswerStorageProxy, this, question, answer);
      }

      public void SetAnswer(LinearSpaceMonitoringQuestion question, decimal? answer)
      {
         CheckIsOpenEditMonitoringAnswer();
         _repository.Value.SetAnswer(_monitoringAnswerStorageProxy, this, question, answer);
      }

      public void SetAnswerFromDigitalMerchandising(ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
      {
         // This write skips the edit-mode check, unlike SetAnswer.
         _repository.Value.SetAnswerFromDigitalMerchandising(_monitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question, answer);
      }

      public int GetProductCountOfSubtree()
      {
         // The whole item is passed, so the repository can use both of its identifiers.
         return _repository.Value.GetProductCountOfSubtree(_monitoringAnswerStorageProxy, this);
      }

      private void CheckIsOpenEditMonitoringAnswer()
      {
         // IsOpenEdit is read from the proxy's MonitoringAnswer at call time, so the result
         // follows the answer's current state rather than its state when this item was built.
         if (!_monitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
         {
            throw new InvalidOperationException("Monitoring answer is not in edit mode.");
         }
      }
   }
}
