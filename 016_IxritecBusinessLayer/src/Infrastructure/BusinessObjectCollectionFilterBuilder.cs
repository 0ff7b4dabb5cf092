/*
 * Collects Filter objects whose where text and parameters a BusinessObjectCollection concatenates
 * in list order when it loads with this builder; AddFilter keeps at most one filter per Id.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class BusinessObjectCollectionFilterBuilder
    {
        private readonly List<Filter> _filters;

        internal BusinessObjectCollectionFilterBuilder()
        {
            _filters = new List<Filter>();
        }

        protected List<Filter> Filters
        {
            get 
            {
                return _filters;
            }
        }

        /// <summary>
        /// Appends all of the other builder's filters without the Id check, so equal Ids can appear
        /// twice.
        /// </summary>
        protected void Merge(BusinessObjectCollectionFilterBuilder filter)
        {
            _filters.AddRange(filter.GetFilters());
        }

        /// <summary>
        /// Plain builders report false, so the collection ignores any key lists for them.
        /// </summary>
        internal virtual bool IsPrimaryKeyFilter
        {
            get
            {
                return false;
            }
        }

        internal void AddFilter(Filter filter)
        {
            // An existing filter with the same Id is dropped and the new one goes to the end,
            // which moves its text after the others.
            _filters.RemoveAll(x => x.Id == filter.Id);
            _filters.Add(filter);
        }

        internal IEnumerable<Filter> GetFilters()
        {
            return _filters;
        }
    }
}
