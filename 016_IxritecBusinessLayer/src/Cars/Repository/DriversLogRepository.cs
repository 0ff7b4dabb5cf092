/*
 * Stores driver's logs as CarBook rows and keeps the matching Car row's current mileage in step
 * with them. A new log is inserted either as in progress, with every end-side column null, or as
 * final with both ends filled. An in-progress log is finished later by updating only its end-side
 * columns. Each save flattens the start and end locations into column values through
 * SetLocationFields and then saves the log's cached expenses. It then rewrites the car's mileage,
 * and for newly inserted logs it also records the id in EditableDriversLogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

using Ixritec.BusinessLayer.Cars;

namespace Ixritec.BusinessLayer.Cars.Repository
{
	internal class DriversLogRepository
	{
		#region Const
		private const string InsertDriversLogStatement =
		@"
         insert into CarBook(
            CB_ID,
            CB_Date,
            CB_Type,
            CB_StartLocation,
            CB_EndLocation,
            CB_StartCUSId,
            CB_StartCUSName,
            CB_StartCUSAddr1,
            CB_StartCUSAddr2,
            CB_StartCUSCity,
            CB_StartCUSState,
            CB_StartCUSZip,
            CB_EndCUSId,
            CB_EndCUSName,
            CB_EndCUSAddr1,
            CB_EndCUSAddr2,
            CB_EndCUSCity,
            CB_EndCUSState,
            CB_EndCUSZip,
            CB_MileageAtStart,
            CB_MileageAtEnd,
            CAR_ID,
            USR_ID,
            CB_Note)
         values(
            @cbId,
            @cbDate,
            @cbType,
            @startLocation,
            @endLocation,
            @startCUSId,
            @startCUSName,
            @startCUSAddr1,
            @startCUSAddr2,
            @startCUSCity,
            @startCUSState,
            @startCUSZip,
            @endCUSId,
            @endCUSName,
            @endCUSAddr1,
            @endCUSAddr2,
            @endCUSCity,
            @endCUSState,
            @endCUSZip,
            @mileageAtStart,
            @mileageAtEnd,
            @carId,
            @userId,
            @note)";

		/// <summary>
		/// Touches only the end-side columns, end mileage and note; date, type, start location,
		/// start mileage, car and user keep the values written by the insert.
		/// </summary>
		private const string UpdateDriversLogStatement = @"
         update CarBook set
            CB_EndLocation = @endLocation,
            CB_EndCUSId = @endCUSId,
            CB_EndCUSName = @endCUSName,
            CB_EndCUSAddr1 = @endCUSAddr1,
            CB_EndCUSAddr2 = @endCUSAddr2,
            CB_EndCUSCity = @endCUSCity,
            CB_EndCUSState = @endCUSState,
            CB_EndCUSZip = @endCUSZip,
            CB_MileageAtEnd = @mileageAtEnd,
            CB_Note = @note
         where CB_ID = @cbId";

		private const string UpdateCurrentMileageStatement = @"
         update Car set
            CAR_CurrentMileage = @currentMileage
         where CAR_ID = @carId";

		/// <summary>
		/// Only the CarBook id is written here; this runs after the two insert paths, but not when
		/// an in-progress log is finished by update.
		/// </summary>
		private const string InsertTemporaryEditableDriversLogsStatement = @"
         insert into EditableDriversLogs(
            CB_ID)
         values (
            @cbId)";
		#endregion

		#region Fields
		/// <summary>
		/// Turns the log's type into the string stored in CB_Type.
		/// </summary>
		private readonly DriversLogTypeToDbValueConverter _driversLogTypeToDbValueConverter;
		#endregion

		#region .ctor
		internal DriversLogRepository()
		{
			_driversLogTypeToDbValueConverter = new DriversLogTypeToDbValueConverter();
		}
		#endregion

		#region Internal methods
		internal InProgressDriversLog SaveAsInProgress(NewDriversLog driversLog)
		{
			// The id comes from the user's device and the driver's log table, and it is written
			// back onto the log before the insert. That way the EditableDriversLogs insert and the
			// returned object read the same id.
			DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(driversLog.User.Device);
			driversLog.InternalDriversLogId = idGenerator.GenerateTabId(DatabaseTable.DriversLog);

			string startLocationText; int? startLocationCusId; string startLocationCusName; string startLocationCusAddr1;
			string startLocationCusAddr2; string startLocationCusCity; string startLocationCusState; string startLocationCusZip;
			// Only the start location is known at this stage; the end-side columns are bound to
			// null below.
			this.SetLocationFields(driversLog.StartLocation, out startLocationText, out startLocationCusId, out startLocationCusName, out startLocationCusAddr1,
				out startLocationCusAddr2, out startLocationCusCity, out startLocationCusState, out startLocationCusZip);

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertDriversLogStatement, false,
				new DbIntParameter("@cbId", driversLog.InternalDriversLogId),
				new DbDateParameter("@cbDate", driversLog.Date.GetValueOrDefault().Date),
				new DbStringParameter("@cbType", this._driversLogTypeToDbValueConverter.Convert(driversLog.Type), true),
				new DbStringParameter("@startLocation", startLocationText, true),
				new DbStringParameter("@endLocation", null, true),
				new DbIntParameter("@startCUSId", startLocationCusId),
				new DbStringParameter("@startCUSName", startLocationCusName, true),
				new DbStringParameter("@startCUSAddr1", startLocationCusAddr1, true),
				new DbStringParameter("@startCUSAddr2", startLocationCusAddr2, true),
				new DbStringParameter("@startCUSCity", startLocationCusCity, true),
				new DbStringParameter("@startCUSState", startLocationCusState, true),
				new DbStringParameter("@startCUSZip", startLocationCusZip, true),
				new DbIntParameter("@endCUSId", null),
				new DbStringParameter("@endCUSName", null, true),
				new DbStringParameter("@endCUSAddr1", null, true),
				new DbStringParameter("@endCUSAddr2", null, true),
				new DbStringParameter("@endCUSCity", null, true),
				new DbStringParameter("@endCUSState", null, true),
				new DbStringParameter("@endCUSZip", null, true),
				new DbIntParameter("@mileageAtStart", driversLog.MileageAtStart),
				new DbIntParameter("@mileageAtEnd", null),
				new DbIntParameter("@carId", driversLog.Car.CarInternalId),
				new DbIntParameter("@userId", driversLog.User.UserInternalId),
				new DbStringParameter("@note", driversLog.Note, true));

			// Expenses are saved after the CarBook row has been inserted.
			driversLog.Expenses.SaveCacheExpenses();
			// The end mileage is not known yet, so the car's mileage is set to the start mileage;
			// a null start mileage is written as 0.
			this.UpdateCurrentMileage(driversLog.Car, driversLog.MileageAtStart.GetValueOrDefault());

			this.InsertTemporaryEditableDriversLogs(driversLog);

			// The returned handle carries only the new id and the user.
			return new InProgressDriversLog(driversLog.InternalDriversLogId.Value, driversLog.User);
		}

		/// <summary>
		/// Same sequence as SaveAsInProgress, but it also flattens the end location, stores the end
		/// mileage and sets the car's mileage from the end mileage.
		/// </summary>
		internal FinalDriversLog SaveAsFinal(NewDriversLog driversLog)
		{
			DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(driversLog.User.Device);
			driversLog.InternalDriversLogId = idGenerator.GenerateTabId(DatabaseTable.DriversLog);

			string startLocationText; int? startLocationCusId; string startLocationCusName; string startLocationCusAddr1;
			string startLocationCusAddr2; string startLocationCusCity; string startLocationCusState; string startLocationCusZip;
			this.SetLocationFields(driversLog.StartLocation, out startLocationText, out startLocationCusId, out startLocationCusName, out startLocationCusAddr1,
				out startLocationCusAddr2, out startLocationCusCity, out startLocationCusState, out startLocationCusZip);

			string endLocationText; int? endCusId; string endCusName; string endCusAddr1;
			string endCusAddr2; string endCusCity; string endCusState; string endCusZip;
			this.SetLocationFields(driversLog.EndLocation, out endLocationText, out endCusId, out endCusName, out endCusAddr1,
				out endCusAddr2, out endCusCity, out endCusState, out endCusZip);

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertDriversLogStatement, false,
				new DbIntParameter("@cbId", driversLog.InternalDriversLogId),
				new DbDateParameter("@cbDate", driversLog.Date.GetValueOrDefault().Date),
				new DbStringParameter("@cbType", this._driversLogTypeToDbValueConverter.Convert(driversLog.Type), true),
				new DbStringParameter("@startLocation", startLocationText, true),
				new DbStringParameter("@endLocation", endLocationText, true),
				new DbIntParameter("@startCUSId", startLocationCusId),
				new DbStringParameter("@startCUSName", startLocationCusName, true),
				new DbStringParameter("@startCUSAddr1", startLocationCusAddr1, true),
				new DbStringParameter("@startCUSAddr2", startLocationCusAddr2, true),
				new DbStringParameter("@startCUSCity", startLocationCusCity, true),
				new DbStringParameter("@startCUSState", startLocationCusState, true),
				new DbStringParameter("@startCUSZip", startLocationCusZip, true),
				new DbIntParameter("@endCUSId", endCusId),
				new DbStringParameter("@endCUSName", endCusName, true),
				new DbStringParameter("@endCUSAddr1", endCusAddr1, true),
				new DbStringParameter("@endCUSAddr2", endCusAddr2, true),
				new DbStringParameter("@endCUSCity", endCusCity, true),
				new DbStringParameter("@endCUSState", endCusState, true),
				new DbStringParameter("@endCUSZip", endCusZip, true),
				new DbIntParameter("@mileageAtStart", driversLog.MileageAtStart),
				new DbIntParameter("@mileageAtEnd", driversLog.MileageAtEnd),
				new DbIntParameter("@carId", driversLog.Car.CarInternalId),
				new DbIntParameter("@userId", driversLog.User.UserInternalId),
				new DbStringParameter("@note", driversLog.Note, true));

			driversLog.Expenses.SaveCacheExpenses();
			// A null end mileage is written to the car as 0.
			this.UpdateCurrentMileage(driversLog.Car, driversLog.MileageAtEnd.GetValueOrDefault());

			this.InsertTemporaryEditableDriversLogs(driversLog);

			return new FinalDriversLog(driversLog.InternalDriversLogId.Value, driversLog.User);
		}

		/// <summary>
		/// Finishes an existing row instead of inserting one, so it generates no id and adds no
		/// EditableDriversLogs entry. The row is found through DriversLogInternalId in the where
		/// clause of UpdateDriversLogStatement.
		/// </summary>
		internal FinalDriversLog SaveAsFinal(InProgressDriversLog driversLog)
		{
			string endLocationText; int? endCusId; string endCusName; string endCusAddr1;
			string endCusAddr2; string endCusCity; string endCusState; string endCusZip;
			this.SetLocationFields(driversLog.EndLocation, out endLocationText, out endCusId, out endCusName, out endCusAddr1,
				out endCusAddr2, out endCusCity, out endCusState, out endCusZip);

			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDriversLogStatement, false,
				new DbStringParameter("@endLocation", endLocationText, true),
				new DbIntParameter("@endCUSId", endCusId),
				new DbStringParameter("@endCUSName", endCusName, true),
				new DbStringParameter("@endCUSAddr1", endCusAddr1, true),
				new DbStringParameter("@endCUSAddr2", endCusAddr2, true),
				new DbStringParameter("@endCUSCity", endCusCity, true),
				new DbStringParameter("@endCUSState", endCusState, true),
				new DbStringParameter("@endCUSZip", endCusZip, true),
				new DbIntParameter("@mileageAtEnd", driversLog.MileageAtEnd),
				new DbStringParameter("@note", driversLog.Note, true),
				new DbIntParameter("@cbId", driversLog.DriversLogInternalId));

			driversLog.Expenses.SaveCacheExpenses();
			// After finishing, the car's mileage becomes the end mileage, replacing the start
			// mileage written when the log was created.
			this.UpdateCurrentMileage(driversLog.Car, driversLog.MileageAtEnd.GetValueOrDefault());

			return new FinalDriversLog(driversLog.DriversLogInternalId, driversLog.User);
		}

		/// <summary>
		/// Recomputes the car's mileage from the first log that DriversLogCollection loads for this
		/// user and car. For example, if that first log is final with an end mileage of 12500, the
		/// car's mileage becomes 12500. For an in-progress log the start mileage is used instead,
		/// and a log with any other status leaves the car unchanged.
		/// </summary>
		internal void UpdateCurrentMileage(Users.User user, Car car)
		{
			DriversLogCollection logsCollection = new DriversLogCollection(user, car);
			logsCollection.LoadItems();
			DriversLog firstLog = logsCollection.FirstOrDefault();
			if (firstLog != null)
			{
				switch (firstLog.Status)
				{
					case DriversLogStatus.InProgress:
						this.UpdateCurrentMileage(car, ((InProgressDriversLog)firstLog).MileageAtStart);
						break;
					case DriversLogStatus.Final:
						this.UpdateCurrentMileage(car, ((FinalDriversLog)firstLog).MileageAtEnd);
						break;
				}
			}
			else // Last DriversLog is deleted
			{
				// With no logs left, the car falls back to its initial mileage.
				this.UpdateCurrentMileage(car, car.InitialMileage);
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Produces either free-text location data or customer data for one location, never both.
		/// Every output starts as null, so a null location, or a type with no case below, binds
		/// null to all eight columns.
		/// </summary>
		private void SetLocationFields(ILocationInfo locationInfo, out string locationText, out int? cusId, out string cusName,
			out string cusAddr1, out string cusAddr2, out string cusCity, out string cusState, out string cusZip)
		{
			locationText = null;
			cusId = null;
			cusName = null;
			cusAddr1 = null;
			cusAddr2 = null;
			cusCity = null;
			cusState = null;
			cusZip = null;

			if (locationInfo != null)
			{
				switch (locationInfo.Type)
				{
					case LocationInfoType.Customer:
						// A customer location with a Customer object fills the customer id and
						// address columns and leaves the text null. Without a Customer object,
						// only its Name goes into the text column.
						LocationInfoCustomer customerLocation = (LocationInfoCustomer)locationInfo;
						if (customerLocation.Customer != null)
						{
							cusId = customerLocation.Customer.CustomerInternalId;
							cusName = customerLocation.Name;
							cusAddr1 = customerLocation.Address1;
							cusAddr2 = customerLocation.Address2;
							cusCity = customerLocation.City;
							cusState = customerLocation.State;
							cusZip = customerLocation.Zip;
						}
						else
						{
							locationText = customerLocation.Name;
						}
						break;
					case LocationInfoType.Text:
						LocationInfoText textLocation = (LocationInfoText)locationInfo;
						locationText = textLocation.Text;
						break;
				}
			}
		}

		/// <summary>
		/// Both the save paths and the recompute above end here; the car row is updated in place,
		/// with no check on the value.
		/// </summary>
		private void UpdateCurrentMileage(Car car, int currentMileage)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCurrentMileageStatement, false,
				new DbIntParameter("@currentMileage", currentMileage),
				new DbIntParameter("@carId", car.CarInternalId));
		}

		/// <summary>
		/// Reads the id assigned by the insert that ran just before this call.
		/// </summary>
		private void InsertTemporaryEditableDriversLogs(NewDriversLog driversLog)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryEditableDriversLogsStatement, false,
				new DbIntParameter("@cbId", driversLog.InternalDriversLogId));
		}
		#endregion
	}
}
