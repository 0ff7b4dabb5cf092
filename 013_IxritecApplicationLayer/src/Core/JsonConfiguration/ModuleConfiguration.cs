/*
 * A base for module configurations that gathers the data keys a module's layout uses. GetAllKeys
 * collects keys from ListItem, and subclasses can override it to add their own. GetFields reduces
 * that list for a SQL select. ModuleDetailsConfiguration adds an abstract list of detail tabs.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Data;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration
{
    public abstract class ModuleConfiguration<TKey>
    {
        public ListItemConfiguration<TKey> ListItem { get; set; }

        protected virtual List<TKey> GetAllKeys()
        {
            var fields = new List<TKey>();

            //keys from List item
            if (ListItem != null)
            {
                fields.AddRange(ListItem.GetAllKeys());
            }

            return fields;
        }

        /// <summary>
        /// Gets all fields - used for sql select statement
        /// </summary>
        /// <returns></returns>
        public List<TKey> GetFields()
        {
            var list = GetAllKeys();
            // Nulls and repeats are removed; for example A, null, B, A gives A, B. For value-type
            // keys the null test never filters, so default placeholders such as 0 remain.
            return list.Where(x => x != null).Distinct().ToList();        
        }
    }

    public abstract class ModuleDetailsConfiguration<TDetailsKey, TKey> : ModuleConfiguration<TKey>
    {
        public abstract List<ItemDetailTabsData<TDetailsKey>> ItemDetailTabs { get; set; }
    }
}
