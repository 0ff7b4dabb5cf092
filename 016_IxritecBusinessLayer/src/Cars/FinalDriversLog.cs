/*
 * A completed drivers' log whose constructor loads exactly one CarBook row and throws
 * RecordNotFoundException if the row is absent. Scalar columns are copied at once. The car, the
 * user and both locations are wrapped in Lazy, so Car, User and Customer lookups happen only when
 * first read. A location is built from the stored customer name and address when a customer id is
 * present, otherwise from free text. Delete is guarded by DriversLogDeleteRepository, which checks
 * the owning user's right to delete.
 */
using System;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Cars.Repository;

namespace Ixritec.BusinessLayer.Cars
{
    public class FinalDriversLog : DriversLog
    {
        /// <summary>
        /// Besides the customer ids, the select fetches stored copies of each customer's name and
        /// address. A location therefore keeps those values even if the customer no longer exists.
        /// </summary>
        private const string DriversLogStatement =
            @"
         select CarBook.CB_ID as DriversLogInternalId,
                CarBook.CB_Date as Date,
                CarBook.CB_Type as Type,
                CarBook.CB_StartLocation as StartLocation,
                CarBook.CB_EndLocation as EndLocation,
                CarBook.CB_StartCUSId as StartCustomerId,
                CarBook.CB_EndCUSId as EndCustomerId,
                CarBook.CB_StartCUSName as StartCUSName,
                CarBook.CB_StartCUSAddr1 as StartCUSAddr1,
                CarBook.CB_StartCUSAddr2 as StartCUSAddr2,
                CarBook.CB_StartCUSCity as StartCUSCity,
                CarBook.CB_StartCUSState as StartCUSState,
                CarBook.CB_StartCUSZip as StartCUSZip,
                CarBook.CB_EndCUSName as EndCUSName,
                CarBook.CB_EndCUSAddr1 as EndCUSAddr1,
                CarBook.CB_EndCUSAddr2 as EndCUSAddr2,
                CarBook.CB_EndCUSCity as EndCUSCity,
                CarBook.CB_EndCUSState as EndCUSState,
                CarBook.CB_EndCUSZip as EndCUSZip,
                CarBook.CB_MileageAtStart as MileageAtStart,
                CarBook.CB_MileageAtEnd as MileageAtEnd,
                CarBook.CAR_ID as CarId,
                CarBook.USR_ID as UserId,
                CarBook.CB_Note as Note
           from CarBook
          where CarBook.CB_ID = @cbId";

        private readonly User _userOwner;
        /// <summary>
        /// These fields are not readonly because FillFieldsFromDataReader assigns them, not the
        /// constructor itself.
        /// </summary>
        private Lazy<Car> _car;
        private Lazy<User> _user;

        /// <summary>
        /// This stays null when the row has neither a customer id nor location text, so
        /// StartLocation can only be read when one of them is set. The same holds for the end
        /// location.
        /// </summary>
        private Lazy<ILocationInfo> _startLocationInfo;
        private Lazy<ILocationInfo> _endLocationInfo;

        private readonly DriversLogDeleteRepository _driversLogDeleteRepository;

