/*
 * Gives external pricing a synchronous logging interface over the business layer's asynchronous
 * logger, which is captured once from BusinessLayerStateInternal.Instance.Logger at construction.
 * Every method starts the matching async call and blocks on it, so the caller waits until the log
 * entry is finished. An exception from the logger reaches the caller wrapped in an
 * AggregateException by Task.Wait.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    internal class ExternalPricingLogger : IExternalPricingLogger
    {
        private readonly DalleZo.Core.Implementations.Logging.Logger _logger;

        internal ExternalPricingLogger()
        {
            this._logger = BusinessLayerStateInternal.Instance.Logger;
        }

        public void LogAlert(string message, params object[] args)
        {
        #pragma warning disable CA2008
            // The returned task is kept so that the call below can block on it; the analyzer
            // warning CA2008 is switched off only around this call.
            System.Threading.Tasks.Task task = this._logger.LogAlertAsync(message, args);
        #pragma warning restore CA2008
            // Blocks the calling thread until the log write completes.
            task.Wait();
        }

        public void LogCritical(string message, params object[] args)
        { 
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogCriticalAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }

        public void LogDebug(string message, params object[] args)
        {
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogDebugAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }

        public void LogError(string message, params object[] args)
        { 
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogErrorAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }

        public void LogFatal(string message, params object[] args)
        { 
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogFatalAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }

        public void LogInfo(string message, params object[] args)
        { 
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogInfoAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }

        public void LogNotice(string message, params object[] args)
        { 
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogNoticeAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }

        public void LogTrace(string message, params object[] args)
        { 
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogTraceAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }

        public void LogWarning(string message, params object[] args)
        {
        #pragma warning disable CA2008
            System.Threading.Tasks.Task task = this._logger.LogWarningAsync(message, args);
        #pragma warning restore CA2008
            task.Wait();
        }
    }
}
