/*
 * Writes operation-log entries through IOperationLog and pairs each end code with an earlier start
 * code. Login and Logout are logged directly. A start code is pushed onto an in-memory stack and
 * logged unless it is rejected as a duplicate. An end code is logged only when its start is found
 * on the stack, and that start is then removed. The start item keeps the record returned when it
 * was logged, and the end entry passes that record to Log, which links the pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    internal class OperationLogsManager
    {
        private readonly IOperationLog _operationLog;
        private readonly List<OperationLogStackItem> _operationLogStack;
        /// <summary>
        /// Each tuple holds a start code as Item1 and its end code as Item2.
        /// </summary>
        private List<Tuple<OperationCode, OperationCode>> _pairedStatuses;
        private List<OperationCode> _notPairedStatuses;

        #region initialization

        internal OperationLogsManager(IOperationLog operationLog)
        {
            _operationLog = operationLog;
            _operationLogStack = new List<OperationLogStackItem>();
            InitStatusLists();
        }

        internal async Task LogAsync(OperationCode operationCode, int id, long? refInternalId = null, int? definitionRefInternalId = null)
        {
            var logOperationStatus = false;
            OperationLogStackItem currentOperationLogStackItem = null;
            // Codes that are in neither list fall through to the end-code branch.
            if (_notPairedStatuses.Contains(operationCode))
            {
                logOperationStatus = true;
            }
            else if (IsStartStatus(operationCode))
            {
                // A start is rejected when the top of the stack has the same code, or when any
                // item has the same code and id. With a stack of [TripStart/7, VisitStart/3],
                // TripStart/7 is rejected as a duplicate and TripStart/9 is allowed; with
                // VisitStart/3 on top, VisitStart/4 is rejected.
                currentOperationLogStackItem = new OperationLogStackItem(operationCode, id, refInternalId);
                if (AllowLogStartCode(operationCode, currentOperationLogStackItem))
                {
                    logOperationStatus = true;
                    // The item is pushed before the log call is awaited, so its OperationLog stays
                    // null until that call finishes.
                    _operationLogStack.Add(currentOperationLogStackItem);
                }
            }
            else
            {
                // First throws InvalidOperationException when no pair has this end code, which is
                // what happens to a code that is in neither list.
                var startOperationCode = GetStartOperationCode(operationCode);
                // The probe matches on the start code and id only; the refInternalId passed in
                // plays no part in the match.
                currentOperationLogStackItem = _operationLogStack.FirstOrDefault(x => x.Equals(new OperationLogStackItem(startOperationCode, id, refInternalId)));
                if (currentOperationLogStackItem != null)
                {
                    logOperationStatus = true;
                    // Only the first match is removed, so one end closes exactly one open start.
                    _operationLogStack.Remove(currentOperationLogStackItem);
                }
            }

            // Nothing is written for a rejected start or an unmatched end.
            if (logOperationStatus)
            {
                BusinessLayer.OperationLogs.OperationLog operationLog = null;
                // The parent record argument is null for unpaired codes and for starts, whose
                // OperationLog is not yet set; for an end, it is the record logged by its start.
                await CustomTaskScheduler.Schedule(() => { operationLog = _operationLog.Log(operationCode, refInternalId, definitionRefInternalId, currentOperationLogStackItem?.OperationLog, null); });
                if (currentOperationLogStackItem != null)
                {
                    currentOperationLogStackItem.OperationLog = operationLog;
                }
            }
        }
        
        private OperationCode GetStartOperationCode(OperationCode endOperationCode)
        {
            return _pairedStatuses.First(x => x.Item2 == endOperationCode).Item1;
        }

        private bool AllowLogStartCode(OperationCode operationCode, OperationLogStackItem operationLogStackItem)
        {
            // An empty stack always allows the start.
            return !_operationLogStack.Any() || (_operationLogStack.Last().Code != operationCode && !_operationLogStack.Any(x => x.Equals(operationLogStackItem)));
        }


        private void InitStatusLists()
        {
            // Login and Logout have no counterpart and bypass the stack.
            _notPairedStatuses = new List<OperationCode> { OperationCode.Login, OperationCode.Logout};
            _pairedStatuses = new List<Tuple<OperationCode, OperationCode>>
            {
                new Tuple<OperationCode, OperationCode>(OperationCode.Document, OperationCode.DocumentSave),
                new Tuple<OperationCode, OperationCode>(OperationCode.VisitStart, OperationCode.VisitEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.VisitInfoStart, OperationCode.VisitInfoEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.TripStart, OperationCode.TripEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.WorkingDayStart, OperationCode.WorkingDayEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.ProductProfileStart, OperationCode.ProductProfileEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.MessagesStart, OperationCode.MessagesEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.FormsStart, OperationCode.FormsEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.RoutesStart, OperationCode.RoutesEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.ProductListStart, OperationCode.ProductListEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.CasListStart, OperationCode.CasListEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.DestinationsStart, OperationCode.DestinationsEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.TradersStart, OperationCode.TradersEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.CasStart, OperationCode.CasEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.FormproviderStart, OperationCode.FormproviderEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.Order, OperationCode.OrderSave),
                new Tuple<OperationCode, OperationCode>(OperationCode.OrdersStart, OperationCode.OrdersEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.PickStart, OperationCode.PickEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.PosAudit, OperationCode.PosAuditSave),
                new Tuple<OperationCode, OperationCode>(OperationCode.GetDocumentCoordinates, OperationCode.GetDocumentCoordinatesEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.ObjectivesStart, OperationCode.ObjectivesEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.RouteVisitsStart, OperationCode.RouteVisitsEnd),
                new Tuple<OperationCode, OperationCode>(OperationCode.RecommendationStart, OperationCode.RecommendationEnd)
            };
        }

        private bool IsStartStatus(OperationCode operationCode)
        {
            return _pairedStatuses.Any(x => x.Item1 == operationCode);
        }

        #endregion
    }
}
