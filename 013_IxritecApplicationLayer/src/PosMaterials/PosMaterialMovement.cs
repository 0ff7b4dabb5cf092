/*
 * Wraps a business-layer POS material movement as a read-only application-layer object. Plain
 * values such as the id, the dates and the free text, integer and decimal fields are read straight
 * from the wrapped object on each access. Related objects (six codelist values, the user and the
 * trip) and the display labels are read inside a callback passed to CustomTaskScheduler.Schedule.
 * That callback is awaited and its result is then returned. Each call builds a new wrapper around
 * the business value, or returns null when that value is null, so callers should not expect the
 * same instance twice. The class is abstract, and a subclass passes the business object in through
 * the internal constructor.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public abstract class PosMaterialMovement
    {
        /// <summary>
        /// Set once in the constructor and never replaced. Every member below reads through it on
        /// each access, so the wrapper shows later changes made to the same business object rather
        /// than a snapshot taken at construction.
        /// </summary>
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialMovement _posMaterialMovement;

        internal PosMaterialMovement(Ixritec.BusinessLayer.PosMaterials.PosMaterialMovement posMaterialMovement)
        {
            _posMaterialMovement = posMaterialMovement;
        }

        public PosMaterialMovementType Type
        {
            // The business enum is converted by its numeric value, so both enums must keep
            // matching underlying values. A value with no matching member still casts without
            // error and gives an unnamed enum value.
            get { return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialMovementType)_posMaterialMovement.Type; }
        }

        public string Id
        {
            get { return _posMaterialMovement.Id; }
        }

        public DateTime CreatedDate
        {
            get { return _posMaterialMovement.CreatedDate; }
        }

        public DateTime? DeliveryDate
        {
            // Returns the business object's ProposedDate under this name; it is null whenever that
            // business value is null.
            get { return _posMaterialMovement.ProposedDate; }
        }

        public string TextField
        {
            get { return _posMaterialMovement.TextField; }
        }

        public int? IntegerField
        {
            get { return _posMaterialMovement.IntegerField; }
        }

        public decimal? DecimalField
        {
            get { return _posMaterialMovement.DecimalField; }
        }

        public string Note
        {
            get { return _posMaterialMovement.Note; }
        }

        /// <summary>
        /// Internal accessor so code in this assembly can reach the wrapped business object without
        /// it appearing in the public API.
        /// </summary>
        internal Ixritec.BusinessLayer.PosMaterials.PosMaterialMovement BlPosMaterialMovement
        {
            get { return _posMaterialMovement; }
        }

        /// <summary>
        /// The local starts as null and is assigned only inside the scheduled callback; it is read
        /// after the await completes, so the returned value is final. A movement without a first
        /// codelist value yields null rather than an empty CodelistItem.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem codelistItem = null;

            // Awaiting the scheduled callback is what makes the assignment to codelistItem visible
            // before the return; returning without awaiting would hand back the initial null.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.Codelist1Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovement.Codelist1Value);
                }
            });

            return codelistItem;
        }

        /// <summary>
        /// Same null-checked, scheduled wrap as slot 1, reading Codelist2Value; slots 3 to 6 below
        /// repeat it with their own business property.
        /// </summary>
        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.Codelist2Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovement.Codelist2Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.Codelist3Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovement.Codelist3Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.Codelist4Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovement.Codelist4Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.Codelist5Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovement.Codelist5Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.Codelist6Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovement.Codelist6Value);
                }
            });

            return codelistItem;
        }

        /// <summary>
        /// A new User wrapper is built on every call from the movement's user, or null is returned
        /// when no user is attached.
        /// </summary>
        public async Task<User> GetUserAsync()
        {
            User user = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.User != null)
                {
                    user = new User(_posMaterialMovement.User);
                }
            });

            return user;
        }

        /// <summary>
        /// Same pattern for the trip: a fresh Trip wrapper per call, or null when the business
        /// movement has no trip.
        /// </summary>
        public async Task<Trip> GetTripAsync()
        {
            Trip trip = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovement.Trip != null)
                {
                    trip = new Trip(_posMaterialMovement.Trip);
                }
            });

            return trip;
        }

        /// <summary>
        /// The label is read from a static member of the business-layer
        /// EditablePosMaterialDeliveryMovement class, not from this instance. As a result every
        /// movement, of whatever subclass, gets the same label text. The read still goes through
        /// the scheduler like the other lookups, and the result is only read after the await.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist1Label;
            });

            return label;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist2Label;
            });

            return label;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist3Label;
            });

            return label;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist4Label;
            });

            return label;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist5Label;
            });

            return label;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist6Label;
            });

            return label;
        }

        /// <summary>
        /// Label for TextField, taken like the codelist labels from the static member of
        /// EditablePosMaterialDeliveryMovement.
        /// </summary>
        public async Task<string> GetTextFieldLabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.TextFieldLabel;
            });

            return label;
        }

        /// <summary>
        /// Label for IntegerField, read from the same static source through the scheduler.
        /// </summary>
        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.IntegerFieldLabel;
            });

            return label;
        }

        /// <summary>
        /// Label for DecimalField, read from the same static source through the scheduler.
        /// </summary>
        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.DecimalFieldLabel;
            });

            return label;
        }
    }
}
