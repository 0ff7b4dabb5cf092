/*
 * Base for a group of booking sheet products; it wraps a business-layer product group and exposes
 * its name, unit, rebate type, cap and free fields. The caller supplies the group identifier and
 * the virtual flag. The rebate cap is copied once at construction, while the other values are read
 * from the wrapped group on each access. GetCanAdjustRebatesAsync asks the current user's
 * configuration once and caches the answer, and GetRebateDefinitionsAsync loads the group's rebate
 * definitions on the custom scheduler and wraps each as read-only or editable. Derived classes
 * decide emptiness through IsEmpty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public abstract class BookingSheetProductGroup
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProductGroup _bookingSheetProductGroup;

        /// <summary>
        /// Cache for GetCanAdjustRebatesAsync; null means the configuration has not been asked yet.
        /// </summary>
        private bool? _canAdjustRebates;
        
        internal abstract bool IsEmpty();

        protected BookingSheetProductGroup(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProductGroup bookingSheetProductGroup, string commonGroupIdentificator, bool isVirtual)
        {
            _bookingSheetProductGroup = bookingSheetProductGroup;
            IsVirtual = isVirtual;
            CommonGroupIdentificator = commonGroupIdentificator;
            // Copied once, so later changes on the business-layer group are not seen here.
            RebateCap = bookingSheetProductGroup.RebateCap;
        }

        public string CommonGroupIdentificator { get; private set; }

        public bool IsVirtual { get; private set; }

        public int? RebateCap { get; private set; }

        public string TextField => _bookingSheetProductGroup.TextField;

        public int? IntegerField => _bookingSheetProductGroup.IntegerField;

        public decimal? DecimalField => _bookingSheetProductGroup.DecimalField;

        public string TextField2 => _bookingSheetProductGroup.TextField2;

        public int? IntegerField2 => _bookingSheetProductGroup.IntegerField2;

        public decimal? DecimalField2 => _bookingSheetProductGroup.DecimalField2;

        public string Name => _bookingSheetProductGroup.Name;

        public string Unit => _bookingSheetProductGroup.Unit;

        /// <summary>
        /// Converts between the two layers' enums by underlying value, so their members must line
        /// up.
        /// </summary>
        public RebateType RebateType => (Ixritec.ApplicationLayer.BookingSheets.Definition.RebateType)_bookingSheetProductGroup.RebateType;

        public async Task<bool> GetCanAdjustRebatesAsync()
        {
            // The first call fetches the setting from the current user's configuration. Every
            // later call on this instance returns the cached value, even if the setting changes.
            if (!_canAdjustRebates.HasValue)
            {
                var result = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetAdjustBookingSheetRebatesAsync();
                _canAdjustRebates = result;
            }

            return _canAdjustRebates.Value;
        }

        public async Task<CollectionPresenter<RebateDefinition>> GetRebateDefinitionsAsync()
        {
            var rebateDefinitionsList = new List<RebateDefinition>();
            // Loading and enumerating run inside the scheduled work, which fills the list; the
            // list is wrapped only after the await completes. Each call builds a new list.
            await CustomTaskScheduler.Schedule(() =>
            {
                RebateDefinitionCollection rebateDefinitions = _bookingSheetProductGroup.RebateDefinitions;
                rebateDefinitions.LoadItems();
                foreach (Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinition rebateDefinition in rebateDefinitions)
                {
                    // The IsReadOnly flag picks both the wrapper and the cast, so a definition
                    // whose flag does not match its runtime type makes the cast throw
                    // InvalidCastException. Every wrapper gets the group's Unit as its unit name.
                    if (rebateDefinition.IsReadOnly)
                    {
                        rebateDefinitionsList.Add(new ReadOnlyRebateDefinition((Ixritec.BusinessLayer.BookingSheets.Definition.ReadOnlyRebateDefinition) rebateDefinition, _bookingSheetProductGroup.Unit));
                    }
                    else
                    {
                        rebateDefinitionsList.Add(new EditableRebateDefinition((Ixritec.BusinessLayer.BookingSheets.Definition.EditableRebateDefinition) rebateDefinition, _bookingSheetProductGroup.Unit));

                    }
                }
            });

            return new CollectionPresenter<RebateDefinition>(rebateDefinitionsList);
        }
    }
}
