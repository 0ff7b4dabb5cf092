using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa reprezentuje kolekcję wskaźników KPI ze sprawdzianu.
    /// </summary>
    public class KeyPerformanceIndicatorCollection : IEnumerable<KeyPerformanceIndicator>
    {
        /// <summary>
        /// Loads the indicators of one sales driver within one store rating; the list stays null
        /// until LoadItems runs.
        /// </summary>
        private readonly StoreRating _storeRating;
        private readonly SalesDriver _salesDriver;
        private List<KeyPerformanceIndicator> _keyPerformanceIndicator;

        internal KeyPerformanceIndicatorCollection(StoreRating storeRating, SalesDriver salesDriver)
        {
            _storeRating = storeRating;
            _salesDriver = salesDriver;
        }

        /// <summary>
        /// Informuje czy kolekcja wskaźników KPI jest załadowana.
        /// </summary>
        public bool IsLoaded
        {
            get { return _keyPerformanceIndicator != null; }
        }

        /// <summary>
        /// Pobiera wskaźnik KPI o podanym indeksie.
        /// </summary>
        /// <param name="index">Indeks wskaźnika w kolekcji.</param>
        /// <returns>Wskaźnik KPI.</returns>
        /// <exception cref="InvalidOperationException">Obiekt nie jest załadowany.</exception>
        public KeyPerformanceIndicator GetKeyPerformanceIndicatorAtIndex(int index)
        {
            if (!IsLoaded) { throw new InvalidOperationException(); }

            // Out-of-range indexes give null from ElementAtOrDefault, so they raise
            // InvalidOperationException instead of ArgumentOutOfRangeException.
            if(_keyPerformanceIndicator.ElementAtOrDefault(index) is null) { throw new InvalidOperationException(); }

            return _keyPerformanceIndicator[index];
        }

        /// <summary>
        /// Zwraca ilość wskaźników w kolekcji.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">Obiekt nie jest załadowany.</exception>
        public int Count()
        {
            if (!IsLoaded) { throw new InvalidOperationException(); }

            return _keyPerformanceIndicator.Count;
        }

        /// <summary>
        /// Ładuje wskaźniki KPI dla przekazanego kontekstu sterownika sprzedaży.
        /// </summary>
        public void LoadItems()
        {
            // Each call replaces the list with a fresh repository result.
            _keyPerformanceIndicator = _storeRating.StoreRatingRepository.GetKeyPerformanceIndicators(_salesDriver);
        }

        /// <summary>
        /// Daje możliwość zdefiniowania operacji na pętli.
        /// </summary>
        /// <returns>Enumerator dla wskaźnika KPI.</returns>
        public IEnumerator<KeyPerformanceIndicator> GetEnumerator()
        {
            // Requires LoadItems first; before that the list is null.
            return _keyPerformanceIndicator.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
