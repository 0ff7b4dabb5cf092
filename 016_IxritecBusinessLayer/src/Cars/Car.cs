/*
 * Loads a single row from the Car table by internal id when the object is constructed, and exposes
 * its columns as read-only properties. The three reserved columns appear as custom text, integer
 * and decimal fields, and their display labels come from CustomLabelLoader. The car's drivers'
 * logs are not queried up front. They are built on the first read of DriversLogs, using the user
 * passed to the constructor, and are scoped to this car's CarInternalId, which is already set from
 * the row by then.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars
{
    public class Car
    {
        private const string CarStatement =
            @"
         select Car.CAR_ID as CarInternalId,
                Car.CAR_LicensePlate as LicensePlate,
                Car.CAR_Depot as Depot,
                Car.CAR_Description as Description,
                Car.CAR_Added as Added,
                Car.CAR_InitialMileage as InitialMileage,
                Car.CAR_CurrentMileage as CurrentMileage,
                Car.CAR_MaxWeight as MaxWeight,
                Car.CAR_MaxVolume as MaxVolume,
                Car.CAR_TReserved as TReserved,
                Car.CAR_LReserved as LReserved,
                Car.CAR_NReserved as NReserved
           from Car
          where Car.CAR_ID = @carId";

        private readonly Lazy<DriversLogCollection> _driversLogCollection;

        internal Car(int carInternalId, User user)
        {
            // The using block disposes the row once the fields have been copied, so nothing keeps
            // the reader open after construction.
            using (DbDataReaderRow carRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CarStatement, true,
                new DbIntParameter("carId", carInternalId)))
            {
                // A null row means no car has this id. Construction then fails with
                // RecordNotFoundException rather than producing an empty Car.
                if (carRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(carRow);
            }

            // The lambda captures this and user. No DriversLogCollection, and so no CarBook query,
            // exists until DriversLogs is first read, and later reads return the same instance.
            _driversLogCollection = new Lazy<DriversLogCollection>(() => new DriversLogCollection(user, this));
        }

        public int CarInternalId { get; private set; }
        public string LicensePlate { get; private set; }
        public string Description { get; private set; }
        public DateTime? Added { get; private set; }
        public int InitialMileage { get; private set; }
        public int? CurrentMileage { get; private set; }
        public decimal? MaxWeight { get; private set; }
        public decimal? MaxVolume { get; private set; }
        public string Depot { get; private set; }

        /// <summary>
        /// These three properties are filled from the TReserved, LReserved and NReserved columns.
        /// Their labels come from the static properties below.
        /// </summary>
        public string TextField { get; private set; }
        public int? IntegerField { get; private set; }
        public decimal? DecimalField { get; private set; }

        public DriversLogCollection DriversLogs
        {
            get { return _driversLogCollection.Value; }
        }

        /// <summary>
        /// The label is not cached here; it is fetched from CustomLabelLoader again on every read.
        /// </summary>
        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CarCustomText); }
        }

        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CarCustomInteger); }
        }

        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CarCustomDecimal); }
        }

        /// <summary>
        /// Non-nullable properties fall back to 0 through GetValueOrDefault, while nullable ones
        /// keep the database null. For example, if both mileage columns are null, InitialMileage
        /// becomes 0 but CurrentMileage stays null.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            CarInternalId = dataReaderRow.GetIntValue("CarInternalId").GetValueOrDefault();
            LicensePlate = dataReaderRow.GetStringValue("LicensePlate", true);
            Description = dataReaderRow.GetStringValue("Description", true);
            Depot = dataReaderRow.GetStringValue("Depot", true);
            Added = dataReaderRow.GetDateTimeValue("Added");
            InitialMileage = dataReaderRow.GetIntValue("InitialMileage").GetValueOrDefault();
            CurrentMileage = dataReaderRow.GetIntValue("CurrentMileage");
            MaxWeight = dataReaderRow.GetDecimalValue("MaxWeight");
            MaxVolume = dataReaderRow.GetDecimalValue("MaxVolume");

            // The reserved columns map by type: N goes to the decimal field, L to the integer
            // field and T to the text field.
            DecimalField = dataReaderRow.GetDecimalValue("NReserved");
            IntegerField = dataReaderRow.GetIntValue("LReserved");
            TextField = dataReaderRow.GetStringValue("TReserved", true);
        }
    }
}
