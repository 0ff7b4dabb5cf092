using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa reprezentuje kolekcję sterowników sprzedaży powiązaną ze sprawdzianem.
    /// </summary>
    public class SalesDriverCollection : IEnumerable<SalesDriver>
    {
        /// <summary>
        /// Holds drivers of one store rating; the list stays null until LoadItems runs.
        /// </summary>
        private readonly StoreRating _storeRating;
        private List<SalesDriver> _salesDrivers;

        internal SalesDriverCollection(StoreRating storeRating)
        {
            _storeRating = storeRating;
        }

        /// <summary>
        /// Informuje czy kolekcja sterowników sprzedaży jest załadowana.
        /// </summary>
        public bool IsLoaded
        {
            get { return _salesDrivers != null; }
        }

        /// <summary>
        /// Pobiera sterownik sprzedaży na podstawie jego identyfikatora.
        /// </summary>
        /// <param name="salesDriverInternalId">Identyfikator sterownika sprzedaży.</param>
        /// <returns>Sterownik sprzedaży.</returns>
        /// <exception cref="InvalidOperationException">Obiekt nie jest załadowany.</exception>
        public SalesDriver GetSalesDriver(int salesDriverInternalId)
        {
            if (!IsLoaded) { throw new InvalidOperationException(); }

            // Returns null when no driver has that id; ids are not assumed unique, and the first
            // match wins.
            return _salesDrivers.FirstOrDefault(x => x.SalesDriverInternalId.Equals(salesDriverInternalId));
        }

        /// <summary>
        /// Pobiera sterownik sprzedaży o podanym indeksie.
        /// </summary>
        /// <param name="index">Indeks sterownika w kolekcji.</param>
        /// <returns>Sterownik sprzedaży.</returns>
        /// <exception cref="InvalidOperationException">Obiekt nie jest załadowany.</exception>
        public SalesDriver GetSalesDriverAtIndex(int index)
        {
            if (!IsLoaded) { throw new InvalidOperationException(); }
            // An index outside the list makes ElementAtOrDefault return null, which is reported as
            // InvalidOperationException.
            if (_salesDrivers.ElementAtOrDefault(index) is null) { throw new InvalidOperationException(); }
            return _salesDrivers[index];
        }

        /// <summary>
        /// Zwraca ilość sterowników sprzedaży w kolekcji.
        /// </summary>
        /// <returns>Ilość sterowników sprzedaży</returns>
        /// <exception cref="InvalidOperationException">Obiekt nie jest załadowany.</exception>
        public int Count()
        {
            if (!IsLoaded) { throw new InvalidOperationException(); }
            return _salesDrivers.Count;
        }

        /// <summary>
        /// Ładuje sterowniki sprzedaży dla sprawdzianu.
        /// </summary>
        /// <returns>Identyfikatory sterowników sprzedaży.</returns>
        public IEnumerable<int> LoadItems()
        {
            // Reloading replaces the list, so drivers obtained earlier are no longer the ones held
            // here.
            _salesDrivers = _storeRating.StoreRatingRepository.GetSalesDrivers();
            // The returned ids are lazy, but they are taken from the list assigned just above.
            return _salesDrivers.Select(x => x.SalesDriverInternalId);
        }

        /// <summary>
        /// Daje możliwość zdefiniowania operacji na pętli.
        /// </summary>
        /// <returns>Enumerator dla sterownika sprzedaży.</returns>
        public IEnumerator<SalesDriver> GetEnumerator()
        {
            // Requires LoadItems first; before that the list is null.
            return _salesDrivers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
