/*
 * Holds SQL fragments that leave out forms the user has already stopped: a form is excluded when
 * one of its rows has a stop answer equal to the user's last answer to that row. The fragments
 * begin with "and" and refer to Form.FRM_ID, so they must be appended to a query over Form that
 * already has a where clause.
 */
namespace Ixritec.BusinessLayer.Forms.Repository
{
    internal class FormsRepository
    {        
        public const string OnlyWithoutStopAnswerFormsStatementConditionForCustomer =
            @"
         and Not Exists (select 1 from FormRows 
                           join FormLastAnswer 
                              on FormRows.FQ_ID = FormLastAnswer.FQ_ID                           
                                and FormLastAnswer.FRM_ID = FormRows.FRM_ID                                 
                                and FormLastAnswer.USR_ID = @userId                                 
                                and FormLastAnswer.CUS_ID = @customerId    
                                and FormLastAnswer.FLA_Answer = FormRows.FR_StopAnswer
                            where FormRows.FRM_ID = Form.FRM_ID and FormRows.FR_StopAnswer is not null)";

        public const string OnlyWithoutStopAnswerFormsStatementConditionForUser =
            @"
         and Not Exists (select 1 from FormRows 
                           join FormLastAnswer 
                              on FormRows.FQ_ID = FormLastAnswer.FQ_ID                           
                                and FormLastAnswer.FRM_ID = FormRows.FRM_ID                                 
                                and FormLastAnswer.USR_ID = @userId                                 
                                and FormLastAnswer.CUS_ID is null    
                                and FormLastAnswer.FLA_Answer = FormRows.FR_StopAnswer
                            where FormRows.FRM_ID = Form.FRM_ID and FormRows.FR_StopAnswer is not null)";
    }
}
