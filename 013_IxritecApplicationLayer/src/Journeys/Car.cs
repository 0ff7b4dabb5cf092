/*
 * Wraps a business-layer car for the application layer and passes its properties through
 * read-only. The three custom field labels are fetched asynchronously through CustomTaskScheduler.
 * Two cars are equal when both sides have a business-layer car with the same internal id.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using BlCar = Ixritec.BusinessLayer.Cars.Car;
namespace Ixritec.ApplicationLayer.Journeys
{
    public class Car
    {
        private readonly BlCar _blCar;

        internal Car(BlCar blCar)
        {
            _blCar = blCar;
        }

        public string LicensePlate => _blCar.LicensePlate;

        public string Description => _blCar.Description;

        public DateTime? Added => _blCar.Added;

        public int InitialMileage => _blCar.InitialMileage;

        public int? CurrentMileage => _blCar.CurrentMileage;

        public decimal? MaxWeight => _blCar.MaxWeight;

        public decimal? MaxVolume => _blCar.MaxVolume;

        public string Depot => _blCar.Depot;

        public string TextField => _blCar.TextField;

        public int? IntegerField => _blCar.IntegerField;

        public decimal? DecimalField => _blCar.DecimalField;

        internal BlCar BlCar => _blCar;

        internal int CarInternalId => _blCar.CarInternalId;

        /// <summary>
        /// The label is read inside the scheduled delegate and returned through the captured local.
        /// Awaiting Schedule before returning gives the caller the value read there, not the
        /// initial null. The integer and decimal label getters below work the same way.
        /// </summary>
        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => {
                result = BlCar.TextFieldLabel;
            });

            return result;
        }
        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => {
                result = BlCar.IntegerFieldLabel;
            });

            return result;
        }
        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => {
                result = BlCar.DecimalFieldLabel;
            });

            return result;
        }

        /// <summary>
        /// Two Cars are equal when both wrap a business-layer car with the same CarInternalId, even
        /// if the wrappers are different objects; for example, two wrappers of the car with id 42
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            Car objectToCompare = obj as Car;

            if (objectToCompare != null)
            {
                // This is the result when either side has no business-layer car: plain reference
                // equality, which the id check below overrides when both cars are present.
                isEqual = base.Equals(obj);

                if (BlCar != null && objectToCompare.BlCar != null)
                {
                    isEqual = BlCar.CarInternalId == objectToCompare.BlCar.CarInternalId;
                }
            }

            return isEqual;
        }
    }
}
