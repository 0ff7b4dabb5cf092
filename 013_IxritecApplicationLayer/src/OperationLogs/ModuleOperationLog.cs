/*
 * Logs entering and leaving an application module screen. Each ModuleOperationLog is built for one
 * ModuleOperationCode. LogEnterAsync and LogLeaveAsync first map that code to a pair of
 * business-layer enter and leave operation codes, then send the matching one with a per-instance
 * id to the session's OperationLogsManager. The mapping is redone on every call, so the
 * customer-details case reflects whether a customer activity is current at that moment. A call
 * that maps to no code logs nothing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class ModuleOperationLog
    {
        private readonly ModuleOperationCode _operationCode;
        /// <summary>
        /// Filled on the first read of Id and kept, so the enter and leave entries written by one
        /// instance carry the same value.
        /// </summary>
        private int? _id;
        /// <summary>
        /// Scratch results of SetBlOperationCodes, overwritten on every enter or leave call; null
        /// means that call logs nothing.
        /// </summary>
        private OperationCode? _enterOperationCode;
        private OperationCode? _leaveOperationCode;

        public ModuleOperationLog(ModuleOperationCode operationCode)
        {
            _operationCode = operationCode;
        }

        private int Id
        {
            get
            {
                if (_id == null)
                {
                    _id = GetHashCode();
                }

                return _id.Value;
            }
        }

        public async Task LogEnterAsync()
        {
            // Remapped here rather than in the constructor, so the current customer activity is
            // checked at the moment of entering.
            SetBlOperationCodes(_operationCode);

            var operationCode = _enterOperationCode;
            // Null for CustomerDetails when no customer activity is current, in which case no
            // entry is written.
            if (operationCode != null)
            {
                await ApplicationSessionContext.Instance.OperationLogsManager.LogAsync(operationCode.Value, Id);
            }
        }

        public async Task LogLeaveAsync()
        {
            // Checked afresh: if the customer activity was cleared after entering CustomerDetails,
            // the leave entry is skipped even though an enter entry was logged.
            SetBlOperationCodes(_operationCode);

            var operationCode = _leaveOperationCode;
            if (operationCode != null)
            {
                await ApplicationSessionContext.Instance.OperationLogsManager.LogAsync(operationCode.Value, Id);
            }
        }

        private void SetBlOperationCodes(ModuleOperationCode operationCode)
        {
            // Read once before the switch; only the CustomerDetails case uses it.
            var customerActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            // Both codes are reset first, so a value from an earlier call cannot survive into a
            // case that sets nothing.
            _enterOperationCode = null;
            _leaveOperationCode = null;

            // Each listed module maps to its own fixed enter and leave pair; for example, Orders
            // gives the order management form enter and leave requests, and Tasks gives the to-do
            // task screen pair.
            switch (operationCode)
            {
                case ModuleOperationCode.Orders:
                    _enterOperationCode = OperationCode.GPSEnterOrderManagementFormRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveOrderManagementFormRequest;
                    break;
                case ModuleOperationCode.Forms:
                    _enterOperationCode = OperationCode.GPSEnterFormsScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveFormsScreenRequest;
                    break;
                case ModuleOperationCode.Journeys:
                    _enterOperationCode = OperationCode.GPSEnterJourneyScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveJourneyScreenRequest;
                    break;
                case ModuleOperationCode.Expenses:
                    _enterOperationCode = OperationCode.GPSEnterExpenseScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveExpenseScreenRequest;
                    break;
                case ModuleOperationCode.Monitorings:
                    _enterOperationCode = OperationCode.GPSEnterMonitoringsScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveMonitoringsScreenRequest;
                    break;
                case ModuleOperationCode.Receivables:
                    _enterOperationCode = OperationCode.GPSEnterReceivablesRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveReceivablesRequest;
                    break;
                case ModuleOperationCode.Compensations:
                    _enterOperationCode = OperationCode.GPSEnterCompensationsRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveCompensationsRequest;
                    break;
                case ModuleOperationCode.Tasks:
                    _enterOperationCode = OperationCode.GPSEnterToDoTaskScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveToDoTaskScreenRequest;
                    break;
                case ModuleOperationCode.Planograms:
                    _enterOperationCode = OperationCode.GPSEnterPlanogramScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeavePlanogramScreenRequest;
                    break;
                case ModuleOperationCode.Locations:
                    _enterOperationCode = OperationCode.GPSEnterLocationRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveLocationRequest;
                    break;
                case ModuleOperationCode.TradeAssets:
                    _enterOperationCode = OperationCode.GPSEnterTradeAssetsScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveTradeAssetsScreenRequest;
                    break;
                case ModuleOperationCode.SalesFolder:
                    _enterOperationCode = OperationCode.GPSEnterSalesFolderScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveSalesFolderScreenRequest;
                    break;
                case ModuleOperationCode.Messages:
                    _enterOperationCode = OperationCode.GPSEnterMessagesScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveMessagesScreenRequest;
                    break;
                case ModuleOperationCode.Contracts:
                    _enterOperationCode = OperationCode.GPSEnterContractsScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveContractsScreenRequest;
                    break;
                case ModuleOperationCode.BookingSheets:
                    _enterOperationCode = OperationCode.GPSEnterBookingSheetsScreenRequest;
                    _leaveOperationCode = OperationCode.GPSLeaveBookingSheetsScreenRequest;
                    break;
                // Logged only inside a customer activity; with none current, both codes stay null.
                case ModuleOperationCode.CustomerDetails:
                    if (customerActivity != null)
                    {
                        _enterOperationCode = OperationCode.GPSEnterCustomerDetailScreen;
                        _leaveOperationCode = OperationCode.GPSLeaveCustomerDetailScreen;
                    }
                    break;
                // Any ModuleOperationCode value not listed above throws InvalidDataException
                // naming the value, from both LogEnterAsync and LogLeaveAsync.
                default:
                    throw new InvalidDataException($"OperationCode: {operationCode}");
            }
        }
    }
}
