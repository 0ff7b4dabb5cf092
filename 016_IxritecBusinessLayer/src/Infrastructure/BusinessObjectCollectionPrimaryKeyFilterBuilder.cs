/*
 * Adds in-memory key lists to ordinary filters: after the key query runs, the collection removes
 * keys listed in WithoutPrimaryKeys and keeps only keys found in OnlyPrimaryKeys.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class BusinessObjectCollectionPrimaryKeyFilterBuilder<TPrimaryKey> : BusinessObjectCollectionFilterBuilder
    {
        internal override bool IsPrimaryKeyFilter
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Null means that no key is excluded.
        /// </summary>
        internal IEnumerable<TPrimaryKey> WithoutPrimaryKeys {get; private set;}

        /// <summary>
        /// Null means no restriction, while an empty sequence leaves no keys at all.
        /// </summary>
        internal IEnumerable<TPrimaryKey> OnlyPrimaryKeys { get; private set; }

        /// <summary>
        /// Calls accumulate: exclusions are combined as a union, and restrictions as an
        /// intersection. For example, only-lists {1,2,3} and then {2,3,4} leave {2,3}. A null
        /// argument leaves the stored list unchanged.
        /// </summary>
        public void AddFilterPrimaryKeys(IEnumerable<TPrimaryKey> withoutPrimaryKeys, IEnumerable<TPrimaryKey> onlyPrimaryKeys)
        {
            if (WithoutPrimaryKeys != null)
            {
                if (withoutPrimaryKeys != null)
                {
                    var primaryKeys = new HashSet<TPrimaryKey>();
                    primaryKeys.UnionWith(WithoutPrimaryKeys);
                    primaryKeys.UnionWith(withoutPrimaryKeys);
                    WithoutPrimaryKeys = primaryKeys.ToList();
                }
            }
            else
            {
                // The first non-null sequence is stored as the same reference, without copying it.
                WithoutPrimaryKeys = withoutPrimaryKeys;
            }

            if (OnlyPrimaryKeys != null)
            {
                if (onlyPrimaryKeys != null)
                {
                    var primaryKeys = new HashSet<TPrimaryKey>();
                    primaryKeys.UnionWith(OnlyPrimaryKeys);
                    primaryKeys.IntersectWith(onlyPrimaryKeys);
                    OnlyPrimaryKeys = primaryKeys.ToList();
                }
            }
            else
            {
                OnlyPrimaryKeys = onlyPrimaryKeys;
            }
        }
    }
}
