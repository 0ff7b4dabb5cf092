/*
 * Wraps a business-layer absence request for editing and turns it into a saved absence. Most
 * properties read and write the BL request directly, while Type is kept as a CodelistItem wrapper
 * that is synced on each set. The available types are fetched once through CodelistsRepository and
 * then reused. GetFailedValidations awaits those types and then collects the failures. Save runs
 * the validation, asks the presenter's absence collection to store the request only if it passed,
 * and then raises the request-added event on the presenter. Setting AllDay to true also resets the
 * start and end times to the BL defaults.
 */
namespace Ixritec.ApplicationLayer.Absences
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;

    /// <summary>
    ///  The absence request.
    /// </summary>
    public class AbsenceRequest
    {
        /// <summary>
        /// Business-layer request behind this wrapper; every property except Type reads from and
        /// writes to it directly, and Save hands it to the absence collection.
        /// </summary>
        internal Ixritec.BusinessLayer.Absences.AbsenceRequest _requestBl;

        /// <summary>
        /// Cached wrapper of the BL type; it is refreshed only by the constructor and the Type
        /// setter.
        /// </summary>
        private CodelistItem _type;

        /// <summary>
        /// Filled by the first GetAvailableTypes call and then kept for the life of this request.
        /// </summary>
        private CollectionPresenter<CodelistItem> _availableTypes;

        private AbsencesPresenter _absencesPresenter;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbsenceRequest"/> class.
        /// </summary>
        /// <param name="requestBl">
        /// The BL entity.
        /// </param>
        /// <param name="presenter">
        /// The presenter.
        /// </param>
        public AbsenceRequest(Ixritec.BusinessLayer.Absences.AbsenceRequest requestBl, AbsencesPresenter presenter)
        {
            this._requestBl = requestBl;

            // A null BL type leaves _type null, which GetFailedValidations reports as TypeIsEmpty
            // when at least one type is available.
            if (this._requestBl.Type != null)
            {
                this._type = new CodelistItem(this._requestBl.Type);
            }

            this._absencesPresenter = presenter;
        }

        /// <summary>
        /// Gets or sets the absence type.
        /// </summary>
        public CodelistItem Type
        {
            get
            {
                return this._type;
            }

            set
            {
                this._type = value;
                // Writes the wrapped BL item, or null when the value is null, so the wrapper and
                // the BL request keep the same type.
                this._requestBl.Type = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Gets all available types of absence.
        /// </summary>
        /// <returns>
        /// Collection of available types asynchronously.
        /// </returns>
        public async Task<CollectionPresenter<CodelistItem>> GetAvailableTypes()
        {
            // Only the first call reaches the repository, whose delegate reads AvailableTypes from
            // the BL request; if the repository returned null, the next call would query again.
            if (this._availableTypes == null)
            {
                this._availableTypes =
                    await new CodelistsRepository().GetCodelistValuesAsync(() => this._requestBl.AvailableTypes);
            }

            return this._availableTypes;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the absence is all day.
        /// </summary>
        public bool AllDay
        {
            get            
            {
                return this._requestBl.AllDay;
            }

            set
            {
                this._requestBl.AllDay = value;
                // Switching to all day overwrites any entered times with the BL defaults;
                // switching back to false keeps those defaults rather than restoring the earlier
                // times.
                if (this._requestBl.AllDay)
                {
                    this._requestBl.StartTime = this._requestBl.DefaultStartTime;
                    this._requestBl.EndTime = this._requestBl.DefaultEndTime;
                }
            }
        }

        /// <summary>
        /// Gets or sets the absence day.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return this._requestBl.Start;
            }

            set
            {
                this._requestBl.Start = value;
            }
        }

        /// <summary>
        /// Gets or sets the absence day.
        /// </summary>
        public DateTime End
        {
            get
            {
                return this._requestBl.End;
            }

            set
            {
                this._requestBl.End = value;
            }
        }

        /// <summary>
        /// Gets or sets the absence start.
        /// </summary>
        public TimeSpan? StartTime
        {
            get
            {
                return this._requestBl.StartTime;
            }

            set
            {
                this._requestBl.StartTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the absence end.
        /// </summary>
        public TimeSpan? EndTime
        {
            get
            {
                return this._requestBl.EndTime;
            }

            set
            {
                this._requestBl.EndTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the absence note.
        /// </summary>
        public string Note
        {
            get
            {
                return this._requestBl.Note;
            }

            set
            {
                this._requestBl.Note = value;
            }
        }

        /// <summary>
        /// Validates the absence request.
        /// </summary>
        /// <returns>
        /// Validation result.
        /// </returns>
        public async Task<ValidationResult<AbsenceRequestValidation>> GetFailedValidations()
        {
            var errors = new List<AbsenceRequestValidation>();
            // Awaited before the scheduled block because the type check needs the number of
            // available types.
            var availableTypes = await this.GetAvailableTypes();

            // The checks run inside CustomTaskScheduler.Schedule and fill the errors list, which
            // is read only after the await completes.
            await CustomTaskScheduler.Schedule(() =>
                {
                    // Type
                    if (this.Type == null && availableTypes.Count > 0)
                    {
                        // A missing type is an error only when at least one type can be chosen;
                        // with an empty list no type is required.
                        errors.Add(AbsenceRequestValidation.TypeIsEmpty);
                    }

                    // Times
                    var start = this.Start;
                    var end = this.End;

                    // Compares the dates alone, so Start 2.1. and End 1.1. gives a negative span
                    // and EndBeforeStart.
                    if (end.Subtract(start).TotalMilliseconds < 0)
                    {
                        errors.Add(AbsenceRequestValidation.EndBeforeStart);
                    }

                    // Times are checked only for part-day requests.
                    if (!this.AllDay)
                    {
                        // When both times are missing only StartTimeIsEmpty is added;
                        // EndTimeIsEmpty is added only when the start time is present and the end
                        // time is not.
                        if (!this.StartTime.HasValue || !this.EndTime.HasValue)
                        {
                            if (!this.StartTime.HasValue)
                            {
                                errors.Add(AbsenceRequestValidation.StartTimeIsEmpty);
                            }
                            else
                            {
                                errors.Add(AbsenceRequestValidation.EndTimeIsEmpty);
                            }
                        }
                        else
                        {
                            // Times are compared only when start and end fall on the same date, so
                            // there is no duplicate with the date check above: 1.1. 14:00 to 1.1.
                            // 10:00 gives minus four hours and EndBeforeStart, while 1.1. 14:00 to
                            // 2.1. 10:00 is not checked here.
                            if (this.Start.Equals(this.End))
                            {
                                var startDateTime = this.Start.Add(this.StartTime.Value);
                                var endDateTime = this.End.Add(this.EndTime.Value);
                                if (endDateTime.Subtract(startDateTime).TotalMilliseconds < 0)
                                {
                                    errors.Add(AbsenceRequestValidation.EndBeforeStart);
                                }
                            }
                        }
                    }
                });

            return new ValidationResult<AbsenceRequestValidation>(errors);
        }

        /// <summary>
        /// Saves the request if it is valid.
        /// </summary>
        /// <returns>
        /// Saved absence entity if validation was successfull.
        /// </returns>
        public async Task<Absence> Save()
        {
            // Validation runs first, and its Result decides whether anything is stored.
            var validations = await this.GetFailedValidations();
            Absence absence = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (validations.Result)
                    {
                        // The presenter's AbsenceCollection stores the BL request and returns the
                        // BL absence, which is wrapped with the same presenter.
                        var absenceBl = this._absencesPresenter.AbsenceCollection.SaveNewRequest(this._requestBl);
                        absence = new Absence(absenceBl, this._absencesPresenter);
                    }
                });

            // Raised even when validation failed; in that case absence is null and Save returns
            // null.
            await this._absencesPresenter.RaiseAbsenceRequestAddedAsync(absence);
            return absence;
        }
    }
}
