/*
 * Looks up the newest active system form definition for a form placement and builds a
 * FormDefinition from its id. Three queries differ only in how the sales team filters forms:
 * team-specific only, team-specific or global, or global only. A missing row yields null rather
 * than an exception.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Forms.Repository
{
   internal class SystemFormRepository
   {
      /// <summary>
      /// Used for placements other than POS audit; only forms tied to the given sales team qualify,
      /// and the highest FRM_ID wins.
      /// </summary>
      private const string SystemFormStatement = @"
      select Form.FRM_ID as FormDefinitionInternalId
      from Form 
      where Form.FRM_AvailableAt = @systemFormType
        and Form.ST_ID = @st_id
        and Form.FRM_ActiveSystemForm = 1
      order by Form.FRM_ID desc limit 1";

      /// <summary>
      /// POS audit forms may also be global (ST_ID null); the highest FRM_ID wins, whether global
      /// or team-specific.
      /// </summary>
      private const string SystemPosAuditFormStatement = @"
      select Form.FRM_ID as FormDefinitionInternalId
      from Form 
      where Form.FRM_AvailableAt = @systemFormType
        and (   (Form.ST_ID is null)
             or (Form.ST_ID = @st_id))
        and Form.FRM_ActiveSystemForm = 1
      order by Form.FRM_ID desc limit 1";

      /// <summary>
      /// Only global forms qualify, so no sales team parameter is bound.
      /// </summary>
      private const string SystemCusModificationRequestFormStatement = @"
      select Form.FRM_ID as FormDefinitionInternalId
      from Form 
      where Form.FRM_AvailableAt = @systemFormType
        and Form.ST_ID is null
        and Form.FRM_ActiveSystemForm = 1
      order by Form.FRM_ID desc limit 1";

      /// <summary>
      /// Accepts only the four placements listed in IsSystemSTFormType; activity must be non-null,
      /// since its Customer is passed to the new definition.
      /// </summary>
      internal FormDefinition GetSystemForm(User user,CustomerActivity activity,SalesTeam salesTeam, FormAvailableAt formAvailableAt)
      {
         FormDefinition formDefinition = null;

         // Any other placement throws InvalidOperationException before the database is queried.
         if (!IsSystemSTFormType(formAvailableAt))
         {
            throw new System.InvalidOperationException();
         }

         // The three POS audit placements use the query that allows global forms;
         // ProductServiceRequest uses the team-only query.
         string statement = 
            formAvailableAt == FormAvailableAt.POSAuditProductMatch || formAvailableAt == FormAvailableAt.POSAuditProductMissing || formAvailableAt == FormAvailableAt.POSAuditProductNewFound
               ? SystemPosAuditFormStatement
               : SystemFormStatement;

         using (DbDataReaderRow formDataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
            statement,
            true,
            new DbIntParameter("st_id", salesTeam.SalesTeamInternalId),
            new DbStringParameter("systemFormType", FormAvailableAtToDbValueConverter.GetDbIdentifier(formAvailableAt), true)))
         {
            if (formDataReader != null)
            {
               // A null id column becomes 0.
               formDefinition = new FormDefinition(
                  formDataReader.GetIntValue("FormDefinitionInternalId") ?? 0, 
                  user, 
                  activity, 
                  activity.Customer,
                  true);
            }
         }

         return formDefinition;
      }

      /// <summary>
      /// Builds the form without activity or customer, as the customer modification request form is
      /// not tied to one.
      /// </summary>
      internal FormDefinition GetSystemCusModificationRequestForm(User user)
      {
         FormDefinition formDefinition = null;

         using (DbDataReaderRow formDataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
            SystemCusModificationRequestFormStatement,
            true,
            new DbStringParameter("systemFormType", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.CusModificationRequest), true)))
         {
            if (formDataReader != null)
            {
               formDefinition = new FormDefinition(
                  formDataReader.GetIntValue("FormDefinitionInternalId") ?? 0,
                  user, null, null);
            }
         }

         return formDefinition;
      }

      /// <summary>
      /// Lists the placements GetSystemForm accepts.
      /// </summary>
      private bool IsSystemSTFormType(FormAvailableAt formAvailableAt)
      {
         switch (formAvailableAt)
         {
            case FormAvailableAt.POSAuditProductMissing:
            case FormAvailableAt.POSAuditProductNewFound:
            case FormAvailableAt.POSAuditProductMatch:
            case FormAvailableAt.ProductServiceRequest:
               return true;
            default:
               return false;
         }
      }
   }
}
