/*
 * Presents a sales-folder assignment as an activity step whose description, validity date and
 * document all come from one SalesFolderFileDocument, built on first use and cached in a field.
 * The getters and DownloadDocumentAsync all call LoadSalesFolderDocumentAsync first.
 * DownloadDocumentAsync lets one download run at a time through a one-slot semaphore. It
 * subscribes to the document's finish and cancel events, which the handlers turn into a result
 * through a TaskCompletionSource, and returns Error if nothing arrives within the timeout.
 * Disposal releases the cached document if one was built.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.SalesFolder.Data;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.Activities
{
  [PublicAPI]
  public class ActivityStepRelatedToSalesFolderFile : ActivityStepRelatedToObject
  {
    /// <summary>
    /// Download timeout in milliseconds: 60000 ms is the 60 seconds passed to Task.Delay when
    /// racing the download.
    /// </summary>
    private const int DownloadTimeout = 60000;
    private readonly ActivityStepAssignmentOfTypeSalesFolder _activityStepAssignmentOfTypeSalesFolder;
    private SalesFolderFileDocument _salesFolderFileDocument;
    /// <summary>
    /// Set again at the start of each download and completed by whichever comes first: the update
    /// events or the timeout branch.
    /// </summary>
    private TaskCompletionSource<SalesFolderFileDocumentDownloadResult> _downloadTaskCompletionSource;
    /// <summary>
    /// An initial count of 1 lets only one DownloadDocumentAsync body run at a time; later callers
    /// wait in WaitAsync until Release.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim;

    internal ActivityStepRelatedToSalesFolderFile(ActivityStepAssignmentOfTypeSalesFolder activityStepAssignmentOfTypeSalesFolder, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand,
      CustomerActivity activity)
      : base(activityStepAssignmentOfTypeSalesFolder, parentActivityStepWithCommand, activity)
    {
      _activityStepAssignmentOfTypeSalesFolder = activityStepAssignmentOfTypeSalesFolder;
      _semaphoreSlim = new SemaphoreSlim(1);
    }

    public override ActivityStepType Type
    {
      get { return ActivityStepType.RelatedToSalesFolderFile; }
    }


    public override async Task<string> GetDescriptionAsync()
    {
      await LoadSalesFolderDocumentAsync();
      return _salesFolderFileDocument.Description;
    }

    public override async Task<DateTime?> GetValidityDateAsync()
    {
      await LoadSalesFolderDocumentAsync();
      return _salesFolderFileDocument.ValidTill;
    }

    public override async Task<bool> MarkAsCompletedAsync()
    {
      await MarkAsCompletedOnBlAsync();
      // The result is read from Status after the base call, so it is false whenever the step did
      // not end up Completed.
      return Status == ActivityStepStatus.Completed;
    }

    /// <summary>
    /// Возвращает ассоциированный с текущим этапом ActivityStepRelatedToSalesFolderFile документ.
    /// </summary>
    public async Task<SalesFolderFileDocument> GetSalesFolderFileDocumentAsync()
    {
      await LoadSalesFolderDocumentAsync();
      return _salesFolderFileDocument;
    }

    /// <summary>
    /// Запускает процедуру загрузки документа из "сети"
    /// </summary>
    /// <returns>Задача, возвращающая результат загрузки документа</returns>
    public async Task<SalesFolderFileDocumentDownloadResult> DownloadDocumentAsync()
    {
      // The document is loaded before the semaphore is taken, so it exists when the handlers are
      // attached below.
      await LoadSalesFolderDocumentAsync();
      await _semaphoreSlim.WaitAsync();

      try
      {
        // Handlers are attached before any download starts, so an event raised right away still
        // reaches this call's completion source.
        _salesFolderFileDocument.UpdateFinished += HandleSalesFolderFileDocumentOnUpdateFinished;
        _salesFolderFileDocument.UpdatingCancelled += HandleSalesFolderFileDocumentOnUpdatingCancelled;
        // A fresh source for each call, so a result set during an earlier download does not
        // complete this one.
        _downloadTaskCompletionSource = new TaskCompletionSource<SalesFolderFileDocumentDownloadResult>();

        // A download is only started when the document reports NotUpdating; in any other state this
        // call waits for an update already in progress to raise its events.
        if (_salesFolderFileDocument.UpdateStatus == SalesFolderDocumentUpdateStatus.NotUpdating)
        {
          SalesFolderDownloadManager.Instance.DownloadDocument(_salesFolderFileDocument);
        }

        var taskDownloadFinished = _downloadTaskCompletionSource.Task;

        using (var timeoutCancellationTokenSource = new CancellationTokenSource())
        {
          // WhenAny races the completion task against the 60-second delay, and whichever finishes
          // first decides the branch.
          if (await Task.WhenAny(taskDownloadFinished, Task.Delay(DownloadTimeout, timeoutCancellationTokenSource.Token)) == taskDownloadFinished)
          {
            // Cancelling the token ends the pending delay once the download has finished first.
            timeoutCancellationTokenSource.Cancel();
            return await taskDownloadFinished;
          }
          else
          {
            // Marking the source finished on timeout means a later event's TrySetResult on this
            // source is ignored.
            _downloadTaskCompletionSource?.TrySetResult(SalesFolderFileDocumentDownloadResult.Error);
            return SalesFolderFileDocumentDownloadResult.Error;
          }
        }
      }
      finally
      {
        // Runs on success, timeout or exception, and before Release, so the next caller attaches
        // its own handlers to a clean document.
        _salesFolderFileDocument.UpdateFinished -= HandleSalesFolderFileDocumentOnUpdateFinished;
        _salesFolderFileDocument.UpdatingCancelled -= HandleSalesFolderFileDocumentOnUpdatingCancelled;
        _semaphoreSlim.Release();
      }

    }

    private void HandleSalesFolderFileDocumentOnUpdatingCancelled(object sender, EventArgs e)
    {
      // A cancelled update is reported to the waiting download as Error.
      _downloadTaskCompletionSource?.TrySetResult(SalesFolderFileDocumentDownloadResult.Error);
    }

    private void HandleSalesFolderFileDocumentOnUpdateFinished(object sender, UpdateFinishedEventArgs e)
    {
      // If there was an error and the network was Available, the result is Error; if there was an
      // error with any other network status, it is InternetNotAvailable; with no error it is Ok.
      if (IsDownloadError(e))
      {
        if (e.NetworkStatus == NetworkCommunication.NetworkStatus.Available)
        {
          _downloadTaskCompletionSource?.TrySetResult(SalesFolderFileDocumentDownloadResult.Error);
        }
        else
        {
          _downloadTaskCompletionSource?.TrySetResult(SalesFolderFileDocumentDownloadResult.InternetNotAvailable);
        }
      }
      else
      {
        _downloadTaskCompletionSource?.TrySetResult(SalesFolderFileDocumentDownloadResult.Ok);
      }
    }


    internal override void InternalDispose()
    {
      base.InternalDispose();
      // The null check covers a step that was disposed before any getter built the document.
      _salesFolderFileDocument?.Dispose();
    }

    private async Task LoadSalesFolderDocumentAsync()
    {
      // Once built, the document is reused, so later calls return without touching the repository.
      if (_salesFolderFileDocument == null)
      {
        var user = ApplicationSessionContext.Instance.CurrentUser;
        var salesFolderRepository = new SalesFolderRepository();
        var documentHighlightingDays = await salesFolderRepository.GetSalesFolderDocumentHighlightingPeriodInDaysAsync();
        // The user and highlighting period are fetched first; only the read of the assignment and
        // the construction go through CustomTaskScheduler.
        await CustomTaskScheduler.Schedule(() =>
        {
          var salesFolderDocument = _activityStepAssignmentOfTypeSalesFolder.SalesFolderDocument;
          _salesFolderFileDocument = new SalesFolderFileDocument(user, salesFolderDocument, documentHighlightingDays);
        });
      }
    }

    private bool IsDownloadError(UpdateFinishedEventArgs eventArgs)
    {
      // Either condition alone counts: a null NetworkError with status NotAvailable is still an
      // error.
      return eventArgs.NetworkError != null || eventArgs.NetworkStatus == NetworkCommunication.NetworkStatus.NotAvailable;
    }
  }
}
