/*
 * Picks the one activity subtype that applies to a given activity type and customer. It runs a
 * single SQL query against the current database context and turns the top row into an
 * ActivitySubType. The query accepts subtypes tied to the customer directly, through a customer
 * group valid today, or through a headquarters customer above it in a sales-team hierarchy.
 * Failing those, it falls back to subtypes tied to nobody.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities.Repository
{
   internal class ActivitySubTypeRepository
   {
      /// <summary>
      /// A subtype with no customer row, no group and no HQ is generic and matches every customer.
      /// The ORDER BY ranks such rows 0 and sorts descending, so any customer-specific match wins
      /// over a generic one, and AST_SeqNo breaks ties, lowest first. The HQ branch matches when
      /// the customer's CST_IDPath in that sales team begins with the HQ's path, so an HQ path P
      /// matches P itself and any longer path starting with P. Group From and Till dates left null
      /// count as open-ended.
      /// </summary>
      private string SelectCustomerActivitySubtype = @"
        select AppointmentSubtype.AST_ID as ActivitySubTypeInternalId,
               AppointmentSubtype.AST_Locked as Locked
        from AppointmentSubtype
        left outer join AppointmentSubtypeCustomer on AppointmentSubtypeCustomer.AST_ID = AppointmentSubtype.AST_ID
        where AppointmentSubtype.APP_TYPE = @appointmentTypeId
         and ( AppointmentSubtypeCustomer.CUS_ID = @customerId
              or (AppointmentSubtype.GRP_IDCus is not null
                  and exists (select 1 
                              from CusGroup
                              join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                              where CusGroup.CUS_ID = @customerId
                               and CusGroup.GRP_ID = AppointmentSubtype.GRP_IDCus
                               and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                               and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime))
                 ) 
              or (AppointmentSubtype.AST_CustomerHQ is not null and AppointmentSubtype.AST_CustomerHQSalesTeam is not null
                  and AppointmentSubtype.AST_CustomerHQ in (select CustomerHie.CUS_ID 
                                                            from Customer as CustomerHie 
                                                            join CustomerST as CustomerHieST on CustomerHieST.CUS_ID = CustomerHie.CUS_ID
                                                                                             and CustomerHieST.ST_ID = AppointmentSubtype.AST_CustomerHQSalesTeam
                                                            where (select SFCustomerST.CST_IDPath 
                                                                   from CustomerST as SFCustomerST 
                                                                   where SFCustomerST.CUS_ID = @customerId
                                                                    and SFCustomerST.ST_ID = CustomerHieST.ST_ID) like (CustomerHieST.CST_IDPath || '%') )
                 )
            or (AppointmentSubtypeCustomer.CUS_ID is null
                and AppointmentSubtype.GRP_IDCus is null
                and AppointmentSubtype.AST_CustomerHQ is null 
                )
           )
       order by case when AppointmentSubtypeCustomer.CUS_ID is null and AppointmentSubtype.GRP_IDCus is null and AppointmentSubtype.AST_CustomerHQ is null then 0 else 1 end desc, AST_SeqNo asc
       limit 1";

      /// <summary>
      /// Returns null when no subtype matches; otherwise builds the result from the single
      /// best-ranked row chosen by the query.
      /// </summary>
      internal ActivitySubType GetActivitySubType(CodelistItem activityType, Customer customer)
      {
         ActivitySubType activitySubType = null;

         // The current time from CurrentDateTime is passed as the date, and date() in the SQL
         // strips its time part, so group validity is judged by calendar day only.
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectCustomerActivitySubtype, true,
            new DbIntParameter("@appointmentTypeId", activityType.CodelistItemInternalId),
            new DbIntParameter("@customerId", customer.CustomerInternalId),
            new DbDateParameter("@currentDateTime", CurrentDateTime.Instance.Get())))
         {
            if (dataReaderRow != null)
            {
               var activitySubtypeInternalId = dataReaderRow.GetIntValue("ActivitySubTypeInternalId").GetValueOrDefault();
               var locked = dataReaderRow.GetBoolValue("Locked").Value;

               activitySubType = new ActivitySubType(activitySubtypeInternalId, locked);
            }
         }

         return activitySubType;
      }
   }
}
