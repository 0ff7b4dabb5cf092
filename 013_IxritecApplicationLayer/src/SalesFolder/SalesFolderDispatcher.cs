/*
 * Runs file-save callbacks one at a time through a single shared instance. Both overloads wait on
 * the same semaphore, so an asynchronous document save and a synchronous path-based save never run
 * at the same moment.
 */
using System;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    public class SalesFolderDispatcher
    {
        private static SalesFolderDispatcher _instance = null;

        /// <summary>
        /// Creates the instance on first access and returns that same object afterwards.
        /// </summary>
        public static SalesFolderDispatcher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SalesFolderDispatcher();
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Starts with a count of one, so only one dispatch holds it at a time and any later caller
        /// waits its turn.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _dispatchSemaphore = new System.Threading.SemaphoreSlim(1);

        public async Task DispatchSaveFileAsync(Func<SalesFolderFileDocument, IFile, System.Threading.CancellationToken, Task> action, SalesFolderFileDocument salesFolderDocument, IFile tempFile, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The token is only passed on to the action; this wait itself takes no token.
            await _dispatchSemaphore.WaitAsync();
            try
            {
                await action(salesFolderDocument, tempFile, cancellationToken);
            }
            finally
            {
                // Releasing in finally means an action that throws still frees the next waiting
                // save.
                _dispatchSemaphore.Release();
            }
        }

        public async Task DispatchSaveFileAsync(Action<string, string, string> action, string tempFile, string destinationFolder, string destinationFile)
        {
            await _dispatchSemaphore.WaitAsync();
            try
            {
                // The synchronous action runs to completion while the semaphore is held.
                action(tempFile, destinationFolder, destinationFile);
            }
            finally
            {
                _dispatchSemaphore.Release();
            }
        }
    }
}
