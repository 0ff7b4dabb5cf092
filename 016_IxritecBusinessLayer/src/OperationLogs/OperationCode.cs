namespace Ixritec.BusinessLayer.OperationLogs
{
    /// <summary>
    /// Codes are explicit and not contiguous: 1–26, then 101 onward. Entry codes below 115 pair
    /// with Exit codes assigned later, for example OrdersEntry 8 and OrdersExit 115.
    /// </summary>
    public enum OperationCode
    {
        ApplicationStart = 1,
        ApplicationExit = 2,

        /// <summary>
        /// ActivityPaused 103 and ActivityResumed 104 are numbered far from these two.
        /// </summary>
        ActivityStart = 3,
        ActivityFinish = 4,

        OrdersEntry = 8,
        FormsEntry = 9,
        JourneysEntry = 15,
        ExpensesEntry = 16,
        MonitoringsEntry = 17,
        ReceivablesEntry = 18,

        SynchronizationStart = 24,
        SynchronizationSucceeded = 25,
        SynchronizationFailed = 26,

        DayBegin = 101,
        DayEnd = 102,

        ActivityPaused = 103,
        ActivityResumed = 104,

        TradeAssetsAuditStart = 111,
        TradeAssetsAuditFinish = 112,

        /// <summary>
        /// Exit codes 115–144 pair with the Entry codes above, for example JourneysEntry 15 and
        /// JourneysExit 144.
        /// </summary>
        OrdersExit = 115,
        CompensationsEntry = 124,
        CompensationsExit = 125,
        TasksEntry = 126,
        TasksExit = 127,
        FormsExit = 128,
        MonitoringsExit = 129,
        PlanogramsEntry = 130,
        PlanogramsExit = 131,
        LocationsEntry = 132,
        LocationsExit = 133,
        ExpensesExit = 134,
        ReceivablesExit = 135,
        TradeAssetsEntry = 136,
        TradeAssetsExit = 137,
        SalesFolderEntry = 138,
        SalesFolderExit = 139,
        MessagesEntry = 140,
        MessagesExit = 141,
        ContractsEntry = 142,
        ContractsExit = 143,
        JourneysExit = 144,

        CompensationStart = 151,
        CompensationFinish = 152,

        OrderStart = 153,
        OrderFinish = 154,

        MonitoringStart = 155,
        MonitoringFinish = 156,

        FormStart = 157,
        FormFinish = 158,
        ActivityCanceled = 159,

        BookingSheetsEntry = 160,
        BookingSheetsExit = 161,

        BookingSheetOrderStart = 162,
        BookingSheetOrderFinish = 163,

        CustomerDetailEntry = 164,
        CustomerDetailExit = 165,

        ApplicationLogin = 166,

        RecommendationStart = 167,
        RecommendationFinish = 168
    }
}
