/*
 * Stores one user account token as an encrypted XML file in a given folder and reads it back.
 * Every get, set and delete runs through ExecuteSynchronous, which queues one TaskCompletionSource
 * per call so that operations on an instance run one after another. A write goes to a second file,
 * which is renamed over the token file only after encryption finishes. Errors in get and set are
 * logged as warnings and swallowed. Step-by-step logging in get is limited by a static flag that
 * set can reset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Core.Security;
using UserAccountToken = Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token;

namespace Ixritec.ApplicationLayer.Core
{
    internal class TokenStorage
    {
        private static readonly object SyncKey = new object();
        private const string TokenFileName = "Token.xml";
        private const string NewTokenFileName = "TokenNew.xml";
        private readonly IFolder _tokenFolder;
        private readonly IFileCryptographic _fileCryptographic;
        private readonly List<TaskCompletionSource<bool>> _taskCompletionSourceQueue = new List<TaskCompletionSource<bool>>();
        /// <summary>
        /// The flag is static, so all instances share it. The first GetTokenAsync logs its steps
        /// and sets it, and later gets stay quiet until SetTokenAsync is called with useLogger
        /// true.
        /// </summary>
        private static bool _isGetMethodForCurrentTokenLoggedAlready = false;

        internal TokenStorage(IFolder tokenFolder, IFileCryptographic fileCryptographic)
        {
            _tokenFolder = tokenFolder;
            _fileCryptographic = fileCryptographic;
        }

        internal virtual async Task<Token> GetTokenAsync()
        {
            Token returnToken = null;

            // The flag is read and set outside the queue lock, before this call waits its turn.
            bool useLogger = !_isGetMethodForCurrentTokenLoggedAlready;
            _isGetMethodForCurrentTokenLoggedAlready = true;

            var logger = GetLogger();

            await ExecuteSynchronous(async () =>
            {
                await LogNoticeAsync(logger, $"GetTokenAsync start. TokenFolderPath: {_tokenFolder.Path} TokenFileName: {TokenFileName}", useLogger);

                UserAccountToken token = null;
                IFile tokenFile = await _tokenFolder.TryGetFileAsync(TokenFileName);

                Exception exception = null;
                if (tokenFile != null)
                {
                    await LogNoticeAsync(logger, $"TokenFile exists.", useLogger);

                    try
                    {
                        string tokenFileContents = await _fileCryptographic.DecryptAsync(tokenFile);
                        await LogNoticeAsync(logger, $"TokenFile decrypted.", useLogger);

                        token = UserAccountToken.FromXmlString(tokenFileContents);
                        await LogNoticeAsync(logger, $"TokenFile parsed.", useLogger);
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                }

                // Warnings pass true, so failures are logged even when step logging is off.
                if (exception != null)
                {
                    await LogWarningAsync(logger, $"GetTokenAsync exception: {exception?.ToString()}", true);
                }

                // The result is null when the file is missing or when decryption or parsing
                // failed. Otherwise the parsed token is wrapped in a new Token.
                if (token != null)
                {
                    returnToken = new Token(token);
                }

                await LogNoticeAsync(logger, $"GetTokenAsync end.", useLogger);
            });

            return returnToken;
        }

        internal async Task SetTokenAsync(UserAccountToken token, bool useLogger)
        {
            if (useLogger)
            {
                _isGetMethodForCurrentTokenLoggedAlready = false;
            }

            var logger = GetLogger();

            await this.ExecuteSynchronous(async () =>
            {
                await LogNoticeAsync(logger, $"SetTokenAsync start. TokenFolderPath: {_tokenFolder.Path} TokenFileName: {NewTokenFileName}", useLogger);


                Exception exception = null;
                try
                {
                    // The token is written into TokenNew.xml first. The rename is reached only
                    // after encryption completes, so a failure while creating or encrypting that
                    // file leaves the existing Token.xml untouched.
                    IFile newTokenFile = await _tokenFolder.CreateFileAsync(NewTokenFileName, true);
                    await LogNoticeAsync(logger, $"NewTokenFile created.", useLogger);

                    await _fileCryptographic.EncryptAsync(newTokenFile, token.ToXmlString());
                    await LogNoticeAsync(logger, $"NewTokenFile encrypted.", useLogger);

                    await newTokenFile.RenameAsync(TokenFileName, true);
                    await LogNoticeAsync(logger, $"NewTokenFile renamed. Old: {NewTokenFileName} New: {TokenFileName}", useLogger);
                }
                catch (Exception e)
                {
                    // The exception is logged, not rethrown, so callers cannot tell a failed save
                    // from a successful one.
                    exception = e;
                }

                if (exception != null)
                {
                    await LogWarningAsync(logger, $"SetTokenAsync exception: {exception?.ToString()}", true);
                }

                await LogNoticeAsync(logger, $"SetTokenAsync end.", useLogger);
            });
        }

        /// <summary>
        /// Unlike get and set, a failure here is not caught and reaches the caller. The queue entry
        /// is still released by ExecuteSynchronous.
        /// </summary>
        internal async Task DeleteTokenAsync()
        {
            await this.ExecuteSynchronous(async () =>
            {
                IFile tokenFile = await _tokenFolder.TryGetFileAsync(TokenFileName);

                if (tokenFile != null)
                {
                    await tokenFile.DeleteAsync();
                }
            });
        }

        private async Task ExecuteSynchronous(Func<Task> asyncFunc)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            IEnumerable<Task> waitingTasks;
            // The pending tasks are snapshotted and this call's entry is added under one lock, so
            // no two calls can miss each other. If A is running and then B and C arrive, B waits
            // for A, and C waits for A and B.
            lock (SyncKey)
            {
                waitingTasks = this.GetTasksThatWaitingToComplete(taskCompletionSource);
                this.AddTaskCompletionSourceToQueue(taskCompletionSource);
            }

            // Entries are only ever completed with SetResult(true), so WhenAll never faults here.
            await Task.WhenAll(waitingTasks);

            try
            {
                await asyncFunc.Invoke();
            }
            finally
            {
                // This runs even when asyncFunc throws, so later queued calls are released. The
                // exception still propagates to this call's awaiter.
                this.RemoveTaskCompletionSourceFromQueue(taskCompletionSource);
                taskCompletionSource.SetResult(true);
            }
        }

        private void AddTaskCompletionSourceToQueue(TaskCompletionSource<bool> taskCompletionSource)
        {
            // Monitor locks are reentrant, so calling this while SyncKey is already held, as
            // ExecuteSynchronous does, does not deadlock.
            lock (SyncKey)
            {
                _taskCompletionSourceQueue.Add(taskCompletionSource);
            }
        }

        private void RemoveTaskCompletionSourceFromQueue(TaskCompletionSource<bool> taskCompletionSource)
        {
            lock (SyncKey)
            {
                _taskCompletionSourceQueue.Remove(taskCompletionSource);
            }
        }

        private IEnumerable<Task> GetTasksThatWaitingToComplete(TaskCompletionSource<bool> taskCompletionSource)
        {
            List<Task> taskList;

            lock (SyncKey)
            {
                taskList = new List<Task>();

                foreach (TaskCompletionSource<bool> item in _taskCompletionSourceQueue)
                {
                    if (item != taskCompletionSource)
                    {
                        taskList.Add(item.Task);
                    }
                }
            }

            return taskList;
        }

        private async Task LogWarningAsync(Logger logger, string message, bool useLogger)
        {
            if (useLogger && logger != null)
            {
                await logger.LogWarningAsync(message);
            }
        }

        /// <summary>
        /// Notices are written through the same LogWarningAsync call as warnings. Only the
        /// useLogger argument differs.
        /// </summary>
        private async Task LogNoticeAsync(Logger logger, string message, bool useLogger)
        {
            if (useLogger && logger != null)
            {
                await logger.LogWarningAsync(message);
            }
        }

        private Logger GetLogger()
        {
            Logger logger = null;

            try
            {
                // An ArgumentNullException while reading the session logger is treated as having
                // no logger, and the log helpers then skip writing.
                logger = ApplicationSessionContext.Instance.Logger;
            }
            catch (ArgumentNullException)
            {
            }

            return logger;
        }
    }
}
