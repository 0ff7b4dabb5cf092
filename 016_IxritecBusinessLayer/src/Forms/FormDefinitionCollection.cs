/*
 * Loads form definitions by appending fixed SQL condition fragments, each beginning with "and", to
 * a query over the Form table, and binds values to their @-placeholders through named Db
 * parameters. Each constructor picks the fragments and parameters for one usage scenario. It keeps
 * the user, customer and activity that every loaded FormDefinition receives. LoadItems turns
 * FormDefinitionSorting values into SortingDescription objects, sets them as the item order and
 * calls the base loader. A FormDefinitionCollectionFilterBuilder can be passed to add further
 * "and" fragments, some of which read placeholders that only the collection's constructor binds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Recommendations;

namespace Ixritec.BusinessLayer.Forms
{
   /// <summary>
   /// Each constructor passes the key name FRM_ID, the name Form and the concatenated fragment text
   /// to the base. Because every fragment starts with "and", the order of concatenation does not
   /// change which rows match.
   /// </summary>
   public class FormDefinitionCollection : BusinessObjectCollection<int,FormDefinition>
   {
      /// <summary>
      /// Drops every form flagged as hidden in lists, whatever activity it is used for.
      /// </summary>
      const string OnlyIsNotHiddenFormStatement = @"
         and (Form.FRM_HIDDENINLIST = 0)";

      const string OnlyIsNotHiddenFormForActivityStatement = @"
         and (   Form.FRM_HIDDENINLIST = 0
              or (
                       Form.FRM_HIDDENINLIST = 1
                   and exists (select 1 from FormAppointmentTypeAssignment
                               where Form.FRM_ID = FormAppointmentTypeAssignment.FRM_ID
                                 and FormAppointmentTypeAssignment.APP_Type = @appType)
                  )
             )";
      const string OnlyValidFormStatement = @"
         and (   (date(Form.FRM_EXPIRES) >= date(@currentDateTimeForm))
              or 
                 (Form.FRM_EXPIRES is NULL))
         and (   (date(Form.FRM_START) <= date(@currentDateTimeForm))
              or 
                 (Form.FRM_START is NULL))";

      const string OnlyAvailableAtStatement = @"
         and Form.FRM_AvailableAt = @listAvailableAt";

      const string OnlyAvailableVisitAndTaskAtStatement = @"
         and Form.FRM_AvailableAt in (@listAvailableVisitAt, @listAvailableTaskAt)";

      const string OnlyCustomerStatement = @"
         and (   (Form.GRP_IDCus in (select CusGroup.GRP_ID 
                                       from CusGroup
                                       join GroupDefinition
                                         on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                      where CusGroup.CUS_ID = @customerId
                                        and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeForm)) <= date(@currentDateTimeForm) 
                                        and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeForm)) >= date(@currentDateTimeForm)))
              or (Form.GRP_IDCus is NULL))";

      /// <summary>
      /// Needs a sales team that is linked both to the customer through CustomerST and to the user
      /// through User_TabST. Since Form.ST_ID = NULL is never true in SQL, forms without a sales
      /// team never pass this fragment.
      /// </summary>
      const string OnlyFormDefinitionSTStatement = @"
         and  Exists (select 1 from CustomerST
                        join User_TabST
                           on User_tabST.ST_ID = CustomerST.ST_ID
                              and User_tabST.Usr_id = @userId
                       where CustomerST.ST_ID = Form.ST_ID
                              and CustomerST.Cus_id = @customerId)";

      /// <summary>
      /// Excludes forms tied to a route or to a route group.
      /// </summary>
      const string OnlyFormNotAssignedToRoute = @"
         and Form.ROU_ID is NULL
         and Form.GRP_IDRoute is NULL";
      const string MandatoryFormCaseStatement = @"
         case when Form.FRM_AvailableAt = @availableAtVisit and Form.FRM_HIDDENINLIST = 1
              then exists (select 1 from FormAppointmentTypeAssignment
                           where Form.FRM_ID = FormAppointmentTypeAssignment.FRM_ID
                             and FormAppointmentTypeAssignment.APP_Type = @appType
                             and FormAppointmentTypeAssignment.FATA_Mandatory = 1)
              else Form.FRM_Mandatory
         end";

      const string OnlyVisibleFormForActivityTypeStatement = @"
         and (   Form.FRM_HIDDENINLIST = 0
              or (
                       Form.FRM_HIDDENINLIST = 1
                   and (exists (select 1 from FormAppointmentTypeAssignment
                               where Form.FRM_ID = FormAppointmentTypeAssignment.FRM_ID
                                 and FormAppointmentTypeAssignment.APP_Type = @appType)
                        or (exists (select 1
                                      from AppointmentStepAssignment AppointmentStepAssignment
                                      join AppointmentStep AppointmentStep on AppointmentStepAssignment.AS_ID = AppointmentStep.AS_ID
                                      join AppointmentStepGroup AppointmentStepGroup on AppointmentStep.ASG_ID = AppointmentStepGroup.ASG_ID
                                      join AppointmentSubtype AppointmentSubtype on AppointmentStepGroup.AST_ID = AppointmentSubtype.AST_ID
                                     where AppointmentStepAssignment.FRM_ID = Form.FRM_ID
                                       and AppointmentSubtype.APP_TYPE = @appType))
                       )
                  )
             )";

      /// <summary>
      /// Customer passed to each loaded FormDefinition; it is null for the outside-visit
      /// constructor.
      /// </summary>
      private readonly Customer _customer;
      /// <summary>
      /// User passed to each loaded FormDefinition, taken either from the caller or from the
      /// activity.
      /// </summary>
      private readonly User _user;

      /// <summary>
      /// <para>A constructor for Form sales service. </para>
      /// <para>It's fetching: </para>
      /// <para>sales service forms available outside visit</para>  
      /// </summary>
      /// <param name="user">is a User, it's not null.</param>
      internal FormDefinitionCollection(User user) : base("FRM_ID",
                                                          "Form",
                                                          string.Concat(OnlyIsNotHiddenFormStatement,
                                                                        OnlyValidFormStatement,
                                                                        OnlyAvailableAtStatement,
                                                                        OnlyFormNotAssignedToRoute,
                                                                        @"
         and Not Exists (select 1 from FormRows 
                           join FormLastAnswer 
                              on FormRows.FQ_ID = FormLastAnswer.FQ_ID                           
                                and FormLastAnswer.FRM_ID = FormRows.FRM_ID                                 
                                and FormLastAnswer.USR_ID = @userId                                 
                                and FormLastAnswer.CUS_ID is null    
                                and FormLastAnswer.FLA_Answer = FormRows.FR_StopAnswer
                            where FormRows.FRM_ID = Form.FRM_ID and FormRows.FR_StopAnswer is not null)"
                                                                        ),
                                                          new DbIntParameter("userId", user.UserInternalId),
                                                          new DbDateParameter("currentDateTimeForm", CurrentDateTime.Instance.Get()),
                                                          new DbIntParameter("customerId"),
                                                          new DbStringParameter("listAvailableAt", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.OutsideVisit)),
                                                          new DbStringParameter("availableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit)),
                                                          new DbIntParameter("appType"))
      {
         // The stop-answer clause above drops a form once this user has a last answer with no
         // customer (CUS_ID null) that equals the stop answer of one of the form's rows. There is
         // no customer or activity here, so loaded definitions get null for both.
         _customer = null;
         CurrentActivity = null;
         _user = user;
      }

      /// <summary>
      /// <para>A constructor for Forms app. </para>
      /// <para>It's fetching: </para>
      /// <para>forms which are assigned to visit directly</para>
      /// <para>forms, which are assigned to customer's groups, customer must specify valid form for him </para>
      /// <para>form which are assigned to any salesteam</para>
      /// </summary>
      /// <param name="customer"></param>
      /// <param name="activity"></param>
      /// <param name="onlyVisibleForms">
      /// <para>It's a flag which tells to constructor if collection must include only visible forms available at visit</para>
      /// <para>When it's false, forms available at visit or driven by task are included, hidden ones too</para>
      /// </param>
      internal FormDefinitionCollection(Customer customer, CustomerActivity activity, bool onlyVisibleForms) : base("FRM_ID",
                                                                                                                    "Form",
                                                                                                                    string.Concat(OnlyValidFormStatement,
                                                                                                                                  OnlyCustomerStatement,
                                                                                                                                  OnlyFormDefinitionSTStatement,
                                                                                                                                  OnlyFormNotAssignedToRoute,
                                                                                                                                  @"
         and Not Exists (select 1 from FormRows 
                           join FormLastAnswer 
                              on FormRows.FQ_ID = FormLastAnswer.FQ_ID                           
                                and FormLastAnswer.FRM_ID = FormRows.FRM_ID                                 
                                and FormLastAnswer.USR_ID = @userId                                 
                                and FormLastAnswer.CUS_ID = @customerId    
                                and FormLastAnswer.FLA_Answer = FormRows.FR_StopAnswer
                            where FormRows.FRM_ID = Form.FRM_ID and FormRows.FR_StopAnswer is not null)"
                                                                                                                                  ),
                                                                                                                    new DbDateParameter("currentDateTimeForm", CurrentDateTime.Instance.Get()),
                                                                                                                    new DbIntParameter("customerId", customer.CustomerInternalId),
                                                                                                                    new DbIntParameter("userId", activity.User.UserInternalId),
                                                                                                                    new DbStringParameter("availableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit)),
                                                                                                                    new DbIntParameter("appType", activity.Type.CodelistItemInternalId))
      {
         // Both branches add an availability condition, because the base text of this constructor
         // has none. With the flag set, only visit forms are kept, and hidden ones only through
         // their activity-type assignment. Without it, visit and task-driven forms are kept,
         // hidden ones included. In both cases the stop-answer clause applies per customer, using
         // @customerId.
         if (onlyVisibleForms)
         {
            // Uses @appType, which the base call already bound from activity.Type.
            AddDefaultCondition(OnlyIsNotHiddenFormForActivityStatement);
            // @listAvailableAt is not bound in the base call here, so the parameter is supplied
            // together with the condition that uses it.
            AddDefaultCondition(OnlyAvailableAtStatement,
                                new DbStringParameter("listAvailableAt",
                                                      FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit)));
         }
         else
         {
            // Binds both availability codes that the two-value fragment needs.
            AddDefaultCondition(OnlyAvailableVisitAndTaskAtStatement,
                                new DbStringParameter("listAvailableVisitAt",
                                                      FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit)),
                                new DbStringParameter("listAvailableTaskAt",
                                                      FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.DrivenByTask)));
         }
         // The activity was already dereferenced in the base call, so it must be non-null. The
         // user comes from the activity and not from a separate argument.
         _customer = customer;
         CurrentActivity = activity;
         _user = activity.User;
      }


      /// <summary>
      /// <para>A constructor for access to forms for different occasions</para>
      /// <para> implemented e.g. for sales service form collection filter on defined occasion</para>
      /// </summary>
      /// <param name="user"></param>
      /// <param name="customer"></param>
      /// <param name="activity"></param>
      /// <param name="formAvailableAt"></param>
      internal FormDefinitionCollection(User user,
                                        Customer customer,
                                        CustomerActivity activity,
                                        FormAvailableAt formAvailableAt) : base("FRM_ID",
                                                                                "Form",
                                                                                string.Concat(OnlyValidFormStatement,
                                                                                              OnlyAvailableAtStatement,
                                                                                              OnlyFormNotAssignedToRoute),
                                                                                new DbDateParameter("currentDateTimeForm", CurrentDateTime.Instance.Get()),
                                                                                new DbIntParameter("appType", activity?.Type.CodelistItemInternalId),
                                                                                new DbStringParameter("availableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit)),
                                                                                new DbStringParameter("listAvailableAt", FormAvailableAtToDbValueConverter.GetDbIdentifier(formAvailableAt)))
      {
         // There is no customer or sales-team fragment here, so the customer only travels to the
         // loaded definitions. The activity may be null, which gives a null @appType.
         _customer = customer;
         CurrentActivity = activity;
         _user = user;
      }

      /// <summary>
      /// <para>A constructor for access to forms for different occasions</para>
      /// <para> implemented e.g. for supra group's sales service</para>
      /// </summary>
      /// <param name="activity"></param>
      /// <param name="formAvailableAt"></param>
      internal FormDefinitionCollection(CustomerActivity activity,
                                        FormAvailableAt formAvailableAt) : base("FRM_ID",
                                                                                "Form",
                                                                                string.Concat(OnlyValidFormStatement,
                                                                                              OnlyCustomerStatement,
                                                                                              OnlyAvailableAtStatement,
                                                                                              OnlyFormNotAssignedToRoute),
                                                                                new DbDateParameter("currentDateTimeForm", CurrentDateTime.Instance.Get()),
                                                                                new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
                                                                                new DbIntParameter("appType", activity.Type.CodelistItemInternalId),
                                                                                new DbStringParameter("availableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit)),
                                                                                new DbStringParameter("listAvailableAt", FormAvailableAtToDbValueConverter.GetDbIdentifier(formAvailableAt)))
      {
         // The customer and user both come from the activity, which must be non-null because its
         // Customer and Type are read in the base call.
         _customer = activity.Customer;
         CurrentActivity = activity;
         _user = activity.User;
      }


      /// <summary>
      /// <para>A constructor for previewing forms of a customer. </para>
      /// <para>It's fetching forms available at formAvailableAt for the customer and the user's sales
      /// teams, valid at validAt (now when null), with hidden ones only when assigned to the activity
      /// type.</para>
      /// </summary>
      internal FormDefinitionCollection(User user,
                                        Customer customer,
                                        FormAvailableAt formAvailableAt,
                                        Codelists.CodelistItem activityType,
                                        DateTime? validAt) : base("FRM_ID",
                                                                  "Form",
                                                                  string.Concat(OnlyValidFormStatement,
                                                                                OnlyCustomerStatement,
                                                                                OnlyFormDefinitionSTStatement,
                                                                                OnlyAvailableAtStatement,
                                                                                OnlyVisibleFormForActivityTypeStatement,
                                                                                OnlyFormNotAssignedToRoute),
                                                                  new DbDateParameter("currentDateTimeForm", validAt ?? CurrentDateTime.Instance.Get()),
                                                                  new DbIntParameter("customerId", customer.CustomerInternalId),
                                                                  new DbIntParameter("userId", user.UserInternalId),
                                                                  new DbIntParameter("appType", activityType?.CodelistItemInternalId),
                                                                  new DbStringParameter("availableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit)),
                                                                  new DbStringParameter("listAvailableAt", FormAvailableAtToDbValueConverter.GetDbIdentifier(formAvailableAt)))
      {
         // validAt lets a preview evaluate validity and group windows on another day, and null
         // means now. activityType only feeds @appType, so no activity is stored and
         // CurrentActivity stays null.
         _customer = customer;
         CurrentActivity = null;
         _user = user;
      }


      /// <summary>
      /// Given to every FormDefinition this collection loads. It is null for the first and last
      /// constructors, and may be null for the three-argument occasion constructor.
      /// </summary>
      internal CustomerActivity CurrentActivity { get; }


      /// <summary>
      /// Looks a definition up through the base collection by its FRM_ID value.
      /// </summary>
      public FormDefinition GetFormDefinition(int formDefinitionInternalId)
      {
         return this.GetObjectByInternalId(formDefinitionInternalId);
      }

      /// <summary>
      /// Positional access to the definitions in their loaded order.
      /// </summary>
      public FormDefinition GetDefinitionAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// Sorting is set on the collection before base.LoadItems runs, because the base call itself
      /// takes no sort argument. Called with no sortings, it sets an empty order.
      /// </summary>
      public IEnumerable<int> LoadItems(params FormDefinitionSorting[] sortings)
      {
         var refinedSortings = GetSortings(sortings);
         SetItemsOrder(refinedSortings);
         return base.LoadItems();
      }

      /// <summary>
      /// Maps each requested sorting, in the given order, to one or two SortingDescription entries.
      /// Values that no branch handles add nothing, and an empty array yields an empty list.
      /// </summary>
      private static List<SortingDescription> GetSortings(FormDefinitionSorting[] sortings)
      {
         var refinedSortings = new List<SortingDescription>();
         foreach (var sorting in sortings)
         {
            if (sorting == FormDefinitionSorting.FormDefinitionNameAscending)
            {
               refinedSortings.Add(new SortingDescription("FRM_NAME", SortingDirection.Ascending));
            }
            else if (sorting == FormDefinitionSorting.FormDefinitionNameDescending)
            {
               refinedSortings.Add(new SortingDescription("FRM_NAME", SortingDirection.Descending));
            }
            else if (sorting == FormDefinitionSorting.FormDefinitionActivityMandatoryAscending)
            {
               // The activity-mandatory and day-mandatory sortings below both map to the same CASE
               // expression, so they order the same way.
               refinedSortings.Add(new SortingDescription(MandatoryFormCaseStatement, SortingDirection.Ascending));
            }
            else if (sorting == FormDefinitionSorting.FormDefinitionActivityMandatoryDescending)
            {
               refinedSortings.Add(new SortingDescription(MandatoryFormCaseStatement, SortingDirection.Descending));
            }
            else if (sorting == FormDefinitionSorting.FormDefinitionDayMandatoryAscending)
            {
               refinedSortings.Add(new SortingDescription(MandatoryFormCaseStatement, SortingDirection.Ascending));
            }
            else if (sorting == FormDefinitionSorting.FormDefinitionDayMandatoryDescending)
            {
               refinedSortings.Add(new SortingDescription(MandatoryFormCaseStatement, SortingDirection.Descending));
            }
            else if (sorting == FormDefinitionSorting.FormDefinitionCustomerGroupAscending)
            {
               // Forms with a customer group give 0 and sort before forms without one, which give
               // 1. For example, groups on forms 7 and 3 and none on form 5 give the order 3, 7,
               // 5.
               refinedSortings.Add(new SortingDescription("case when GRP_IDCus is null then 1 else 0 end", SortingDirection.Ascending));
               // The FRM_ID tiebreak makes the order within each half stable between loads.
               refinedSortings.Add(new SortingDescription("FRM_ID", SortingDirection.Ascending));
            }
         }
         return refinedSortings;
      }


      /// <summary>
      /// Same as the plain overload, but the builder's filters are passed to the base loader
      /// alongside the default conditions.
      /// </summary>
      public IEnumerable<int> LoadItems(FormDefinitionCollectionFilterBuilder filterBuilder,
                                        params FormDefinitionSorting[] sortings)
      {
         var refinedSortings = GetSortings(sortings);
         SetItemsOrder(refinedSortings);
         return base.LoadItems(filterBuilder);
      }


      /// <summary>
      /// Called by the base collection for each key; every definition shares this collection's
      /// user, activity and customer.
      /// </summary>
      protected override FormDefinition Load(int primaryKey)
      {
         return new FormDefinition(primaryKey, _user, CurrentActivity, _customer);
      }
   }

   /// <summary>
   /// Each method adds one SQL fragment starting with "and" as a Filter, with its own parameters
   /// where it has any. Several fragments read placeholders bound only by the collection's
   /// constructor, so they work only with a collection that binds them.
   /// </summary>
   public class FormDefinitionCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      const string OnlyMandatoryFormStatement = @"
         and (   (Form.FRM_AvailableAt <> @availableAtVisit and Form.FRM_Mandatory = 1)
                    or (Form.FRM_AvailableAt = @availableAtVisit and Form.FRM_HIDDENINLIST = 0 and Form.FRM_Mandatory = 1)
                    or (Form.FRM_AvailableAt = @availableAtVisit and Form.FRM_HIDDENINLIST = 1 and exists (select 1 from FormAppointmentTypeAssignment
                                                                                  where Form.FRM_ID = FormAppointmentTypeAssignment.FRM_ID
                                                                                    and FormAppointmentTypeAssignment.APP_Type = @appType
                                                                                    and FormAppointmentTypeAssignment.FATA_Mandatory = 1)
                   )
             )";
      const string OnlyNotAnsweredOnActivityStatement = @"
         and Form.FRM_ID in (select FormNotAnswer.FRM_ID
                               from Form as FormNotAnswer
                                 left join FormAnswer 
                                   on    FormAnswer.FRM_ID = FormNotAnswer.FRM_ID 
                                     and FormAnswer.APP_ID = @filterNActivityId
                                     and FormAnswer.FA_STATUS <> @filterNFormStatusId
                              where FormNotAnswer.FRM_ID = Form.FRM_ID
                                and FormAnswer.APP_ID is null)";
      const string OnlyAnsweredOnActivityStatement = @"
         and Form.FRM_ID in (select FormAnswer.FRM_ID
                               from FormAnswer
                              where FormAnswer.APP_ID = @filterActivityId
                                and FormAnswer.FA_STATUS <> @filterFormDelayedStatusId)";
      /// <summary>
      /// Forms with no sales team are kept alongside those of the given team.
      /// </summary>
      const string OnlyFormsAssignedToSalesTeamStatement = @"
         and (    Form.ST_ID is null
               or Form.ST_ID = @salesTeamId)";
      /// <summary>
      /// Keeps only forms whose FRM_AssignableOnFE flag is 1.
      /// </summary>
      const string OnlyFormsAssignableOnFeStatement = @"
         and Form.FRM_AssignableOnFE = 1";

      const string OnlyFormsRelevantToRecommendationStatement = @"
         and EXISTS( select 1
                       from RecommendationType
                       join Recommendation
                         on Recommendation.RECT_ID = RecommendationType.RECT_ID
                        and Recommendation.REC_ID = @recommendationInternalId
                       join RecommendationTypeFormAssignment
                         on RecommendationTypeFormAssignment.RECT_ID = RecommendationType.RECT_ID
                      where RecommendationTypeFormAssignment.FRM_ID = Form.FRM_ID
                        and (   RecommendationType.GRP_IDUsr is null
                             or exists(    select 1
                                             from UserGroup
                                       inner join GroupDefinition GroupDefinition
                                               on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                              and GroupDefinition.GRP_INTTYPE = 3
                                              and date(Coalesce(GroupDefinition.GRP_FROM, date(@currentDateTimeForm))) <= date(@currentDateTimeForm)
                                              and date(Coalesce(GroupDefinition.GRP_TILL, date(@currentDateTimeForm))) >= date(@currentDateTimeForm)
                                            where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                              and UserGroup.USR_ID = @recommendationUserId)))";


      const string OnlyDeployedFormsStatement = @"
         and exists (select 1 
                      from ActiveDeployment 
                    where Form.FRM_ID = ActiveDeployment.FRM_ID
                    and ActiveDeployment.CUS_ID = @customerId
                    and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTimeForm))
                         or (ActiveDeployment.AD_ValidTill is NULL))
                    and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTimeForm))
                         or (ActiveDeployment.AD_ValidFrom is NULL)
                        ))";

      /// <summary>
      /// Keeps only forms whose FRM_Enabled flag is 1.
      /// </summary>
      const string OnlyEnabledFormsStatement = @"
         and Form.FRM_Enabled = 1";

      /// <summary>
      /// Drops any form that appears in AppointmentStepAssignment for any step.
      /// </summary>
      const string OnlyFormsNotAssignedToActivityStepsStatement = @"
         and not exists ( select 1
                        from AppointmentStepAssignment
                       where AppointmentStepAssignment.FRM_ID = Form.FRM_ID)";


      public void FilterOnlyMandatoryForms()
      {
         AddFilter(new Filter(OnlyMandatoryFormStatement));         
      }

      /// <summary>
      /// The Delayed status value is bound as an int, so answers with that status are ignored when
      /// deciding whether the form is answered.
      /// </summary>
      public void FilterFormsNotAnsweredOnActivity(CustomerActivity activity)
      {
         AddFilter(new Filter(OnlyNotAnsweredOnActivityStatement,
                              new DbIntParameter("filterNActivityId", activity.GetActivityInternalId()),
                              new DbIntParameter("filterNFormStatusId", (int)FormAnswerStatus.Delayed)));
      }

      /// <summary>
      /// Uses its own placeholder names, so it can be added in the same builder as the not-answered
      /// filter without a name clash.
      /// </summary>
      public void FilterFormsAnsweredOnActivity(CustomerActivity activity)
      {
         AddFilter(new Filter(OnlyAnsweredOnActivityStatement,
                              new DbIntParameter("filterActivityId", activity.GetActivityInternalId()),
                              new DbIntParameter("filterFormDelayedStatusId", (int)FormAnswerStatus.Delayed)));
      }

      /// <summary>
      /// Reads SalesTeamInternalId, so salesTeam must be non-null.
      /// </summary>
      public void FilterFormsForSalesTeam(SalesTeam salesTeam)
      {
         AddFilter(new Filter(OnlyFormsAssignedToSalesTeamStatement,
                              new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId)));
      }

      /// <summary>
      /// Adds a fixed filter with no parameters.
      /// </summary>
      public void FilterFormsAssignableOnFe()
      {
         AddFilter(new Filter(OnlyFormsAssignableOnFeStatement));
      }

      /// <summary>
      /// The full-text table builds the filter itself and matches its results against Form.FRM_ID.
      /// </summary>
      public void FilterFormsUsingFulltext(string searchText)
      {
         var table = new FullTextSearchForm();
         AddFilter(table.GetFilter(searchText, "Form.FRM_ID"));
      }

      /// <summary>
      /// Both ids are bound as big integers. The recommendation's user decides group membership,
      /// not the collection's user.
      /// </summary>
      public void FilterFormsRelevantToRecommendation(Recommendation recommendation)
      {
         AddFilter(new Filter(OnlyFormsRelevantToRecommendationStatement,
                              new DbBigIntParameter("recommendationInternalId", recommendation.RecommendationInternalId),
                              new DbBigIntParameter("recommendationUserId", recommendation.User.UserInternalId)));         
      }

      public void FilterDeployedForms()
      {
         AddFilter(new Filter(OnlyDeployedFormsStatement));
      }
      /// <summary>
      /// Adds a fixed filter with no parameters.
      /// </summary>
      public void FilterOnlyEnabledForms()
      {
         AddFilter(new Filter(OnlyEnabledFormsStatement));
      }

      /// <summary>
      /// Adds a fixed filter with no parameters.
      /// </summary>
      public void FilterOnlyFormsNotAssignedToActivitySteps()
      {
         AddFilter(new Filter(OnlyFormsNotAssignedToActivityStepsStatement));
      }
   }
}
