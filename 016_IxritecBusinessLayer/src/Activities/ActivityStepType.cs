namespace Ixritec.BusinessLayer.Activities
{
    public enum ActivityStepType
    {
        NotDefined = 0,
        CreateNewOrder = 3,
        CustomerDetails = 7,
        ProductsList = 8,
        NoticesList = 9,
        OrdersList = 10,
        FormsList = 11,
        CompensationsList = 13,
        ActivitiesList = 14,
        ExpensesList = 16,
        MonitoringsList = 17,
        ReceivablesList = 18,
        TasksList = 20,
        ActivityFinish = 21,
        ContactsList = 24,
        CustomerGenInfo = 26,
        TargetsList = 28,
        ObjectivesList = 29,
        ActivityNotes = 30,
        CampaignsList = 33,
        CreateNewCompensation = 37,
        PlanogramsList = 39,
        SalesFolderDocumentsList = 41,
        LocationList = 43,
        HistoricalActivitiesList = 44,
        TakeAuditPhotos = 45,
        BookingSheetsList = 46,
        OutgoingPaymentsList = 47,
        TradeAssetAudit = 48,
        TradeAssetList = 49,

        /// <summary>
        /// Activity step, which open external links
        /// </summary>
        ExternalLink = 54,
        
        /// <summary>
        /// Activity step, which represents external application collection
        /// </summary>
        ExternalApplication = 58,

        //
        // Summary:
        //     A step type which is fake, generated in the StepList to represent checklist item
        ChecklistItem = 9998,

        //
        // Summary:
        //     A step type which indicates the customer can be skipped (Polish IC).
        NothingToDo = 9999
    }
}
