/*
 * Presents a user's journeys to the UI: it loads drivers logs and a chosen car's car book into
 * cached Journey lists, decides whether a new journey may be started, and creates one. Loading
 * runs inside CustomTaskScheduler.Schedule, and list changes are announced through events posted
 * to the UI context. Each cached journey is subscribed to JourneyRemoved and each created
 * NewJourney to JourneyAdded, so the handlers keep the cached lists in step and report indexes
 * into them. A list raises change events only after its Get method has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.ApplicationLayer.Journeys
{
    public class JourneysPresenter : IDisposable
    {
        readonly User _user;

        /// <summary>
        /// Business collections behind the cached lists, kept so the add handler can reload them
        /// and find the new journey's position; both are null until GetDriversLogAsync or
        /// GetCarBookAsync runs.
        /// </summary>
        DriversLogCollection _driversLogCollection;
        DriversLogCollection _carBookCollection;

        /// <summary>
        /// Lists handed to the CollectionPresenter and changed in place by the handlers, so every
        /// index in an add or remove event is a position in these lists.
        /// </summary>
        List<Journey> _driversLogs;
        List<Journey> _carBooks;

        internal JourneysPresenter(User user)
        {
            _user = user;
        }

        public event EventHandler<CollectionItemAddEventArgs<Journey>> JourneyAddedToDriversLog;

        public event EventHandler<CollectionItemAddEventArgs<Journey>> JourneyAddedToCarBook;

        public event EventHandler<CollectionItemRemoveEventArgs<Journey>> JourneyRemovedToDriversLog;

        public event EventHandler<CollectionItemRemoveEventArgs<Journey>> JourneyRemovedToCarBook;

        /// <summary>
        /// Checks wether journey can be created
        /// </summary>
        public async Task<bool> CanCreateNewJourneyAsync()
        {
            // Creation is allowed only when the user has no in-progress drivers log and the
            // management type is Driver; for example, with one in-progress log the count is 1, the
            // result is false and the configuration is never read.
            Boolean result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                var driversLogs = _user.BlUser.DriversLogs;
                var filterBuilder = new DriversLogCollectionFilterBuilder();
                filterBuilder.FitlerInProgressDriversLog();
                driversLogs.LoadItems(filterBuilder);

                result = driversLogs.Count == 0;
            });

            if (result)
            {
                var driversLogManagementType = await _user.Configuration.GetDriversLogManagementTypeAsync();
                result = driversLogManagementType.Equals(DriversLogManagementType.Driver);
            }

            return result;
        }

        /// <summary>
        /// Creates a new journey
        /// </summary>
        public async Task<NewJourney> CreateNewJourneyAsync()
        {
            NewJourney returnResult = null;

            Car car = null;

            // Calling this while creation is not allowed throws InvalidOperationException instead
            // of creating anything.
            if (!await this.CanCreateNewJourneyAsync())
            {
                throw new InvalidOperationException("Can not create new !");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                var driversLogs = _user.BlUser.DriversLogs;
                var filterBuilder = new DriversLogCollectionFilterBuilder();
                // Only final logs are loaded here; the first one, if any, supplies the car preset
                // on the new journey, otherwise car stays null and SetCarAsync receives null.
                filterBuilder.FitlerFinalDriversLogs();
                driversLogs.LoadItems(filterBuilder);

                returnResult = new NewJourney(driversLogs.AddDriversLog());
                // Once the new journey is finalized, this subscription lets the presenter insert
                // it into the cached lists.
                returnResult.JourneyAdded += HandleOnJourneyAdded;

                if (driversLogs.FirstOrDefault() is FinalDriversLog driversLog)
                {
                    car = new Car(driversLog.Car);
                }
            });

            // Runs after the scheduled block has finished, so both returnResult and car are set by
            // then.
            await returnResult.SetCarAsync(car);

            return returnResult;
        }

        /// <summary>
        /// Detaches the removal handler from the cached journeys so that replaced or disposed lists
        /// stop calling back into this presenter.
        /// </summary>
        void UnhookDriverLogsEvents()
        {
            if (this._driversLogs != null)
            {
                foreach (var item in this._driversLogs)
                {
                    item.JourneyRemoved -= HandleOnJourneyRemoved;
                }
            }
        }

        void UnhookCarBooksEvents()
        {
            if (this._carBooks != null)
            {
                foreach (var item in this._carBooks)
                {
                    item.JourneyRemoved -= HandleOnJourneyRemoved;
                }
            }
        }

        /// <summary>
        /// One-shot handler: it detaches from the NewJourney, starts tracking removal of the final
        /// journey, then works out and announces where that journey sits in each loaded list.
        /// </summary>
        async void HandleOnJourneyAdded(object sender, Journey finalJourney)
        {
            var newJourney = (NewJourney)sender;

            newJourney.JourneyAdded -= HandleOnJourneyAdded;

            finalJourney.JourneyRemoved += HandleOnJourneyRemoved;

            var handlerJourneyAddedToDriversLog = JourneyAddedToDriversLog;

            // Skipped when nobody listens or when GetDriversLogAsync has not loaded the collection
            // yet.
            if (handlerJourneyAddedToDriversLog != null && this._driversLogCollection != null)
            {
                int newIndex = -1;

                await CustomTaskScheduler.Schedule(() =>
                {
                    // Reloading picks up the newly finalized log so its position can be found.
                    this._driversLogCollection.LoadItems();

                    // In-progress and final logs are counted, matching the cached list built in
                    // GetDriversLogAsync, so the index is a position in that list.
                    var journeys = this._driversLogCollection.Where(x => x.Status.Equals(DriversLogStatus.InProgress) || x.Status.Equals(DriversLogStatus.Final)).ToList();
                    // Only final logs can match, since the added journey is final.
                    newIndex = journeys.FindIndex(x => x is FinalDriversLog finalLog && finalLog.DriversLogInternalId.Equals(finalJourney.DriversLogInternalId));
                });

                // An index of -1 means the log is not in the reloaded collection, and then nothing
                // is inserted and no event is raised.
                if (newIndex > -1)
                {
                    //just in case
                    var current = this._driversLogs.FirstOrDefault(x => x.DriversLogInternalId.Equals(finalJourney.DriversLogInternalId));

                    // The insert is skipped if the journey is already cached, but the event is
                    // still raised; for example, if the log is found at position 1 of three, it
                    // goes in at index 1 and listeners receive index 1.
                    if (current == null)
                    {
                        this._driversLogs.Insert(newIndex, finalJourney);
                    }

                    // Subscribers are invoked through PostInUiContext rather than on the thread
                    // that computed the index.
                    ApplicationSessionContext.Instance.PostInUiContext(() => handlerJourneyAddedToDriversLog(this, new CollectionItemAddEventArgs<Journey>(finalJourney, newIndex)));
                }
            }

            var handlerJourneyAddedToCarBook = JourneyAddedToCarBook;

            if (handlerJourneyAddedToCarBook != null && this._carBookCollection != null)
            {
                int newIndex = -1;

                await CustomTaskScheduler.Schedule(() =>
                {
                    this._carBookCollection.LoadItems();

                    // Only final logs are counted, matching GetCarBookAsync, and the cast relies
                    // on every Final-status item being a FinalDriversLog.
                    var journeys = this._carBookCollection.Where(x => x.Status.Equals(DriversLogStatus.Final)).ToList();
                    newIndex = journeys.FindIndex(x => ((FinalDriversLog)x).DriversLogInternalId.Equals(finalJourney.DriversLogInternalId));
                });

                // A log that is not in the loaded car's collection gives -1, so the car book is
                // left unchanged.
                if (newIndex > -1)
                {
                    //just in case
                    var current = this._carBooks.FirstOrDefault(x => x.DriversLogInternalId.Equals(finalJourney.DriversLogInternalId));

                    if (current == null)
                    {
                        this._carBooks.Insert(newIndex, finalJourney);
                    }

                    ApplicationSessionContext.Instance.PostInUiContext(() => handlerJourneyAddedToCarBook(this, new CollectionItemAddEventArgs<Journey>(finalJourney, newIndex)));
                }
            }
        }

        /// <summary>
        /// One-shot handler: it detaches from the removed journey, finds it by internal id in each
        /// cached list, removes it and reports the index it held.
        /// </summary>
        async void HandleOnJourneyRemoved(object sender, EventArgs eventArgs)
        {
            var journey = (Journey)sender;
            journey.JourneyRemoved -= HandleOnJourneyRemoved;

            var handlerJourneyRemovedToDriversLog = JourneyRemovedToDriversLog;

            if (handlerJourneyRemovedToDriversLog != null && this._driversLogs != null)
            {
                int oldIndex = -1;
                // The index is taken before RemoveAt, so the event carries the position the
                // journey had before removal.
                await CustomTaskScheduler.Schedule(() => oldIndex = this._driversLogs.FindIndex(x => x.DriversLogInternalId.Equals(journey.DriversLogInternalId)));
                if (oldIndex > -1)
                {
                    //just in case
                    var current = this._driversLogs.FirstOrDefault(x => x.DriversLogInternalId.Equals(journey.DriversLogInternalId));

                    if (current != null)
                    {
                        this._driversLogs.RemoveAt(oldIndex);
                    }

                    ApplicationSessionContext.Instance.PostInUiContext(() => handlerJourneyRemovedToDriversLog(this, new CollectionItemRemoveEventArgs<Journey>(journey, oldIndex)));
                }
            }

            // The same journey may sit in both lists, and each list is checked and updated on its
            // own.
            var handlerJourneyRemovedToCarBook = JourneyRemovedToCarBook;

            if (handlerJourneyRemovedToCarBook != null && this._carBooks != null)
            {
                int oldIndex = -1;
                await CustomTaskScheduler.Schedule(() => oldIndex = this._carBooks.FindIndex(x => x.DriversLogInternalId.Equals(journey.DriversLogInternalId)));
                if (oldIndex > -1)
                {
                    //just in case
                    var current = this._carBooks.FirstOrDefault(x => x.DriversLogInternalId.Equals(journey.DriversLogInternalId));

                    if (current != null)
                    {
                        this._carBooks.RemoveAt(oldIndex);
                    }

                    ApplicationSessionContext.Instance.PostInUiContext(() => handlerJourneyRemovedToCarBook(this, new CollectionItemRemoveEventArgs<Journey>(journey, oldIndex)));
                }
            }
        }

        /// <summary>
        /// Gets user cars list
        /// </summary>
        public async Task<CollectionPresenter<Car>> GetCarsAsync()
        {
            // A fresh list is built on each call, and no events are tracked for cars.
            var result = new List<Car>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var cars = this._user.BlUser.Cars;
                cars.LoadItems();
                result.AddRange(cars.Select(x => new Car(x)));
            });

            return new CollectionPresenter<Car>(result);
        }

        /// <summary>
        /// Gets user driver logs list
        /// </summary>
        public async Task<CollectionPresenter<Journey>> GetDriversLogAsync()
        {
            // The previous journeys are unhooked before the list is replaced so they no longer
            // report removals here.
            this.UnhookDriverLogsEvents();

            this._driversLogs = new List<Journey>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The collection is kept so HandleOnJourneyAdded can reload it later.
                this._driversLogCollection = this._user.BlUser.DriversLogs;
                this._driversLogCollection.LoadItems();
                foreach (var item in this._driversLogCollection)
                {
                    Journey journey = null;
                    // Statuses other than InProgress and Final produce no journey and are left out
                    // of the list.
                    switch (item.Status)
                    {
                        case DriversLogStatus.InProgress:
                            journey = new Journey((InProgressDriversLog)item);
                            break;
                        case DriversLogStatus.Final:
                            journey = new Journey((FinalDriversLog)item);
                            break;
                    }

                    if (journey != null)
                    {
                        journey.JourneyRemoved += HandleOnJourneyRemoved;
                        this._driversLogs.Add(journey);
                    }
                }
            });

            return new CollectionPresenter<Journey>(this._driversLogs);
        }

        /// <summary>
        /// Removes the removal handlers from both cached lists; the event subscribers of this
        /// presenter are left as they are.
        /// </summary>
        public void Dispose()
        {
            this.UnhookCarBooksEvents();
            this.UnhookDriverLogsEvents();
        }

        /// <summary>
        /// Gets user car book by car
        /// </summary>
        public async Task<CollectionPresenter<Journey>> GetCarBookAsync(Car car)
        {
            // Replacing the list drops the previous car's journeys, after their handlers have been
            // detached.
            this.UnhookCarBooksEvents();

            this._carBooks = new List<Journey>();

            await CustomTaskScheduler.Schedule(() =>
            {
                this._carBookCollection = car.BlCar.DriversLogs;
                this._carBookCollection.LoadItems();
                foreach (var item in this._carBookCollection)
                {
                    Journey journey = null;
                    // Only final logs become journeys in a car book, and any other status is left
                    // out.
                    switch (item.Status)
                    {
                        case DriversLogStatus.Final:
                            journey = new Journey((FinalDriversLog)item);
                            break;
                    }

                    if (journey != null)
                    {
                        journey.JourneyRemoved += HandleOnJourneyRemoved;
                        this._carBooks.Add(journey);
                    }
                }
            });

            return new CollectionPresenter<Journey>(this._carBooks);
        }
    }  
}
