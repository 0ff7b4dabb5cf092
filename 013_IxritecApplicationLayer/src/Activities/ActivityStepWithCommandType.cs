/*
 * Command types an activity step can run. Values are explicit and non-contiguous, so changing one
 * changes any number already stored for it. A new member left without a value would take the
 * previous value plus one, for example 59 after ExternalApplication. NotDefined is 0 and so is the
 * default, while ChecklistItem and NothingToDo sit apart at 9998 and 9999.
 */
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityStepWithCommandType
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
        ActivityNotes = 30 ,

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
        ExternalLink = 54,
        ExternalApplication = 58,

        ChecklistItem = 9998,
        NothingToDo = 9999
    }
}
