/*
 * Decides whether a final compensation may be cancelled and carries out the cancellation.
 * CanCancel picks a first check from the configured availability mode, then applies two more
 * gates, each only if the previous one passed: a customer-group permission query and a test that
 * no compensated item is paid. Cancel runs all its writes inside one ExecuteWithinTransaction
 * callback. It removes budget commitment and spending, generates a storno number, marks the order
 * cancelled and logs the change. It then copies the new status, date and number onto the object
 * and saves it.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
	internal class CompensationCancelRepository
	{
		/// <summary>
		/// Besides status, storno number and timestamp, the update moves APP_ID and TRIP_ID to the
		/// activity and trip that perform the cancellation.
		/// </summary>
		private const string CancelOrderStatement =
			@"
         update Order_tab 
           set ORD_STATUS = @cancelStatus,
               ORD_STORNOID = @stornoId,
               ORD_LastChange = @currentDateTime,
               APP_ID = @activityId,
               TRIP_ID = @tripId
         where ORD_TID = @OrdTid";

		/// <summary>
		/// The inner join drops orders with no matching Appointment row, so such orders return no
		/// row and count as not cancellable under this mode.
		/// </summary>
		private const string IsCompensationActivityInProgressOrOpenedStatement =
			@"
         select 1 
           from order_tab
             join Appointment 
               on order_tab.app_id = Appointment.app_id
         where (APP_Status == @inProgressActivityStatus
                  or APP_Status == @openedActivityStatus)  
            and order_tab.ORD_TID = @orderInternalId";

		/// <summary>
		/// Any row for the order in EditableDocuments is read as "not yet synchronized".
		/// </summary>
		private const string IsCompensationNotSynchronizedStatement =
			@"
         select 1 
           from EditableDocuments
         where ORD_TID == @orderInternalId";

		/// <summary>
		/// Returns a row only when the order type has a DocumentTypeConfiguration entry under the
		/// compensation codelist. The customer must also be allowed, either because no group is set
		/// or because the customer is in it. Example: GRP_IDCus_AllowChange null allows every
		/// customer; set to 5, the order's CUS_ID needs a CusGroup row with GRP_ID 5.
		/// </summary>
		private const string IsCompensationAvailableForCancelStatement =
			@"
         select 1
         from Order_tab 
              join DocumentTypeConfiguration as OrderType
                   on OrderType.CL_ID = @compensationTypeClId
                      and OrderType.CL_Key = Order_tab.ORD_Type
         where
              Order_tab.ORD_TID = @compensationInternalId
              and (OrderType.GRP_IDCus_AllowChange is null 
                  or exists (
                     select 1 
                     from CusGroup
                     where CusGroup.GRP_ID = OrderType.GRP_IDCus_AllowChange
                           and CusGroup.CUS_ID = Order_tab.CUS_ID
                     )
                  )";

		/// <summary>
		/// Shared by Cancel for writing the order log and saving the updated compensation.
		/// </summary>
		private readonly CompensationRepository _compensationRepository;

		internal CompensationCancelRepository()
		{
			_compensationRepository = new CompensationRepository();
		}

		/// <summary>
		/// Returns true only if all three gates pass in order: mode check, group permission, no
		/// paid items. Example: TillSynchronization with an EditableDocuments row passes the first
		/// gate; the group query and paid-item load still run.
		/// </summary>
		internal bool CanCancel( FinalCompensation finalCompensation )
		{
			CompensationCancellationAvailabilityParameters compensationCancellationParameters = finalCompensation.CompensationConfigurationRepository.GetCompensationCancellationAvailabilityParameters();
			bool compensationCanceled = false;
			switch( compensationCancellationParameters.CancellationAvailability )
			{
				// Anytime and NotAllowed decide the first gate without any query.
				case CompensationCancellationAvailability.Anytime:
					compensationCanceled = true;
					break;
				case CompensationCancellationAvailability.NotAllowed:
					compensationCanceled = false;
					break;
				case CompensationCancellationAvailability.TillSynchronization:
					compensationCanceled = IsCompensationNotSynchronized( finalCompensation );
					break;
				case CompensationCancellationAvailability.UntilActivityFinish:
					compensationCanceled = IsCompensationActivityInProgressOrOpened( finalCompensation );
					break;
				case CompensationCancellationAvailability.Custom:
					compensationCanceled = ExecuteCustomStatement( finalCompensation, compensationCancellationParameters );
					break;
				// Any mode outside the five handled values throws ArgumentException rather than
				// returning false.
				default:
					throw new ArgumentException( string.Format( "CompensationCancellationAvailability: {0} is not supported.", compensationCancellationParameters.CancellationAvailability ) );
			}

			if( compensationCanceled )
			{
				// ExecuteQueryTopOne gives null when no row matches; the using block disposes a
				// returned row.
				using( var isCompensationAvailableForCancelResult = DatabaseContext.Current.Database.ExecuteQueryTopOne(
					IsCompensationAvailableForCancelStatement,
					true,
					new DbIntParameter( "compensationTypeClId", (int)CodelistItemId.CompensationType ),
					new DbIntParameter( "compensationInternalId", finalCompensation.CompensationInternalId ) ) )
				{
					compensationCanceled = isCompensationAvailableForCancelResult != null;
				}
			}

			if( compensationCanceled )
			{
				// Runs only after both earlier gates passed, so the item collection is not loaded
				// otherwise.
				compensationCanceled = CompensationNotContainsPaidItems( finalCompensation );
			}

			return compensationCanceled;
		}

		/// <summary>
		/// Does nothing at all when activity is null. The activity supplies the device for id
		/// generation, the activity id and the trip id written to the order.
		/// </summary>
		internal void Cancel( FinalCompensation finalCompensation, CustomerActivity activity )
		{
			if( activity != null )
			{
				DatabaseContext.Current.Database.ExecuteWithinTransaction(
					() =>
					{
						// Both budget records for the compensation are deleted before the order
						// status changes, inside the same callback.
						var budgetCommitmentRepository = new BudgetCommitmentRepository();
						budgetCommitmentRepository.DeleteCommitment( finalCompensation );

						var budgetSpendingRepository = new BudgetSpendingRepository();
						budgetSpendingRepository.DeleteBudgetSpending( finalCompensation );

						var idGenerator = new DatabaseIdGenerator( activity.User.Device );
						string stornoId;
						// With Original range the cancellation number comes from the same sequence
						// as compensation numbers; otherwise from a separate cancellation
						// sequence.
						if( Configuration.CompensationCancellationRange == CancellationRange.Original )
						{
							stornoId = idGenerator.GenerateTabIdWithPrefix( DatabaseTable.CompensationId );
						}
						else
						{
							stornoId = idGenerator.GenerateTabIdWithPrefix( DatabaseTable.CompensationStornoId );
						}
						
						// The status is stored as a converted string, not as the enum's number.
						var compensationStatusToDbValueConverter = new CompensationStatusToDbValueConverter();
						DatabaseContext.Current.Database.ExecuteNonQuery(
							CancelOrderStatement,
							true,
							new DbStringParameter( "cancelStatus", 
											compensationStatusToDbValueConverter.Convert( CompensationStatus.Cancelled ), 
											true ),
							new DbStringParameter( "stornoId", stornoId, true ),
							new DbDateTimeParameter( "currentDateTime", CurrentDateTime.Instance.Get() ),
							new DbIntParameter( "activityId", activity.GetActivityInternalId() ),
							new DbIntParameter( "OrdTid", finalCompensation.CompensationInternalId ),
							new DbIntParameter( "tripId", activity.Trip.TripInternalId ) );

						// The log entry records the signature and photo name already held on the
						// compensation together with the Cancelled status.
						_compensationRepository.InsertOrderLog( finalCompensation.CompensationInternalId,
							finalCompensation.Signature,
							finalCompensation.PhotoName,
							CompensationStatus.Cancelled );

						// The object is updated before SaveEditableLoad so the saved state carries
						// the new status, date and cancellation number.
						finalCompensation.Status = CompensationStatus.Cancelled;
						finalCompensation.CanceledDate = CurrentDateTime.Instance.Get();
						finalCompensation.CancellationNumber = stornoId;

						_compensationRepository.SaveEditableLoad( finalCompensation );
					} );
			}
		}

		/// <summary>
		/// The filter limits the load to compensated items paid through payment only; any such item
		/// blocks cancellation.
		/// </summary>
		private static bool CompensationNotContainsPaidItems( FinalCompensation finalCompensation )
		{
			var compensatedItemCollection = new ReadOnlyCompensatedItemCollection( finalCompensation );

			var compensatedItemCollectionFilterBuilder = new ReadOnlyCompensatedItemCollectionFilterBuilder();
			compensatedItemCollectionFilterBuilder.FilterPaidCompensatedItemsThroughPaymentOnly();
			compensatedItemCollection.LoadItems( compensatedItemCollectionFilterBuilder );
            
            return compensatedItemCollection.Count <= 0;
		}

		/// <summary>
		/// True when the order still has a row in EditableDocuments.
		/// </summary>
		private bool IsCompensationNotSynchronized( FinalCompensation finalCompensation )
		{
			bool compensationNotSynchronized;
			using( var isCompensationNotSynchronizedResult = DatabaseContext.Current.Database.ExecuteQueryTopOne(
				IsCompensationNotSynchronizedStatement,
				true,
				new DbIntParameter( "orderInternalId", finalCompensation.CompensationInternalId ) ) )
			{
				compensationNotSynchronized = isCompensationNotSynchronizedResult != null;
			}

			return compensationNotSynchronized;
		}

		/// <summary>
		/// True when the order's linked appointment is InProgress or Opened, with both statuses
		/// passed as ints.
		/// </summary>
		private bool IsCompensationActivityInProgressOrOpened( FinalCompensation finalCompensation )
		{
			bool compensationActivityInProgressOrOpened;
			using( var isCompensationActivityInProgressOrOpenedResult = DatabaseContext.Current.Database.ExecuteQueryTopOne(
				IsCompensationActivityInProgressOrOpenedStatement,
				true,
				new DbIntParameter( "inProgressActivityStatus", (int) ActivityStatus.InProgress ),
				new DbIntParameter( "openedActivityStatus", (int) ActivityStatus.Opened ),
				new DbIntParameter( "orderInternalId", finalCompensation.CompensationInternalId ) ) )
			{
				compensationActivityInProgressOrOpened = isCompensationActivityInProgressOrOpenedResult != null;
			}

			return compensationActivityInProgressOrOpened;
		}

		/// <summary>
		/// Returns false when no custom availability matches CustomId or the custom SQL yields no
		/// row. Otherwise it returns the boolean read from the configured SqlField. The other two
		/// arguments to the SQL call are null.
		/// </summary>
		private bool ExecuteCustomStatement( FinalCompensation finalCompensation,
			CompensationCancellationAvailabilityParameters compensationCancellationParameters )
		{
			bool compensationAvailableForCancel = false;

			var customCompensationCancellationAvailability = finalCompensation.CompensationConfigurationRepository
				.GetCustomCompensationCancellationAvailability( compensationCancellationParameters.CustomId );

			if( customCompensationCancellationAvailability != null )
			{
				using( var resultCustomSql = finalCompensation.CompensationConfigurationRepository
					.GetResultCustomSqlStatement( customCompensationCancellationAvailability.Value.SqlStatement, null, null ) )
				{
					if( resultCustomSql != null )
					{
						compensationAvailableForCancel = resultCustomSql.GetBoolValue( customCompensationCancellationAvailability.Value.SqlField ).Value;
					}
				}
			}

			return compensationAvailableForCancel;
		}

		/// <summary>
		/// CustomId is read only when CancellationAvailability is Custom.
		/// </summary>
		internal struct CompensationCancellationAvailabilityParameters
		{
			internal CompensationCancellationAvailability CancellationAvailability;
			internal string CustomId;
		}
	}
}
