/*
 * Loads the assignments (linked form, task, order, monitoring, planogram, booking sheet or sales
 * folder document) of one step of a customer activity, keeping only those that currently apply to
 * the activity's user and customer. The constructor passes the base collection a key column, a
 * join-based data source, a filter made of the step id plus a long SQL eligibility clause, and
 * every parameter that clause binds. It then fixes the item order. Items are read through the base
 * by id or by position. Each item is built lazily by the overridden Load, which hands the step id,
 * the item id and the activity to a factory. LoadItems lets a filter builder take the activity's
 * parameters before the base runs the query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.BusinessLayer.Activities
{
   /// <summary>
   /// Collection of step assignments keyed by their int ASA_ID. The step and the activity it was
   /// built for are fixed for its whole lifetime, so a different activity or step needs a new
   /// instance.
   /// </summary>
   public class ActivityStepAssignmentCollection : BusinessObjectCollection<int, ActivityStepAssignment>
   {
      private readonly int _activityStepInternalId;
      /// <summary>
      /// The activity whose user, customer, route, status and start time feed the SQL parameters.
      /// It is also handed to the filter builder in LoadItems and to the factory in Load.
      /// </summary>
      private readonly CustomerActivity _activity;
      /// <summary>
      /// Builds the item objects on demand. One factory instance is created per collection and
      /// reused for every Load call.
      /// </summary>
      private readonly ActivityStepAssignmentFactory _activityStepAssignmentFactory;

      /// <summary>
      /// Join source for the query: each assignment row is left-joined to every kind of item it may
      /// reference. The joins are left outer so that a row stays in the result when most of its
      /// reference columns are null. The joined names (TD_Subject, FRM_Name, MTD_Name,
      /// ORD_TemplateName, SFD_Description) are what the sort expressions set in the constructor
      /// read. Planogram is not joined here, so the sort never sees a planogram name.
      /// </summary>
      private const string DataSourceStatement = @"
         AppointmentStepAssignment
            left outer join TaskDefinition
              on TaskDefinition.TD_ID = AppointmentStepAssignment.TD_ID
            left outer join Form
              on Form.FRM_ID = AppointmentStepAssignment.FRM_ID
            left outer join MonitoringDef
              on MonitoringDef.MTD_ID = AppointmentStepAssignment.MTD_ID
            left outer join Order_tab
              on Order_tab.ORD_TID = AppointmentStepAssignment.ORD_TID
            left outer join BookingSheet
              on BookingSheet.BS_ID = AppointmentStepAssignment.BS_ID
            left outer join SalesFolderDocument
              on SalesFolderDocument.SFD_ID = AppointmentStepAssignment.SFD_ID";

      private const string OnlyCorrectAssigmentStep = @"
         and (   (AppointmentStepAssignment.FRM_ID is null)
              or (EXISTS(select 1 
                            from Form
                           where Form.FRM_ID = AppointmentStepAssignment.FRM_ID
                             and (Form.FRM_AvailableAt = @listAvailableAtVisit)
                             
         and Not Exists (select 1 from FormRows 
                           join FormLastAnswer 
                              on FormRows.FQ_ID = FormLastAnswer.FQ_ID                           
                                and FormLastAnswer.FRM_ID = FormRows.FRM_ID                                 
                                and FormLastAnswer.USR_ID = @userId                                 
                                and FormLastAnswer.CUS_ID = @customerId    
                                and FormLastAnswer.FLA_Answer = FormRows.FR_StopAnswer
                            where FormRows.FRM_ID = Form.FRM_ID and FormRows.FR_StopAnswer is not null)
                             and (   (Form.GRP_IDCus in (select CusGroup.GRP_ID       
                                                           from CusGroup
                                                           join GroupDefinition
                                                             on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                          where CusGroup.CUS_ID = @customerId
                                                            and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                            and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                                  or (Form.GRP_IDCus is NULL))
                             and (   (date(Form.FRM_EXPIRES) >= date(@currentDateTime))
                                  or 
                                     (Form.FRM_EXPIRES is NULL))
                             and (   (date(Form.FRM_START) <= date(@currentDateTime))
                                  or 
                                     (Form.FRM_START is NULL))
                             and  Exists (select 1 from CustomerST
                                                   join User_TabST
                                                      on User_tabST.ST_ID = CustomerST.ST_ID
                                                         and User_tabST.Usr_id = @userId
                                                  where CustomerST.ST_ID = Form.ST_ID
                                                         and CustomerST.Cus_id = @customerId)
                         )
                  )
              )
         and (   (AppointmentStepAssignment.TD_ID is null)
              or (   (AppointmentStepAssignment.FRM_ID is not null)
                  or EXISTS(select 1 
                           from TaskDefinition
                              left outer join (select *
                                                 from TaskLog
                                                where TaskLog.TL_DateTime = (select Max(TaskLog2.TL_DateTime)
                                                                               from TaskLog as TaskLog2
                                                                              where TaskLog2.TL_Postponed = 0 
                                                                                and TaskLog2.USR_ID = @userId 
                                                                                and TaskLog2.CUS_ID = @customerId
                                                                                and TaskLog2.TD_ID = TaskLog.TD_ID
                                                                           group by TaskLog2.TD_ID
                                                                              limit 1)) as LastTaskLog
                                           on LastTaskLog.TD_ID = TaskDefinition.TD_ID
                                          and LastTaskLog.USR_ID = @userId 
                                          and LastTaskLog.CUS_ID = @customerId
                          where TaskDefinition.TD_ID = AppointmentStepAssignment.TD_ID
                            and TaskDefinition.TD_INTTYPE = @taskIntType
                            and TaskDefinition.ROU_ID is null
                            and TaskDefinition.GRP_IDRoute is null 
                            and (   (date(TaskDefinition.TD_ValidTill) >= date(@currentDateTime))
                                 or 
                                    (TaskDefinition.TD_ValidTill is NULL))
                            and (   (date(TaskDefinition.TD_ValidFrom) <= date(@currentDateTime))
                                 or 
                                    (TaskDefinition.TD_ValidFrom is NULL))
                            and (   (TaskDefinition.GRP_IDUSR is NULL)
                                 or (TaskDefinition.GRP_IDUSR in (select UserGroup.GRP_ID 
                                                                    from UserGroup 
                                                                    join GroupDefinition
                                                                      on GroupDefinition.GRP_ID = UserGroup.GRP_ID
                                                                   where UserGroup.USR_ID = @userId
                                                                     and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                                     and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))) 
                            and (   (TaskDefinition.USR_ID is NULL) 
                                 or (TaskDefinition.USR_ID = @userId))
                            and (   (TaskDefinition.GRP_IDCus in (select CusGroup.GRP_ID 
                                                                    from CusGroup 
                                                                    join GroupDefinition
                                                                      on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                                   where CusGroup.CUS_ID = @customerId
                                                                     and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                                     and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                                 or (TaskDefinition.CUS_ID = @customerId))
                            and (   LastTaskLog.TL_STATUS is null 
                                 or LastTaskLog.TL_STATUS in (@task_NotStarted, @task_InProgress) 
                                 or LastTaskLog.APP_ID = @activityInternalId )
                          )
                   )
              )
         and (   (AppointmentStepAssignment.ORD_TID is null)
              or (   (AppointmentStepAssignment.FRM_ID is not null)
                  or (AppointmentStepAssignment.TD_ID is not null)
                  or EXISTS(select 1                                 
                              from Order_tab
                             where Order_tab.ORD_TID = AppointmentStepAssignment.ORD_TID
                               and Coalesce(date(Order_tab.ORD_ValidFrom), date(@currentDateTime)) <= date(@currentDateTime) 
                               and Coalesce(date(Order_tab.ORD_ValidTill), date(@currentDateTime)) >= date(@currentDateTime)
                               and Order_tab.ORD_Status = @ordStatus
                               and  Exists (select 1 from CustomerST
                                                        join User_TabST
                                                          on User_tabST.ST_ID = CustomerST.ST_ID
                                                         and User_tabST.Usr_id = @userId
                                                    where CustomerST.ST_ID = Order_tab.ST_ID
                                                      and CustomerST.Cus_id = @customerId)
                               and (   (Order_tab.CUS_ID in (select CustomerHieST.CUS_ID 
                                                               from Customer as CustomerHie 
                                                                 join CustomerST as CustomerHieST  
                                                                   on CustomerHieST.CUS_ID = CustomerHie.CUS_ID
                                                                  and CustomerHieST.ST_ID = Order_tab.ST_ID
                                                              where (select OrderCustomerST.CST_IDPath 
                                                                       from CustomerST as OrderCustomerST 
                                                                      where OrderCustomerST.CUS_ID = @customerId
                                                                        and OrderCustomerST.ST_ID = Order_tab.ST_ID) like (CustomerHieST.CST_IDPath || '%') 
                                                            ))
                                    or (Order_tab.CUS_ID is null))
                               and (   (Order_tab.GRP_IDCus in (select CusGroup.GRP_ID       
                                                                  from CusGroup
                                                                  join GroupDefinition
                                                                    on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                                 where CusGroup.CUS_ID = @customerId
                                                                   and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                                   and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                                    or (Order_tab.GRP_IDCus is NULL))
                               and (   (Order_tab.GRP_IDUsr in (select UserGroup.GRP_ID       
                                                                  from UserGroup
                                                                  join GroupDefinition
                                                                    on GroupDefinition.GRP_ID = UserGroup.GRP_ID
                                                                 where UserGroup.USR_ID = @userId
                                                                   and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                                   and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                                    or (Order_tab.GRP_IDUsr is NULL))
                               and (   (not exists (select 1 
                                                      from DocumentTypeConfiguration 
                                                     where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                                                       and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type))
                                    or (exists (select 1 
                                                  from DocumentTypeConfiguration 
                                                     join CusGroup
                                                       on CusGroup.GRP_ID = DocumentTypeConfiguration.GRP_IDCus_AllowCreate
                                                      and CusGroup.CUS_ID = @customerId
                                                     join GroupDefinition
                                                       on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                 where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                                                   and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                                                   and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                   and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                                    or (exists (select 1 
                                                from DocumentTypeConfiguration 
                                               where DocumentTypeConfiguration.CL_ID = @orderTypeClId
                                                 and DocumentTypeConfiguration.CL_Key = Order_tab.ORD_Type
                                                   and DocumentTypeConfiguration.GRP_IDCus_AllowCreate is null))
                                   )
                           )
                  )
              )
         and (   (AppointmentStepAssignment.MTD_ID is null)
              or (   (AppointmentStepAssignment.FRM_ID is not null)
                  or (AppointmentStepAssignment.TD_ID is not null)
                  or (AppointmentStepAssignment.ORD_TID is not null)
                  or EXISTS(select 1     
                           from MonitoringDef
                          where MonitoringDef.MTD_ID = AppointmentStepAssignment.MTD_ID
                            and (   (date(MonitoringDef.MTD_TILL) >= date(@currentDateTime))
                                 or 
                                    (MonitoringDef.MTD_TILL is NULL))
                            and (   (date(MonitoringDef.MTD_FROM) <= date(@currentDateTime))
                                 or 
                                    (MonitoringDef.MTD_FROM is NULL))
                            and (   (MonitoringDef.GRP_IDCUS in (select CusGroup.GRP_ID       
                                                                   from CusGroup
                                                                   join GroupDefinition
                                                                     on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                                  where CUS_ID = @customerId
                                                                    and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                                    and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                                 or (MonitoringDef.GRP_IDCUS is NULL))
                            and  Exists (select 1 from CustomerST
                                                   join User_TabST
                                                      on User_tabST.ST_ID = CustomerST.ST_ID
                                                         and User_tabST.Usr_id = @userId
                                                  where CustomerST.ST_ID = MonitoringDef.ST_ID
                                                         and CustomerST.Cus_id = @customerId)
                         )
                  )
              )
         and (   (AppointmentStepAssignment.PLG_ID is null)
              or (   (AppointmentStepAssignment.FRM_ID is not null)
                  or (AppointmentStepAssignment.TD_ID is not null)
                  or (AppointmentStepAssignment.ORD_TID is not null)
                  or (AppointmentStepAssignment.MTD_ID is not null)
                  or EXISTS(select 1     
                           from Planogram
                           left outer join GroupDefinition
                             on GroupDefinition.GRP_ID = Planogram.GRP_IDCus
                          where Planogram.PLG_ID = AppointmentStepAssignment.PLG_ID
                            and (   (date(Planogram.PLG_VALIDTILL) >= date(@currentDateTime))
                                 or 
                                    (Planogram.PLG_VALIDTILL is NULL))
                            and (   (date(Planogram.PLG_VALIDFROM) <= date(@currentDateTime))
                                 or 
                                    (Planogram.PLG_VALIDFROM is NULL))
                            and (    Planogram.GRP_IDCus is null
                                 or 
                                    (    Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                     and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                        )
                  )
              )
         and (   (AppointmentStepAssignment.BS_ID is null)
              or (   (AppointmentStepAssignment.FRM_ID is not null)
                  or (AppointmentStepAssignment.TD_ID is not null)
                  or (AppointmentStepAssignment.ORD_TID is not null)
                  or (AppointmentStepAssignment.MTD_ID is not null)
                  or (AppointmentStepAssignment.PLG_ID is not null)
                  or EXISTS(select 1     
                              from BookingSheet
                             where BookingSheet.BS_ID = AppointmentStepAssignment.BS_ID
                               and (     (BookingSheet.CUS_ID = @customerId) 
                                      or (BookingSheet.GRP_IDCus is not null
                                          and exists (select 1 
                                                      from CusGroup
                                                      join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                      where CusGroup.CUS_ID = @customerId
                                                      and CusGroup.GRP_ID = BookingSheet.GRP_IDCus
                                                      and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                      and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime))) 
                                      or (BookingSheet.BS_CustomerHQ is not null
                                            and exists ( select 1
                                                          from CustomerSTParentChildView
                                                          where CustomerSTParentChildView.ChildCusId = @customerId
                                                             and CustomerSTParentChildView.SalesTeamId = BookingSheet.ST_ID
                                                             and CustomerSTParentChildView.ParentCusId = BookingSheet.BS_CustomerHQ )
                                         ) 
                                      or (    BookingSheet.CUS_ID is null 
                                          and BookingSheet.GRP_IDCus is null
                                          and BookingSheet.BS_CustomerHQ is null)
                                         )
                                and (    (date(BookingSheet.BS_ValidTill) >= date(@currentDateTime))
                                      or 
                                         (BookingSheet.BS_ValidTill is NULL))
                                and (    (date(BookingSheet.BS_ValidFrom) <= date(@currentDateTime))
                                      or 
                                         (BookingSheet.BS_ValidFrom is NULL))
                                and ( BookingSheet.ST_ID is not null
                                       and exists (select 1 
                                                   from CustomerST
                                                      join User_TabST
                                                      on User_TabST.ST_ID = CustomerST.ST_ID
                                                         and User_TabST.Usr_id = @userId   
                                                            and CustomerST.Cus_ID = @customerId
                                                            and CustomerST.ST_ID = BookingSheet.ST_ID)
                                    )
                                and BookingSheet.BS_Deactivated = 0
                           )
                  )
             )
         and (   (AppointmentStepAssignment.SFD_ID is null)
              or (   (AppointmentStepAssignment.FRM_ID is not null)
                  or (AppointmentStepAssignment.TD_ID is not null)
                  or (AppointmentStepAssignment.ORD_TID is not null)
                  or (AppointmentStepAssignment.MTD_ID is not null)
                  or (AppointmentStepAssignment.PLG_ID is not null)
                  or (AppointmentStepAssignment.BS_ID is not null)
                  or EXISTS(select 1 
                            from SalesFolderDocument
                            where SalesFolderDocument.SFD_ID = AppointmentStepAssignment.SFD_ID
                            and ( 1=1 
      and (   ( SalesFolderDocument.USR_ID is null 
                or SalesFolderDocument.USR_ID = @userId) 
          and (SalesFolderDocument.GRP_IDUsr is null
                or SalesFolderDocument.GRP_IDUsr in (select UserGroup.GRP_ID 
                                                         from UserGroup
                                                         join GroupDefinition 
                                                           on GroupDefinition.GRP_ID = UserGroup.GRP_ID
                                                        where UserGroup.USR_ID = @userId
                                                          and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                          and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))))
      
         and (   (@SFSelectedRoute is null)
              or (    (   SalesFolderDocument.ROU_ID is null 
                       or SalesFolderDocument.ROU_ID = @SFSelectedRoute)
                  and (   SalesFolderDocument.GRP_IDRoute is null
                       or (SalesFolderDocument.GRP_IDRoute in (select RouteGroup.GRP_ID
                                                                 from RouteGroup
                                                                      join GroupDefinition
                                                                        on GroupDefinition.GRP_ID = RouteGroup.GRP_ID
                                                                       and GroupDefinition.GRP_IntType = @groupTypeRoute
                                                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder)
                                                                where RouteGroup.ROU_ID = @SFSelectedRoute)
                          )
                       )
                  and exists (select 1
                                from SalesFolderDocumentST
                                     join Route
                                       on Route.ST_ID = SalesFolderDocumentST.ST_ID
                               where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID
                                 and Route.ROU_ID = @SFSelectedRoute
                              )
                  )
             )
         and exists (select 1
                       from SalesFolderDocumentST 
                            join User_tabST
                              on User_tabST.USR_ID = @userId
                             and User_tabST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)
         and exists (select 1
                       from SalesFolderDocumentST 
                            join CustomerST
                              on CustomerST.CUS_ID = @customerId
                             and CustomerST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)
         and (   (date(SalesFolderDocument.SFD_ValidTill) >= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidTill is NULL))
         and (   (date(SalesFolderDocument.SFD_ValidFrom) <= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidFrom is NULL))
         and (   (SalesFolderDocument.MA_ID is null)
              or (exists (select 1 
                            from MarkActRow
                               join Product 
                                 on Product.PRD_ID = MarkActRow.PRD_ID
                           where MarkActRow.MA_ID = SalesFolderDocument.MA_ID)))
         and (   (SalesFolderDocument.CUS_ID = @customerId) 
              or (SalesFolderDocument.GRP_IDCus in (select CusGroup.GRP_ID 
                                                      from CusGroup
                                                      join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                     where CusGroup.CUS_ID = @customerId
                                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))) 
              or (SalesFolderDocument.MA_ID in (select MarkAct.MA_ID 
                                                  from MarkAct
                                                 where MarkAct.GRP_IDCus in (select CusGroup.GRP_ID 
                                                                               from CusGroup
                                                                               join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                                              where CusGroup.CUS_ID = @customerId
                                                                                and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                                                and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder)))) 
              or (    SalesFolderDocument.CUS_ID is null 
                  and SalesFolderDocument.GRP_IDCus is null 
                  and SalesFolderDocument.MA_ID is null)
              or (SalesFolderDocument.CUS_ID in (select CustomerHieST.CUS_ID
                                                from CustomerST as CusST1
                                                join CustomerST as CustomerHieST
                                                on CustomerHieST.ST_ID = CusST1.ST_ID
                                                and CusST1.CST_IDPath like CustomerHieST.CST_IDPath || '%'
                                                where CusST1.CUS_ID = @customerId
                                                and CusST1.ST_ID in (select SalesFolderDocumentST.ST_ID
                                                from SalesFolderDocumentST
                                                where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID) 
                                                 ))
                 ))
                           )
                  )
              )";

      internal ActivityStepAssignmentCollection(int activityStepInternalId, CustomerActivity activity)
         : base("ASA_ID", DataSourceStatement, "AND AS_ID = @activityStepInternalId" + OnlyCorrectAssigmentStep,
            new DbParameter[]
            {
               new DbIntParameter("activityStepInternalId", activityStepInternalId),
               new DbStringParameter("listAvailableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit), true),
               new DbDateParameter("currentDateTime", activity.ActualDatabaseStatus == ActivityStatus.InProgress?CurrentDateTime.Instance.Get():activity.Start),
               new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
               new DbIntParameter("activityInternalId", activity.GetActivityInternalId()),
               new DbStringParameter("ordStatus", OrderTemplate.StatusIdentifier, true),
               new DbIntParameter("taskIntType", TaskCollection.IntTypeTask),
               new DbIntParameter("userId", activity.User.UserInternalId),
               new DbIntParameter("SFSelectedRoute", activity.User.RouteInternalId),
               new DbIntParameter("groupTypeRoute", (int)GroupType.Route),
               new DbIntParameter("orderTypeClId", (int)CodelistItemId.OrderType),
               new DbIntParameter("task_NotStarted", (int)TaskStatus.NotStarted),
               new DbIntParameter("task_InProgress", (int)TaskStatus.InProgress),
               new DbDateParameter("currentDateTimeSalesFolder", CurrentDateTime.Instance.Get())
            })
      {
         // Created before the fields are set, and used only later by Load.
         _activityStepAssignmentFactory = new ActivityStepAssignmentFactory();
         // Sort keys in priority order. The first is the assignment's sequence number, ascending.
         // The second is a flag that is 0 when a display name exists and 1 when none does, which
         // puts named rows ahead of unnamed ones within the same sequence number. The third is the
         // name itself, ascending. The name is the first non-null value of task subject, form
         // name, monitoring name, order template name and sales folder description, so a row with
         // both a task and a form sorts by the task subject. Example: at sequence number 2, a form
         // named "B" sorts before a booking-sheet row, which has no name in this list and gets
         // flag 1.
         SetItemsOrder(new SortingDescription("AppointmentStepAssignment.ASA_SeqNo", SortingDirection.Ascending),
            new SortingDescription(@"case when coalesce(TaskDefinition.TD_Subject, Form.FRM_Name, MonitoringDef.MTD_Name, Order_tab.ORD_TemplateName, SalesFolderDocument.SFD_Description) is null then 1 else 0 end", SortingDirection.Ascending),
            new SortingDescription(@"coalesce(TaskDefinition.TD_Subject, Form.FRM_Name, MonitoringDef.MTD_Name, Order_tab.ORD_TemplateName, SalesFolderDocument.SFD_Description)", SortingDirection.Ascending));

         // Stored after the base call because the base constructor runs first. These values are
         // used only by LoadItems and Load, not during construction.
         _activityStepInternalId = activityStepInternalId;
         _activity = activity;
      }

      /// <summary>
      /// Looks an item up by its ASA_ID through the base collection. That id space is the one
      /// declared as the key column in the constructor.
      /// </summary>
      public ActivityStepAssignment GetAcitivityStepAssignment(int activityStepAssignmentInternalId)
      {
         return GetObjectByInternalId(activityStepAssignmentInternalId);
      }

      /// <summary>
      /// Returns the item at a position in the order set by SetItemsOrder: sequence number first,
      /// then named rows before unnamed ones, then by name.
      /// </summary>
      public ActivityStepAssignment GetAcitivityStepAssignmentAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// Loads items through a caller-supplied filter builder and returns whatever the base
      /// LoadItems yields for that builder.
      /// </summary>
      public IEnumerable<int> LoadItems(ActivityStepAssignmentCollectionFilterBuilder filterBuilder)
      {
         // This must run before base.LoadItems, so that the builder's parameters already reflect
         // this collection's activity when the base uses the builder.
         filterBuilder.SetFilterParamters(_activity);
         return base.LoadItems(filterBuilder);
      }

      /// <summary>
      /// Override of the base hook that produces a single item from its id. The query is not
      /// repeated here. The factory receives the owning step id, the assignment id and the
      /// activity, so that an item can resolve its own linked object.
      /// </summary>
      protected override ActivityStepAssignment Load(int activityStepAssignmentInternalId)
      {
         // One call creates one new assignment object. Nothing is cached at this level; any reuse
         // of items would happen in the base collection.
         return _activityStepAssignmentFactory.CreateAssignment(_activityStepInternalId, activityStepAssignmentInternalId, _activity);
      }
   }

}
