/*
 * Copies a stored form answer into a new answer record, together with copies of all its rows. The
 * header insert keeps the form id of the source record. The customer, user, activity, contract,
 * trip and deployment come from the caller. The copy gets status Delayed, empty posted and
 * signature columns, and the current time as its change stamp. The rows insert duplicates every
 * FormAnswerRows row of the source under the new id, photo file names and upload flags included.
 * Both statements run inside one ExecuteWithinTransaction call.
 */
namespace Ixritec.BusinessLayer.Forms.Repository
{
    using System;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
    using Ixritec.BusinessLayer.Users;

    internal class CopyFormAnswerRepository
    {
        private const string CopyStatement = @"
         insert into FormAnswer
            (FA_ID,
             FA_Status,
             FA_Posted,
             FA_Signature,
             FRM_ID,
             CUS_ID,
             USR_ID,
             APP_ID,
             CNT_ID,
             TRIP_ID,
             AD_ID,
             FA_LastChanged)
         select
             @newFaId,
             @answerStatus,
             null,
             null,
             FormAnswer.FRM_ID,
             @customerId,
             @userId,
             @activityId,
             @cntId,
             @tripId,
             @activeDeploymentId,
             @lastChanged
         from FormAnswer
         where FormAnswer.FA_ID = @faId";
         
        /// <summary>
        /// Copies each answer row unchanged, so the copy refers to the same storage file names as
        /// the source.
        /// </summary>
        private const string CopyAnswerStatement = @"
         insert into FormAnswerRows
            (FA_ID,
             FQ_ID,
             FAR_Ans,
             FAR_StorageFileName,
             FAR_PhotoUploaded,
             FAR_PhotoCreatedAt)
         select 
             @newFaId,
             FQ_ID,
             FAR_Ans,
             FAR_StorageFileName,
             FAR_PhotoUploaded,
             FAR_PhotoCreatedAt
         from FormAnswerRows
         where FormAnswerRows.FA_ID = @faId";

        internal void CopyAsDraft(FormAnswer formAnswer, 
                                  User user, 
                                  CustomerActivity activity, 
                                  Customer customer,
                                  int? contractInternalId)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // The new FA_ID comes from an id generator tied to the user's device.
                var idGenerator = new DatabaseIdGenerator(user.Device);
                var newAnswerId = idGenerator.GenerateTabId(DatabaseTable.FormAnswer);
                // A missing trip, and below a missing activity, is passed as a null parameter.
                var tripInternalId = formAnswer.Trip == null
                                         ? (int?)null 
                                         : formAnswer.Trip.TripInternalId;

                DatabaseContext.Current.Database.ExecuteNonQuery(CopyStatement,
                                                                 false,
                                                                 new DbParameter[]
                     {
                          new DbIntParameter("newFaId", newAnswerId),
                          new DbIntParameter("answerStatus", (int)FormAnswerStatus.Delayed),
                          new DbIntParameter("customerId", customer.CustomerInternalId),
                          new DbIntParameter("userId", user.UserInternalId),
                          new DbIntParameter("activityId", activity == null ? (int?)null : activity.GetActivityInternalId()),
                          new DbIntParameter("cntId",contractInternalId),
                          new DbIntParameter("faId", formAnswer.AnswerInternalId),
                          new DbIntParameter("tripId", tripInternalId),
                          new DbIntParameter("activeDeploymentId", formAnswer.FormDefinition.ActiveDeploymentInternalId),
                          new DbDateTimeParameter("lastChanged", DateTime.Now)
                     });
                // Runs after the header insert, so the rows are added under an FA_ID that already
                // exists in FormAnswer.
                DatabaseContext.Current.Database.ExecuteNonQuery(CopyAnswerStatement,
                                                                 false,
                                                                 new DbParameter[]
                     {
                          new DbIntParameter("newFaId", newAnswerId),
                          new DbIntParameter("faId", formAnswer.AnswerInternalId)
                     });
            });
        }
    }
}
