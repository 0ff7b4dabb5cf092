/*
 * Persists activities to the Appointment table and their child rows (attending contacts, attending
 * users, time items and saved prior status), and moves side data along when an activity changes
 * status. Save is the main entry point. It resolves the trip and codelist ids, then inside one
 * database transaction it inserts or updates the row, rewrites attendees, and runs the steps for
 * each status transition. The transition is worked out from the activity's new Status and the
 * actualStatus the caller passes in. Start and End open and close AppointmentItem rows, which
 * GetDuration and GetStartOfInProgressActivity later read back to measure time spent in progress.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.RouteTemplates;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.StoreRatings;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;
using System;
using System.Linq;

namespace Ixritec.BusinessLayer.Activities.Repository
{
    /// <summary>
    /// Stateless apart from its collaborators, so one instance can serve repeated Save, Delete and
    /// query calls; every statement goes through DatabaseContext.Current.Database.
    /// </summary>
    class ActivityRepository
    {
        /// <summary>
        /// Created only on first use, which is when a customer activity is closed from InProgress.
        /// </summary>
        private readonly Lazy<LastVisitRepository> _lastVisitRepository;

        // SQL Statements for Entity Activity
        private const string InsertNewActivity = @"
         insert into Appointment 
         (APP_ID,
         USR_ID,
         CUS_ID,
         APP_REALID,
         APP_Start,
         APP_End,
         APP_Status,
         APP_Priority,
         APP_TYPE,
         APP_ChangedByUser,
         APP_Note,
         APP_Desc,
         APP_PURPOSE,
         APP_NOORDERREASON,
         APP_OutOfGPSPositionAtStartReason,
         APP_OutOfGPSPositionAtEndReason,
         APP_CANCELREASON,
         APP_TmplName,
         APP_CL1,
         APP_CL2,
         APP_CL3,
         APP_CL4,
         APP_CL5,
         APP_CL6,
         APP_TRESERVED,
         APP_LRESERVED,
         APP_NRESERVED,
         APP_Flags,
         TRIP_ID,
         RT_ID,
         APP_CancelReasonProof_StorageFileName)
         values
         (@app_id,
         @usr_id,
         @cus_id,
         @app_realid,
         @app_start,
         @app_end,
         @app_status,
         @app_priority,
         @app_type,
         @app_changedByUser,
         @app_note,
         @app_desc,
         @app_purpose,
         @app_noorderreason,
         @app_outofgpspositionstartreason,
         @app_outofgpspositionendreason,
         @app_cancelreason,
         @app_tmplName,
         @app_cl1,
         @app_cl2,
         @app_cl3,
         @app_cl4,
         @app_cl5,
         @app_cl6,
         @app_treserved,
         @app_lreserved,
         @app_nreserved,
         @app_flags,
         @trip_id,
         @rt_id,
         @app_cancelReasonProof)";

        // SQL Statements for insert AttendingContact
        private const string InsertNewActivityContact = @"
         insert into AppointmentContact 
         (ACO_ID, 
         ACO_Present, 
         ACO_TReserved, 
         ACO_LReserved, 
         ACO_NReserved, 
         APP_ID, 
         CUS_ID)
         values
         (@aco_id, 
         @acp_present, 
         @aco_treserved, 
         @aco_lreserved, 
         @aco_nreserved, 
         @app_id, 
         @cus_id)";

        // SQL Statements for insert AttendingUser
        private const string InsertNewActivityUser = @"
         insert into EventUser 
         (APP_ID, 
         USR_ID)
         values
         (@app_id, 
         @usr_id)";

        // SQL Statements for Update Scheduled, Confirmed and InProgress Activity
        private const string UpdateActivity = @"
         update Appointment set
                APP_REALID = @app_realid,
                APP_START = @app_start,
                APP_END = @app_end,
                APP_STATUS = @app_status,
                APP_PRIORITY = @app_priority,
                APP_ChangedByUser = @app_changedByUser,
                APP_DESC = @app_desc,  
                APP_TYPE = @app_type,
                APP_PURPOSE = @app_purpose,
                APP_NOORDERREASON = @app_noorderreason,
                APP_OutOfGPSPositionAtStartReason = @app_outofgpspositionstartreason,
                APP_OutOfGPSPositionAtEndReason = @app_outofgpspositionendreason,
                APP_CANCELREASON = @app_cancelreason,
                APP_CL1 = @app_cl1,
                APP_CL2 = @app_cl2,
                APP_CL3 = @app_cl3,
                APP_CL4 = @app_cl4,
                APP_CL5 = @app_cl5,
                APP_CL6 = @app_cl6,
                APP_TRESERVED = @app_treserved,
                APP_LRESERVED = @app_lreserved,
                APP_NRESERVED = @app_nreserved,
                APP_NOTE = @app_note,
                TRIP_ID = @trip_id,
                APP_CancelReasonProof_StorageFileName = @app_cancelReasonProof
         where APP_ID = @app_id ";

        // SQL Statements for delete Activity
        private const string DeleteActivity = @"
         delete from Appointment
         where APP_ID = @app_id";

        // SQL Statements for Delete AttendingContacts of Activity
        private const string DeleteActivityAttendingContactsStatement = @"
         delete from AppointmentContact
         where AppointmentContact.APP_ID = @app_id";

        // SQL Statements for Delete AttendingUser of Activity
        private const string DeleteActivityAttendingUsersStatement = @"
         delete from EventUser
         where EventUser.APP_ID = @app_id";

        /// SQL Statements for Temporary handling
        private const string InsertNewActivityItem = @"
         insert into AppointmentItem 
         (APPI_ID, 
         APP_ID, 
         APPI_START, 
         APPI_END, 
         APPI_FLAGS)
         values
         (@appi_id,
         @app_id,
         @appi_start,
         @appi_end,
         @appi_flags)";

        /// <summary>
        /// Ordered by APPI_ID ascending, so the first row is the item with the lowest id, the first
        /// in-progress period that Start recorded.
        /// </summary>
        private const string StartOfInProgressActivityStatement = @"
         select APPI_Start
         from AppointmentItem
         where APP_ID = @appId
         order by APPI_ID asc";

        private static readonly string SetFormsAsFinalStatement = string.Format(
            @"
         update FormAnswer set 
            FA_Status = {0},
            FA_Posted = @activityEndDateTime
         where FA_Status = {1} and APP_ID = @appId", 2, 8);

        /// <summary>
        /// Removes every time item of an activity; Save runs it when the activity goes back to
        /// Scheduled or Confirmed.
        /// </summary>
        private const string DeleteActivityItems = @"
         delete from AppointmentItem
         where AppointmentItem.APP_ID = @app_id";

        /// <summary>
        /// Closes one item, matched by both the activity id and the item id that Start stored in
        /// InProgressActivityItemId.
        /// </summary>
        private const string UpdateEndActivityItem = @"
         update AppointmentItem set
                APPI_END = @appi_end
         where APP_ID = @app_id
           and APPI_ID = @appi_id";

        /// <summary>
        /// Returns every item of the activity with no ORDER BY; GetDuration treats the last row
        /// read as the still-open item.
        /// </summary>
        private const string ActivityItemDurationStatement = @"
         select AppointmentItem.APPI_Start as Start,
                AppointmentItem.APPI_End as End
           from AppointmentItem         
          where AppointmentItem.APP_ID = @app_id";

        /// <summary>
        /// Stores the status an activity had before it entered InProgress;
        /// InsertPreviousStatusActivity clears the old row first, so at most one row per activity
        /// is written here.
        /// </summary>
        private const string InsertPreviousStatusActivityStatement = @"
         insert into TemporaryPreviousStatusActivity 
         (TAPP_ID, 
         TAPP_STATUS)
         values
         (@activityId,
         @status)";

        /// <summary>
        /// Used on close, on cancel and before each new previous-status insert.
        /// </summary>
        private const string DeletePreviousStatusActivityInActivityStatement = @"
         delete from TemporaryPreviousStatusActivity
          where TemporaryPreviousStatusActivity.TAPP_ID = @activityId";

        /// <summary>
        /// Deletes checked rows through a subquery over MonitoringAns, so every row tied to any
        /// monitoring answer of the activity goes, not only rows of one answer.
        /// </summary>
        private const string DeleteMonitoringAnsCheckedRowInActivityStatement = @"
         delete from MonitoringAnsCheckedRow
          where MonitoringAnsCheckedRow.MTA_ID in (select MonitoringAns.MTA_ID
                                                      from MonitoringAns
                                                     where MonitoringAns.APP_ID = @appId)";

        /// <summary>
        /// Used only in Save, to look up the user's running trip when an InProgress or Cancelled
        /// activity has none.
        /// </summary>
        private readonly TripPresenter _tripPresenter;

        /// <summary>
        /// The four modules whose temporary tables are emptied together when an in-progress
        /// activity is left, whether it is opened or closed.
        /// </summary>
        private readonly ModuleWithTemporary[] _temporaryModules;

        /// <summary>
        /// Internal constructor; builds the collaborators once so each Save reuses the same
        /// instances.
        /// </summary>
        internal ActivityRepository()
        {
            _lastVisitRepository = new Lazy<LastVisitRepository>(() => new LastVisitRepository());
            _tripPresenter = new TripPresenter();

            // The order of this array is the order in which ClearTemporaryTables empties the
            // modules.
            _temporaryModules = new ModuleWithTemporary[]
                            {
                                new TemporaryOrder(),
                                new TemporaryCompensation(),
                                new TemporaryMonitoring(),
                                new TemporaryReceivablePayment()
                            };
        }

        /// <summary>
        /// Writes the activity and applies the effects of moving from actualStatus to
        /// activity.Status. It mutates the activity: it may set Trip, ActivityInternalId and
        /// InProgressActivityItemId. Example: actualStatus Confirmed and Status InProgress inserts
        /// or updates the row, opens a time item and records Confirmed as the previous status. A
        /// later save with actualStatus InProgress and Status Closed ends that item and finalises
        /// forms, monitoring, cost centers and store ratings.
        /// </summary>
        internal void Save(Activity activity, User userOwner, ActivityStatus actualStatus)
        {
            // Each id stays null when the matching object property is null, so the statements
            // receive a null value for that column instead of throwing on a missing codelist.
            int? typeInternalId = null, purposeInternalId = null,
                 noOrderReasonInternalId = null, outOfPositionStartReason = null, outOfPositionEndReason = null, noVisitReasonInternalId = null,
                 codelist1InternalId = null, codelist2InternalId = null, codelist3InternalId = null,
                 codelist4InternalId = null, codelist5InternalId = null, codelist6InternalId = null,
                 integerFieldValue = null, customerInternalId = null, tripId = null;
            string textFieldValue = null;
            decimal? decimalFieldValue = null;

            // Work in progress or a cancellation is tied to the user's currently running trip when
            // the activity has none yet; whatever GetActualRunningTrip returns is assigned as is.
            if (activity.Trip == null &&
                (activity.Status == ActivityStatus.InProgress || activity.Status == ActivityStatus.Cancelled))
            {
                var trip = _tripPresenter.GetActualRunningTrip(userOwner);
                activity.Trip = trip;
            }
            // Planned activities (Scheduled or Confirmed) never keep a trip, so trip_id is written
            // as null for them even if one was attached earlier.
            if (activity.Trip != null && (activity.Status == ActivityStatus.Scheduled || activity.Status == ActivityStatus.Confirmed))
            {
                activity.Trip = null;
            }

            // Codelists
            if (activity.Type != null) { typeInternalId = activity.Type.CodelistItemInternalId; }
            // Purpose and NoVisitReason are common to all activities; NoVisitReason goes into the
            // APP_CANCELREASON column.
            if (activity.Purpose != null) { purposeInternalId = activity.Purpose.CodelistItemInternalId; }
            if (activity.NoVisitReason != null) { noVisitReasonInternalId = activity.NoVisitReason.CodelistItemInternalId; }

            // Parametric codelists
            if (activity.Codelist1Value != null) { codelist1InternalId = activity.Codelist1Value.CodelistItemInternalId; }
            if (activity.Codelist2Value != null) { codelist2InternalId = activity.Codelist2Value.CodelistItemInternalId; }
            if (activity.Codelist3Value != null) { codelist3InternalId = activity.Codelist3Value.CodelistItemInternalId; }
            if (activity.Codelist4Value != null) { codelist4InternalId = activity.Codelist4Value.CodelistItemInternalId; }
            if (activity.Codelist5Value != null) { codelist5InternalId = activity.Codelist5Value.CodelistItemInternalId; }
            if (activity.Codelist6Value != null) { codelist6InternalId = activity.Codelist6Value.CodelistItemInternalId; }
            // The free text, integer and decimal fields are stored in APP_TRESERVED, APP_LRESERVED
            // and APP_NRESERVED.
            if (activity.TextField != null) { textFieldValue = activity.TextField; }
            if (activity.IntegerField != null) { integerFieldValue = activity.IntegerField; }
            if (activity.DecimalField != null) { decimalFieldValue = activity.DecimalField; }


            // The cast to CustomerActivity depends on RelatedEntity.Customer always going with
            // that subtype. For any other value the three reasons and cus_id stay null.
            if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
            {
                if(((CustomerActivity)activity).NoOrderReason != null){ noOrderReasonInternalId = ((CustomerActivity)activity).NoOrderReason.CodelistItemInternalId; }
                if(((CustomerActivity)activity).OutOfPositionStartReason != null){ outOfPositionStartReason = ((CustomerActivity)activity).OutOfPositionStartReason.CodelistItemInternalId; }
                if(((CustomerActivity)activity).OutOfPositionEndReason != null){ outOfPositionEndReason = ((CustomerActivity)activity).OutOfPositionEndReason.CodelistItemInternalId; }


                // Dereferences Customer with no null check, so a customer activity must have a
                // customer before it is saved.
                customerInternalId = ((CustomerActivity)activity).Customer.CustomerInternalId;
            }

            // Evaluated after the trip adjustments above, so tripId reflects the attached or
            // cleared trip.
            if (activity.Trip != null)
            {
                tripId = activity.Trip.TripInternalId;
            }


            // Read before the transaction so the insert and update branches bind the same value.
            var cancelReasonProof = activity.CancelReasonProof;

            // Every write below, including those made by Start, End, the cost-center tracking and
            // store ratings, is issued inside this one ExecuteWithinTransaction callback.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Only customer activities carry a route template, and the null-conditional yields
                // null when none is set. Only the insert statement writes RT_ID.
                int? routeTemplateInternalId = activity.RelatedEntity.Equals(RelatedEntity.Customer) ? ((CustomerActivity)activity).RouteTemplate?.RouteTemplateInternalId : null;

                //New activity
                if (!activity.ActivityInternalId.HasValue)
                {
                    // A non-customer activity may already carry an id in NewActivityInternalId,
                    // and it is used as is. Every other new activity gets a fresh id from the
                    // generator for the owner's device.
                    if (activity.RelatedEntity.Equals(RelatedEntity.None) && ((NonCustomerActivity)activity).NewActivityInternalId.HasValue)
                    {
                        activity.ActivityInternalId = ((NonCustomerActivity)activity).NewActivityInternalId.Value;
                    }
                    else
                    {
                        var idGenerator = new DatabaseIdGenerator(userOwner.Device);
                        activity.ActivityInternalId = idGenerator.GenerateTabId(DatabaseTable.Activity);
                    }

                    // A new row is attributed to userOwner both as owner (USR_ID) and as last
                    // changer, and always starts with APP_Flags 0.
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewActivity, true, new DbIntParameter("app_id", activity.ActivityInternalId),
                                                                                              new DbIntParameter("usr_id", userOwner.UserInternalId),
                                                                                              new DbIntParameter("cus_id", customerInternalId),
                                                                                              new DbStringParameter("app_realid", activity.Id),
                                                                                              new DbDateTimeParameter("app_start", activity.Start),
                                                                                              new DbDateTimeParameter("app_end", activity.End),
                                                                                              new DbIntParameter("app_status", (int)activity.Status),
                                                                                              new DbIntParameter("app_priority", (int)activity.Priority),
                                                                                              new DbIntParameter("app_type", typeInternalId),
                                                                                              new DbIntParameter("app_changedByUser", userOwner.UserInternalId),
                                                                                              new DbStringParameter("app_note", activity.Note),
                                                                                              new DbStringParameter("app_desc", activity.Description),
                                                                                              new DbIntParameter("app_purpose", purposeInternalId),
                                                                                              new DbIntParameter("app_noorderreason", noOrderReasonInternalId),
                                                                                              new DbIntParameter("app_outofgpspositionstartreason", outOfPositionStartReason),
                                                                                              new DbIntParameter("app_outofgpspositionendreason", outOfPositionEndReason),
                                                                                              new DbIntParameter("app_cancelreason", noVisitReasonInternalId),
                                                                                              new DbStringParameter("app_tmplName", activity.RelatedEntity.Equals(RelatedEntity.Customer) ? ((CustomerActivity)activity).RouteTemplateName : null),
                                                                                              new DbIntParameter("app_cl1", codelist1InternalId),
                                                                                              new DbIntParameter("app_cl2", codelist2InternalId),
                                                                                              new DbIntParameter("app_cl3", codelist3InternalId),
                                                                                              new DbIntParameter("app_cl4", codelist4InternalId),
                                                                                              new DbIntParameter("app_cl5", codelist5InternalId),
                                                                                              new DbIntParameter("app_cl6", codelist6InternalId),
                                                                                              new DbStringParameter("app_treserved", textFieldValue),
                                                                                              new DbIntParameter("app_lreserved", integerFieldValue),
                                                                                              new DbDecimalParameter("app_nreserved", decimalFieldValue),
                                                                                              new DbIntParameter("app_flags", 0),
                                                                                              new DbIntParameter("trip_id", tripId),
                                                                                              new DbIntParameter("rt_id", routeTemplateInternalId),
                                                                                              new DbStringParameter("app_cancelReasonProof", cancelReasonProof)
                                                                                              );
                }
                //Activity has been saved
                else
                {
                    // Delete prior attending contacts of the activity
                    if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
                    {
                        // Old contact rows are deleted only when the contacts collection was
                        // initialised. The same flag gates the re-insert below, so the rows are
                        // either replaced as a whole set or left untouched.
                        if (((CustomerActivity)activity).IsAttendingContactsInitialize)
                        {
                            this.DeleteActivityAttendingContacts((CustomerActivity)activity);
                        }
                    }
                    else
                    {
                        // Same gating for attending users of non-customer activities.
                        if (((NonCustomerActivity)activity).IsAttendingUsersInitialize)
                        {
                            this.DeleteActivityAttendingUsers((NonCustomerActivity)activity);
                        }
                    }

                    // The update leaves USR_ID, CUS_ID, APP_TmplName, RT_ID and APP_Flags as they
                    // were at insert; every other mapped column is overwritten, including nulls
                    // for unset codelists.
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateActivity, true, new DbStringParameter("app_realid", activity.Id),
                                                                                            new DbDateTimeParameter("app_start", activity.Start),
                                                                                            new DbDateTimeParameter("app_end", activity.End),
                                                                                            new DbIntParameter("app_status", (int)activity.Status),
                                                                                            new DbIntParameter("app_priority", (int)activity.Priority),
                                                                                            new DbIntParameter("app_changedByUser", userOwner.UserInternalId),
                                                                                            new DbStringParameter("app_desc", activity.Description),
                                                                                            new DbIntParameter("app_type", typeInternalId),
                                                                                            new DbIntParameter("app_purpose", purposeInternalId),
                                                                                            new DbIntParameter("app_noorderreason", noOrderReasonInternalId),
                                                                                            new DbIntParameter("app_outofgpspositionstartreason", outOfPositionStartReason),
                                                                                            new DbIntParameter("app_outofgpspositionendreason", outOfPositionEndReason),                                                                                     
                                                                                            new DbIntParameter("app_cancelreason", noVisitReasonInternalId),
                                                                                            new DbIntParameter("app_cl1", codelist1InternalId),
                                                                                            new DbIntParameter("app_cl2", codelist2InternalId),
                                                                                            new DbIntParameter("app_cl3", codelist3InternalId),
                                                                                            new DbIntParameter("app_cl4", codelist4InternalId),
                                                                                            new DbIntParameter("app_cl5", codelist5InternalId),
                                                                                            new DbIntParameter("app_cl6", codelist6InternalId),
                                                                                            new DbStringParameter("app_treserved", textFieldValue),
                                                                                            new DbIntParameter("app_lreserved", integerFieldValue),
                                                                                            new DbDecimalParameter("app_nreserved", decimalFieldValue),
                                                                                            new DbStringParameter("app_note", activity.Note),
                                                                                            new DbIntParameter("app_id", activity.ActivityInternalId),
                                                                                            new DbIntParameter("trip_id", tripId),
                                                                                            new DbStringParameter("app_cancelReasonProof", cancelReasonProof)
                                                                                            );
                }

                // Insert the attendingContacts of the activity
                if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
                {
                    // Runs for both new and existing activities; for an existing one the delete
                    // above has just cleared the previous rows, so the set is not duplicated.
                    if (((CustomerActivity)activity).IsAttendingContactsInitialize)
                    {
                        // Passes userOwner because GetAttendingContacts takes it, and new contact
                        // ids come from that user's device.
                        this.InsertActivityAttendingContacts((CustomerActivity)activity, userOwner);
                    }
                }
                else
                {
                    if (((NonCustomerActivity)activity).IsAttendingUsersInitialize)
                    {
                        this.InsertActivityAttendingUsers((NonCustomerActivity)activity);
                    }
                }

                //Clear activity items and cost center 
                if (activity.Status == ActivityStatus.Scheduled || activity.Status == ActivityStatus.Confirmed)
                {
                    // Going back to a planned status discards all recorded time items, so
                    // GetDuration then returns zero for this activity.
                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteActivityItems, true, new DbIntParameter("app_id", activity.ActivityInternalId));

                    // Cost center tracking for the activity is dropped together with the time
                    // items.
                    CostCentersContext.Current.CostCenterTracking.RemoveAllTrackingOnActivity(activity);
                }

                //Insert the InProgress time entry
                if (activity.Status == ActivityStatus.InProgress && actualStatus != ActivityStatus.InProgress)
                {
                    if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
                    {
                        // Entering progress on a customer activity first refreshes the listed
                        // products of that customer.
                        ListedProducts.InsertListedProductsAllSalesTeamsThroughTask(((CustomerActivity)activity).Customer.CustomerInternalId);
                    }

                    // Opens a new AppointmentItem starting now; after this the activity's
                    // InProgressActivityItemId names that item for End.
                    this.Start(activity, userOwner);

                    // The previous status is kept only when leaving a planned status. Re-entering
                    // progress from another status, for example Opened, keeps no such row.
                    if (actualStatus == ActivityStatus.Scheduled || actualStatus == ActivityStatus.Confirmed)
                    {
                        this.InsertPreviousStatusActivity(activity.ActivityInternalId.Value, actualStatus);
                    }
                }

                // The InProgress time entry ends
                if (activity.Status == ActivityStatus.Opened && actualStatus == ActivityStatus.InProgress)
                {
                    // Pausing back to Opened closes the current time item and finalises cost
                    // tracking. Unlike closing, it leaves the previous-status row, editable table
                    // and form answers alone.
                    this.End(activity, CurrentDateTime.Instance.Get());
                    CostCentersContext.Current.CostCenterTracking.FinalizeTracking(activity);
                    ClearTemporaryTables();
                }

                if (activity.Status == ActivityStatus.Closed && actualStatus == ActivityStatus.InProgress)
                {
                    // One timestamp is taken so that the closing time item and the FA_Posted value
                    // of the finalised forms share the same instant.
                    var activityEndDateTime = CurrentDateTime.Instance.Get();

                    this.End(activity, activityEndDateTime);

                    if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
                    {
                        // The last visit is recorded only for customer activities, and this is the
                        // first point where the lazy repository is created.
                        _lastVisitRepository.Value.SetLastVisit((CustomerActivity)activity, userOwner);
                    }

                    // These cleanup calls need the id, which is assured because the activity was
                    // inserted or updated earlier in this same callback.
                    BusinessLayerStateInternal.Instance.ClearEditableTable(activity.ActivityInternalId.Value);

                    this.DeletePreviousStatusActivityForActivity(activity.ActivityInternalId.Value);

                    // Removes the checked monitoring rows before FinishActivityMonitoringAnswers
                    // runs below.
                    this.DeleteMonitoringAnsCheckedRow(activity.ActivityInternalId.Value);

                    // Form answers of this activity still at status 8 are switched to 2 and
                    // stamped with the close time.
                    this.SetFormsAsFinal(activity.ActivityInternalId.Value, activityEndDateTime);

                    CostCentersContext.Current.CostCenterTracking.FinalizeTracking(activity);

                    new MonitoringRepository().FinishActivityMonitoringAnswers(activity);

                    if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
                    {
                        var customer = ((CustomerActivity)activity).Customer;

                        // Create store ratings for the ended activity
                        var salesTeamCollection = new SalesTeamCollection();
                        var salesTeamCollectionFilterBuilder = new SalesTeamCollectionFilterBuilder();
                        salesTeamCollectionFilterBuilder.FilterSalesTeamForUserAndCustomer(userOwner, customer);
                        salesTeamCollection.LoadItems(salesTeamCollectionFilterBuilder);

                        foreach (var salesTeam in salesTeamCollection)
                        {
                            // The trailing null is passed to the StoreRating constructor as given.
                            var storeRating = new StoreRating(activity.GetActivityInternalId(), userOwner, customer, salesTeam, null);
                            storeRating.SaveInProgressStoreRating();
                        }
                    }

                    // Runs last in the closing branch, after ratings and monitoring answers have
                    // been written.
                    ClearTemporaryTables();
                }

                // Any save with status Cancelled drops the stored previous status, whatever
                // actualStatus was.
                if (activity.Status == ActivityStatus.Cancelled)
                {
                    this.DeletePreviousStatusActivityForActivity(activity.GetActivityInternalId());
                }
            });
        }

        /// <summary>
        /// Removes attendees and the Appointment row. An activity without an id was never stored,
        /// so nothing is done. Time items, previous-status rows and form answers are not touched
        /// here.
        /// </summary>
        internal void Delete(Activity activity)
        {
            if (activity.ActivityInternalId != null)
            {
                // Attendee rows are deleted before their parent Appointment row, so none is left
                // referring to a removed activity.
                if (activity.RelatedEntity.Equals(RelatedEntity.Customer))
                {
                    // Delete AttendingContacts of the activity
                    this.DeleteActivityAttendingContacts((CustomerActivity)activity);
                }
                else
                {
                    // Delete AttendingUsers of the activity
                    this.DeleteActivityAttendingUsers((NonCustomerActivity)activity);
                }

                // This delete and the attendee deletes above are not wrapped in
                // ExecuteWithinTransaction in this method.
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteActivity, true, new DbIntParameter("app_id", activity.ActivityInternalId));
            }
        }

        /// <summary>
        /// Returns the APPI_Start value of the lowest-id time item, which is when the activity was
        /// first put in progress, not when the current period began.
        /// </summary>
        internal DateTime GetStartOfInProgressActivity(Activity activity)
        {
            var result = DatabaseContext.Current.Database.ExecuteScalar<DateTime>(StartOfInProgressActivityStatement,
                                                                               true,
                                                                               new DbIntParameter("appId", activity.ActivityInternalId));
            return result;
        }

        /// <summary>
        /// Sums the length of every time item. For an InProgress activity the last row read is
        /// measured up to now instead of to its stored end. Example: items 9:00–9:30 and
        /// 10:00–10:00 with now at 10:15 give 30 + 15 = 45 minutes; once closed, the second item's
        /// stored end is used instead.
        /// </summary>
        internal TimeSpan GetDuration(Activity activity)
        {
            var result = TimeSpan.Zero;

            using (var reader = DatabaseContext.Current.Database.ExecuteQuery(ActivityItemDurationStatement, true, new DbIntParameter("app_id", activity.ActivityInternalId)))
            {
                using (var enumerator = reader.GetEnumerator())
                {
                    // The odd name notEnd actually means the enumeration has ended. The loop reads
                    // one row ahead so it knows whether the current row is the last.
                    var notEnd = !enumerator.MoveNext();
                    while (!notEnd)
                    {
                        var current = enumerator.Current;
                        // A null start or end becomes DateTime's default value through
                        // GetValueOrDefault before the subtraction.
                        var start = current.GetDateTimeValue("Start").GetValueOrDefault();
                        var end = current.GetDateTimeValue("End").GetValueOrDefault();
                        // Advancing before computing the difference is what tells whether the
                        // current row is the last one.
                        notEnd = !enumerator.MoveNext();
                        var difference = activity.Status == ActivityStatus.InProgress && notEnd ? CurrentDateTime.Instance.Get().Subtract(start) : end.Subtract(start);
                        result = result.Add(difference);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a time item whose start and end are both now; End later overwrites the end.
        /// Without an id no item is created.
        /// </summary>
        private void Start(Activity activity, User userOwner)
        {
            if (activity.ActivityInternalId != null)
            {
                var idGenerator = new DatabaseIdGenerator(userOwner.Device);
                // The item id is the maximum existing id plus one, scoped to this activity, and is
                // stored on the activity so End can close the same row.
                activity.InProgressActivityItemId = idGenerator.GenerateMaxPlusOneId(DatabaseTable.ActivityItem, activity.GetActivityInternalId());

                DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewActivityItem, true, new DbIntParameter("appi_id", activity.InProgressActivityItemId), 
                                                                                              new DbIntParameter("app_id", activity.ActivityInternalId),
                                                                                              new DbDateTimeParameter("appi_start", CurrentDateTime.Instance.Get()),
                                                                                              new DbDateTimeParameter("appi_end", CurrentDateTime.Instance.Get()),
                                                                                              new DbIntParameter("appi_flags", 0));
            }
        }

        /// <summary>
        /// Sets the end of the item recorded in InProgressActivityItemId; it depends on Start
        /// having run for this activity object, since the id lives only in memory.
        /// </summary>
        private void End(Activity activity, DateTime activityEnd)
        {
            if (activity.ActivityInternalId != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateEndActivityItem, true, 
                                                                 new DbDateTimeParameter("appi_end", activityEnd), 
                                                                 new DbIntParameter("app_id", activity.ActivityInternalId.Value),
                                                                 new DbIntParameter("appi_id", activity.InProgressActivityItemId));
            }
        }

        /// <summary>
        /// Empties the temporary tables of all four modules in array order.
        /// </summary>
        private void ClearTemporaryTables()
        {
            foreach (var module in _temporaryModules)
            {
                module.ClearTemporaryTables();
            }
        }

        /// <summary>
        /// Removes all contact rows of the activity; Save calls it before re-inserting, and Delete
        /// calls it before removing the activity row.
        /// </summary>
        private void DeleteActivityAttendingContacts(CustomerActivity activity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteActivityAttendingContactsStatement, true, new DbIntParameter("app_id", activity.ActivityInternalId));
        }

        private void DeleteActivityAttendingUsers(NonCustomerActivity activity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteActivityAttendingUsersStatement, true, new DbIntParameter("app_id", activity.ActivityInternalId));
        }

        /// <summary>
        /// Ids are generated only for contacts that have none, so contacts re-inserted after the
        /// delete in Save keep their existing ids. The app_id bound is taken from each contact's
        /// own Activity reference.
        /// </summary>
        private void InsertActivityAttendingContacts(CustomerActivity activity, User userOwner)
        {
            foreach (var activityAttendingContact in activity.GetAttendingContacts(userOwner).AllActivityAttendingContactItems)
            {
                if (activityAttendingContact.ActivityAttendingContactInternalId == null)
                {
                    var idGenerator = new DatabaseIdGenerator(userOwner.Device);
                    activityAttendingContact.ActivityAttendingContactInternalId = idGenerator.GenerateTabId(DatabaseTable.ActivityContact);
                }
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewActivityContact, true, new DbIntParameter("aco_id", activityAttendingContact.ActivityAttendingContactInternalId),
                                                                                                  new DbBoolParamter("acp_present", activityAttendingContact.IsPresent),
                                                                                                  new DbStringParameter("aco_treserved", activityAttendingContact.TextField),
                                                                                                  new DbIntParameter("aco_lreserved", activityAttendingContact.IntegerField),
                                                                                                  new DbDecimalParameter("aco_nreserved", activityAttendingContact.DecimalField),
                                                                                                  new DbIntParameter("app_id", activityAttendingContact.Activity.ActivityInternalId),
                                                                                                  new DbIntParameter("cus_id", activityAttendingContact.CustomerContact.ContactInternalId));
            }
        }

        /// <summary>
        /// Clears any earlier row first, so each activity keeps at most one saved previous status.
        /// </summary>
        private void InsertPreviousStatusActivity(int activityInternalId, ActivityStatus activityStatus)
        {
            DeletePreviousStatusActivityForActivity(activityInternalId);


            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPreviousStatusActivityStatement, true,
                                                             new DbIntParameter("activityId", activityInternalId),
                                                             new DbIntParameter("status", (int)activityStatus));   
        }

        /// <summary>
        /// Inserts one EventUser row per attending user; a user listed twice gives two rows.
        /// </summary>
        private void InsertActivityAttendingUsers(NonCustomerActivity activity)
        {
            foreach (var attendingUser in activity.GetAttendingUsers().AllActivityAttendingItems)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewActivityUser, true, new DbIntParameter("app_id", activity.ActivityInternalId), 
                                                                                              new DbIntParameter("usr_id", attendingUser.UserInternalId));
            }
        }

        /// <summary>
        /// Deleting when no row exists is harmless, which lets Save call this for every close and
        /// every cancel.
        /// </summary>
        private void DeletePreviousStatusActivityForActivity(int activityInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePreviousStatusActivityInActivityStatement, true,
                                                             new DbIntParameter("activityId", activityInternalId));
        }

        /// <summary>
        /// Unlike most statements here, this passes false as the second argument of
        /// ExecuteNonQuery.
        /// </summary>
        private void DeleteMonitoringAnsCheckedRow(int activityInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteMonitoringAnsCheckedRowInActivityStatement, false,
                                                             new DbIntParameter("appId", activityInternalId));
        }

        /// <summary>
        /// Also passes false; the status values come from SetFormsAsFinalStatement, and only
        /// activityEndDateTime and the activity id are bound here.
        /// </summary>
        private void SetFormsAsFinal(int activityInternalId, DateTime activityEndDateTime)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(SetFormsAsFinalStatement, false,
                                                             new DbIntParameter("appId", activityInternalId),
                                                             new DbDateTimeParameter("activityEndDateTime", activityEndDateTime));
        }
    }
}
