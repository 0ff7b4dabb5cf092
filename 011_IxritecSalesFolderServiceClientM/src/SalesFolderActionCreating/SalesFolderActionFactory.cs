/*
 * Turns a start intent's action string into the request object that carries it out, and gives each
 * one the shared state it needs. Download and Cancel both get the download action store and
 * download manager that were passed to the factory, so a file id recorded by one request can be
 * seen by later requests and by the service's event handlers. Cancel also gets the cancel action
 * store, and Remove needs none of them.
 */
using System;
using Ixritec.SalesFolderService.Client.DownloadManaging;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Cancelling;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Downloading;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Removing;
using DalleZo.AndroidServices.Core;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionCreating
{
    public class SalesFolderActionFactory : ISalesFolderActionFactory
    {
        private readonly IDownloadActionStore downloadActionStore;
        private readonly ICancelActionStore cancelActionStore;
        private readonly IDownloadManager downloadManager;
        private readonly AndroidLogger _logger;
        public SalesFolderActionFactory(AndroidLogger logger,
                                        IDownloadActionStore downloadActionStore,
                                        ICancelActionStore cancelActionStore,
                                        IDownloadManager downloadManager)
        {
            _logger = logger;
            this.downloadActionStore = downloadActionStore;
            this.cancelActionStore = cancelActionStore;
            this.downloadManager = downloadManager;
        }

        /// <summary>
        /// Names are compared ignoring case and culture. A name that matches none of the three
        /// yields null, and the caller gets that null unchanged.
        /// </summary>
        public ISalesFolderAction? Create(string actionName)
        {
            ISalesFolderAction? salesFolderAction = null;

            if (actionName.Equals(SalesFolderActionName.DownloadStart, StringComparison.InvariantCultureIgnoreCase))
            {
                // A new Download is built for each request, so the file id it records belongs to
                // that request alone.
                salesFolderAction = new Download(_logger, downloadActionStore, downloadManager);
            }
            else if (actionName.Equals(SalesFolderActionName.CancelStart, StringComparison.InvariantCultureIgnoreCase))
            {
                salesFolderAction = new Cancel(downloadActionStore, cancelActionStore, downloadManager);
            }
            else if (actionName.Equals(SalesFolderActionName.RemoveStart, StringComparison.InvariantCultureIgnoreCase))
            {
                // Remove is also created fresh each time, because it keeps its result in its own
                // instance.
                salesFolderAction = new Remove();
            }

            return salesFolderAction;
        }
    }
}
