using System;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Reprezentuje přepis systémového nastavení systémového nastavení v konkrétní aktivitě.
    /// </summary>
    public class CustomerActivityType
    {
        /// <summary>
        /// Wraps a business-layer activity type; every property reads through to it on each access,
        /// so values always reflect the current business-layer state.
        /// </summary>
        private readonly BusinessLayer.Customers.CustomerActivityType _activityType;

        /// <summary>
        /// The argument is stored as is; a null here only fails later, when a property is read.
        /// </summary>
        internal CustomerActivityType(BusinessLayer.Customers.CustomerActivityType blCustomerActivityType)
        {
            _activityType = blCustomerActivityType;
        }

        /// <summary>
        /// Délka aktivity v minutách.
        /// </summary>
        public int Duration { get { return _activityType.Duration; } }

        /// <summary>
        /// Pojmenování aktivity.
        /// </summary>
        public ApplicationLayer.Codelists.CodelistItem Type { get { return new Codelists.CodelistItem(_activityType.Type); } }

        /// <summary>
        /// Příznak protsvěčující zda se jedná o aktivity používající obecně platné nastavení nebo zda se jedná o přepis.
        /// </summary>
        public bool IsOverridden { get { return _activityType.IsOverridden; } }
    }
}
