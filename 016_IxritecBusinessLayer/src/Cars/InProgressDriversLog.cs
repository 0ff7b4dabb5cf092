/*
 * Loads one saved but not yet final drivers log from the CarBook table by its id and exposes it
 * for completion. The constructor reads a single row and fills the plain properties at once. It
 * wraps the car, the user and the start location in Lazy values, so they are built only when first
 * read. The caller then sets EndLocation, MileageAtEnd and Note, and either calls SaveAsFinal,
 * which validates and hands the object to DriversLogRepository, or calls SaveOnlyExpenses.
 */
using System;
using Ixritec.BusinessLayer.Cars.Repository;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars
{
    public class InProgressDriversLog : DriversLog
    {
        #region Private Readonly Fields

        /// <summary>
        /// Reads one CarBook row; the column aliases are the names FillFieldsFromDataReader asks
        /// for, so renaming either side breaks the load.
        /// </summary>
        private const string DriversLogStatement =
@"
         select CarBook.CB_ID as DriversLogInternalId,
                CarBook.CB_Date as Date,
                CarBook.CB_Type as Type,
                CarBook.CB_StartLocation as StartLocation,
                CarBook.CB_StartCUSId as StartCustomerId,
                CarBook.CB_StartCUSName as StartCUSName,
                CarBook.CB_StartCUSAddr1 as StartCUSAddr1,
                CarBook.CB_StartCUSAddr2 as StartCUSAddr2,
                CarBook.CB_StartCUSCity as StartCUSCity,
                CarBook.CB_StartCUSState as StartCUSState,
                CarBook.CB_StartCUSZip as StartCUSZip,
                CarBook.CB_MileageAtStart as MileageAtStart,
                CarBook.CAR_ID as CarId,
                CarBook.USR_ID as UserId,
                CarBook.CB_Note as Note
           from CarBook
          where CarBook.CB_ID = @cbId";

		private readonly User _userOwner;
        private readonly DriversLogRepository _driversLogRepository;
        private readonly DriversLogValidationRepository _driversLogValidationRepository;

        #endregion

        #region Private Fields

        /// <summary>
        /// Set only after a successful SaveAsFinal, so a second SaveAsFinal on the same instance
        /// throws.
        /// </summary>
        private bool _isSave;
        private Lazy<Car> _car;
        private Lazy<User> _user;
        private Lazy<ILocationInfo> _startLocationInfo;

        #endregion

        internal InProgressDriversLog(int driversLogInternalId, User userOwner)
            : base(userOwner, driversLogInternalId)
        {
            var database = DatabaseContext.Current.Database;
			
			_userOwner = userOwner;
			
            // An id with no CarBook row gives a null row and ends construction with
            // RecordNotFoundException, before the repositories are created.
            using (var dataReaderRow = database.ExecuteQueryTopOne(DriversLogStatement, true,
                new DbIntParameter("cbId", driversLogInternalId)))
            {

                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }

            _driversLogRepository = new DriversLogRepository();
            _driversLogValidationRepository = new DriversLogValidationRepository();
        }

        public override DriversLogStatus Status => DriversLogStatus.InProgress;
        public int DriversLogInternalId { get; private set; }
        public Car Car => _car.Value;
        public User User => _user.Value;
        public DateTime Date { get; private set; }
        public DriversLogType Type { get; private set; }
        public ILocationInfo StartLocation => _startLocationInfo.Value;
        public ILocationInfo EndLocation { get; set; }
        public int MileageAtStart { get; private set; }

        [MandatoryFieldForFinal]
        public int? MileageAtEnd { get; set; }

        public string Note { get; set; }

        public DriversLogValidation ValidateAsFinal()
        {
            return _driversLogValidationRepository.ValidateAsFinal(this);
        }

        public FinalDriversLog SaveAsFinal()
        {
            if (_isSave)
            {
                throw new InvalidOperationException();
            }
            // Validation runs again here even if the caller already validated, so edits made after
            // ValidateAsFinal are checked; a failed check throws without saving.
            if (!ValidateAsFinal().Result)
            {
                throw new InvalidOperationException();
            }
            var finalDriversLog = _driversLogRepository.SaveAsFinal(this);
            // The flag is set only after the repository returns, so if the repository save throws,
            // the object can be saved again.
            _isSave = true;
            return finalDriversLog;
        }
        
        /// <summary>
        /// Saves the cached expenses of the inherited Expenses collection without validating or
        /// touching _isSave, so it works before or after SaveAsFinal.
        /// </summary>
        public void SaveOnlyExpenses()
        {
            Expenses.SaveCacheExpenses();
        }
        #region [ PRIVATE methods ]

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // GetValueOrDefault turns null columns into defaults: a null CarId becomes car id 0
            // and a null Date becomes DateTime.MinValue.
            DriversLogInternalId = dataReaderRow.GetIntValue("DriversLogInternalId").GetValueOrDefault();

            var carId = dataReaderRow.GetIntValue("CarId").GetValueOrDefault();
            // The Car is built with the owner rather than the log's own user, and only when Car is
            // first read.
            _car = new Lazy<Car>(() => new Car(carId, _userOwner));

            var userId = dataReaderRow.GetIntValue("UserId").GetValueOrDefault();
            _user = new Lazy<User>(() => new User(userId));

            Date = dataReaderRow.GetDateTimeValue("Date").GetValueOrDefault();
			
			string driversLogType = dataReaderRow.GetStringValue("Type", true);
            var driversLogTypeToDbValueConverter = new DriversLogTypeToDbValueConverter();

            // The stored Type string is mapped to the enum by DriversLogTypeToDbValueConverter.
            Type = driversLogTypeToDbValueConverter.Convert(driversLogType);
            MileageAtStart = dataReaderRow.GetIntValue("MileageAtStart").GetValueOrDefault();
            Note = dataReaderRow.GetStringValue("Note", true);

            var startCustomerId = dataReaderRow.GetIntValue("StartCustomerId");
            var startLocation = dataReaderRow.GetStringValue("StartLocation", true);
            // A customer id takes precedence over free text. The address columns stored on the row
            // are used even when Customer.CheckIfExists is false, and in that case the location
            // carries a null Customer.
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
                        Customer.CheckIfExists(startCustomerId.Value)
                            ? new Customer(startCustomerId.Value)
                            : null, startCusName, startCusAddr1, startCusAddr2, startCusCity, startCusState,
                        startCusZip));
            }
            else if (startLocation != null)
            {
                // With no customer id, the free-text StartLocation column becomes a
                // LocationInfoText.
                _startLocationInfo = new Lazy<ILocationInfo>(() => new LocationInfoText(startLocation));
            }
        }

        #endregion
    }
}