        internal FinalDriversLog(int driversLogInternalId, User userOwner) : base(userOwner, driversLogInternalId)
        {
            Database database = DatabaseContext.Current.Database;
            // This is set before FillFieldsFromDataReader runs, because the Car lambda created
            // there passes _userOwner on to the Car.
            _userOwner = userOwner;

            using (DbDataReaderRow driversLogRow = database.ExecuteQueryTopOne(DriversLogStatement, true, new DbIntParameter("cbId", driversLogInternalId)))
            {
                if (driversLogRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(driversLogRow);
            }

            // The repository receives this fully filled log, so it can see its loaded fields.
            _driversLogDeleteRepository = new DriversLogDeleteRepository(this);
        }

        public override DriversLogStatus Status
        {
            get
            {
                return DriversLogStatus.Final;
            }
        }

        public int DriversLogInternalId { get; private set; }

        public Car Car
        {
            get { return _car.Value; }
        }

        public User User
        {
            get { return _user.Value; }
        }

        public DateTime Date { get; private set; }
        public DriversLogType Type { get; private set; }

        public ILocationInfo StartLocation
        {
            get { return _startLocationInfo.Value; }
        }

        public ILocationInfo EndLocation
        {
            get { return _endLocationInfo.Value; }
        }

        public int MileageAtStart { get; private set; }
        public int MileageAtEnd { get; private set; }
        public string Note { get; private set; }

        public bool CheckIfIsDeletable()
        {
            return _driversLogDeleteRepository.CheckIfIsDeletable(_userOwner);
        }

        public void Delete()
        {
            // Delete runs the check again itself, so a caller cannot skip it. A refused delete
            // throws InvalidOperationException and leaves the row in place.
            if (!CheckIfIsDeletable())
            {
                throw new InvalidOperationException("Can not delete !");
            }

            _driversLogDeleteRepository.Delete();
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            DriversLogInternalId = dataReaderRow.GetIntValue("DriversLogInternalId").GetValueOrDefault();
            // A null CAR_ID becomes 0. The Car itself is only constructed when the Car property is
            // first read.
            var carId = dataReaderRow.GetIntValue("CarId").GetValueOrDefault();
            _car = new Lazy<Car>(() => new Car(carId, _userOwner));

            int userId = dataReaderRow.GetIntValue("UserId").GetValueOrDefault();
            _user = new Lazy<User>(() => new User(userId));

            Date = dataReaderRow.GetDateTimeValue("Date").GetValueOrDefault();

            var converter = new DriversLogTypeToDbValueConverter();
            var dbValue = dataReaderRow.GetStringValue("Type", true);
            // The stored text is converted through the shared table. An unrecognised value makes
            // the constructor throw.
            Type = converter.Convert(dbValue);

            MileageAtStart = dataReaderRow.GetIntValue("MileageAtStart").GetValueOrDefault();
            // A null end mileage would become 0 here. The collection only builds a FinalDriversLog
            // when CB_MileageAtEnd is non-null.
            MileageAtEnd = dataReaderRow.GetIntValue("MileageAtEnd").GetValueOrDefault();
            Note = dataReaderRow.GetStringValue("Note", true);

            //Start location
            int? startCustomerId = dataReaderRow.GetIntValue("StartCustomerId");
            var startLocation = dataReaderRow.GetStringValue("StartLocation", true);

            // The address columns are copied now, but the Customer object is created lazily and
            // only if Customer.CheckIfExists confirms it. For a missing customer the location
            // carries a null Customer together with the stored name and address.
            if (startCustomerId != null)
            {
                var startCusName = dataReaderRow.GetStringValue("StartCUSName", true);
                var startCusAddr1 = dataReaderRow.GetStringValue("StartCUSAddr1", true);
                var startCusAddr2 = dataReaderRow.GetStringValue("StartCUSAddr2", true);
                var startCusCity = dataReaderRow.GetStringValue("StartCUSCity", true);
                var startCusState = dataReaderRow.GetStringValue("StartCUSState", true);
                var startCusZip = dataReaderRow.GetStringValue("StartCUSZip", true);

                _startLocationInfo = new Lazy<ILocationInfo>(() =>
                    new LocationInfoCustomer(
                        Customer.CheckIfExists((int)startCustomerId) ? new Customer((int)startCustomerId) : null,
                        startCusName, startCusAddr1, startCusAddr2, startCusCity, startCusState, startCusZip));
            }
            else
            {
                // Free text is used only when there is no customer id; a customer id takes
                // precedence even if text is also stored.
                if (startLocation != null)
                {
                    _startLocationInfo =
                        new Lazy<ILocationInfo>(() => new LocationInfoText(startLocation));
                }
            }

            //End location
            int? endCustomerId = dataReaderRow.GetIntValue("EndCustomerId");
            var endLocation = dataReaderRow.GetStringValue("EndLocation", true);

            if (endCustomerId != null)
            {
                var endCusName = dataReaderRow.GetStringValue("EndCUSName", true);
                var endCusAddr1 = dataReaderRow.GetStringValue("EndCUSAddr1", true);
                var endCusAddr2 = dataReaderRow.GetStringValue("EndCUSAddr2", true);
                var endCusCity = dataReaderRow.GetStringValue("EndCUSCity", true);
                var endCusState = dataReaderRow.GetStringValue("EndCUSState", true);
                var endCusZip = dataReaderRow.GetStringValue("EndCUSZip", true);

                _endLocationInfo = new Lazy<ILocationInfo>(() =>
                    new LocationInfoCustomer(
                        Customer.CheckIfExists((int)endCustomerId) ? new Customer((int)endCustomerId) : null,
                        endCusName, endCusAddr1, endCusAddr2, endCusCity, endCusState, endCusZip));
                // Returning early skips the free-text branch, so the end location follows the same
                // precedence as the start location.
                return;
            }

            if (endLocation != null)
            {
                _endLocationInfo = new Lazy<ILocationInfo>(() => new LocationInfoText(endLocation));
            }
        }
    }
}
