/*
 * Read-only base for a trip, backed by either an in-progress drivers log or a new one. Each
 * constructor sets exactly one of the two fields, and every getter reads the new log when it is
 * set and the in-progress log otherwise. The async getters run on CustomTaskScheduler and wrap
 * business-layer car and location objects into application-layer types.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Cars;

namespace Ixritec.ApplicationLayer.Journeys
{
    public abstract class TripJourney
    {
        private readonly InProgressDriversLog _inProgressDriversLog;
        private readonly NewDriversLog _newDriversLog;

        internal TripJourney(InProgressDriversLog inProgressDriversLog)
        {
            _inProgressDriversLog = inProgressDriversLog;
        }

        internal TripJourney(NewDriversLog newDriversLog)
        {
            _newDriversLog = newDriversLog;
        }

        public JourneyType Type
        {
            // Casts the numeric value from either log type, so JourneyType must line up with the
            // business-layer type values.
            get { return (JourneyType)(_newDriversLog == null ? _inProgressDriversLog.Type : _newDriversLog.Type); }
        }

        public int? MileageAtStart
        {
            // The cast lets both branches of the conditional share the int? type.
            get { return _newDriversLog == null ? (int?)_inProgressDriversLog.MileageAtStart : _newDriversLog.MileageAtStart; }
        }

        public int? MileageAtEnd
        {
            get { return _newDriversLog == null ? _inProgressDriversLog.MileageAtEnd : _newDriversLog.MileageAtEnd; }
        }

        public string Note
        {
            get { return _newDriversLog == null ? _inProgressDriversLog.Note : _newDriversLog.Note; }
        }

        public abstract TripStatus TripStatus { get; }

        /// <summary>
        /// Returns null when the backing log has no car; otherwise it builds a new Car wrapper on
        /// each call.
        /// </summary>
        public async Task<Car> GetCarAsync()
        {
            Car result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var blCar = _newDriversLog == null ? _inProgressDriversLog.Car : _newDriversLog.Car;
                if (blCar != null)
                {
                    result = new Car(blCar);
                }
            });
            return result;
        }

        /// <summary>
        /// Wraps the business-layer location by type; null, or a type other than Customer or Text,
        /// gives a null result.
        /// </summary>
        public async Task<ILocationInfo> GetStartLocationAsync()
        {
            ILocationInfo result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var businessLayerLocation = _newDriversLog == null ? _inProgressDriversLog.StartLocation : _newDriversLog.StartLocation;
                if (businessLayerLocation != null)
                {
                    switch (businessLayerLocation.Type)
                    {
                        case BusinessLayer.Cars.LocationInfoType.Customer:
                            result = new CustomerLocationInfo((LocationInfoCustomer)businessLayerLocation);
                            break;
                        case BusinessLayer.Cars.LocationInfoType.Text:
                            result = new TextLocationInfo((LocationInfoText)businessLayerLocation);
                            break;
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Same mapping as GetStartLocationAsync, applied to the end location.
        /// </summary>
        public async Task<ILocationInfo> GetEndLocationAsync()
        {
            ILocationInfo result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var businessLayerLocation = _newDriversLog == null ? _inProgressDriversLog.EndLocation : _newDriversLog.EndLocation;
                if (businessLayerLocation != null)
                {
                    switch (businessLayerLocation.Type)
                    {
                        case BusinessLayer.Cars.LocationInfoType.Customer:
                            result = new CustomerLocationInfo((LocationInfoCustomer)businessLayerLocation);
                            break;
                        case BusinessLayer.Cars.LocationInfoType.Text:
                            result = new TextLocationInfo((LocationInfoText)businessLayerLocation);
                            break;
                    }
                }
            });
            return result;
        }
    }
}
