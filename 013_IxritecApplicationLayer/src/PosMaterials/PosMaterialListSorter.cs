/*
 * Orders the audit item lists and POS material lists by one shared rule. The first key is
 * serial-number type. Within a serial type, items with a non-blank material type value come before
 * those with a blank one, then sort by that value, then by product or material name. Each method
 * first awaits every item's type value one item at a time, pairing each value with its item in a
 * tuple. For the plain audit item kinds it also awaits the product first. A synchronous LINQ sort
 * then runs over the tuples, because LINQ key selectors cannot await. Each method returns a new
 * list and leaves the input list's order as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    class PosMaterialListSorter
    {
        #region EditablePosAuditItem Lists

        /// <summary>
        /// Editable items expose Product directly, so only the type value is awaited here; the name
        /// key is read from item.Product while sorting.
        /// </summary>
        internal static async Task<List<EditableMissingPosAuditItem>> SortEditableMissingPosAuditItemsAsync(List<EditableMissingPosAuditItem> items)
        {
            var enhancedItems = new List<Tuple<EditableMissingPosAuditItem, string>>();

            foreach (var item in items)
            {
                // Items are awaited one after another, so the total time grows with the item
                // count. A null result becomes a null string through the conditional access.
                var typeValue = await item.Product.GetPosMaterialTypeValueAsync();                
                enhancedItems.Add(new Tuple<EditableMissingPosAuditItem, string>(item, typeValue?.Value));
            }

            // OrderBy and ThenBy are stable, so items that tie on every key keep their input
            // order. The blank test sorts false before true, which pushes null or whitespace
            // values after real ones within a serial type. Example: values "B", null and "A" under
            // one serial type come out as "A", "B", then the null one.
            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item1.Product.Name)
                .Select(x => x.Item1)
                .ToList();
        }

        /// <summary>
        /// Same steps and sort keys as the missing-item sorter above, applied to found items.
        /// </summary>
        internal static async Task<List<EditableFoundPosAuditItem>> SortEditableFoundPosAuditItemsAsync(List<EditableFoundPosAuditItem> items)
        {
            var enhancedItems = new List<Tuple<EditableFoundPosAuditItem, string>>();

            foreach (var item in items)
            {
                var typeValue = await item.Product.GetPosMaterialTypeValueAsync();
                enhancedItems.Add(new Tuple<EditableFoundPosAuditItem, string>(item, typeValue?.Value));
            }

            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item1.Product.Name)
                .Select(x => x.Item1)
                .ToList();
        }

        /// <summary>
        /// Same steps and sort keys again, applied to new items.
        /// </summary>
        internal static async Task<List<EditableNewPosAuditItem>> SortEditableNewPosAuditItemsAsync(List<EditableNewPosAuditItem> items)
        {
            var enhancedItems = new List<Tuple<EditableNewPosAuditItem, string>>();

            foreach (var item in items)
            {
                var typeValue = await item.Product.GetPosMaterialTypeValueAsync();
                enhancedItems.Add(new Tuple<EditableNewPosAuditItem, string>(item, typeValue?.Value));
            }

            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item1.Product.Name)
                .Select(x => x.Item1)
                .ToList();
        }

        #endregion

        /// <summary>
        /// Plain audit items must fetch their product asynchronously, so the product name is
        /// captured into the tuple's third slot instead of being read during the sort.
        /// </summary>
        internal static async Task<List<PosAuditItem>> SortPosAuditItemsAsync(List<PosAuditItem> items)
        {
            var enhancedItems = new List<Tuple<PosAuditItem, string, string>>();

            foreach (var item in items)
            {
                // Two awaits per item: the product comes first because the type value is read from
                // it.
                var product = await item.GetProductAsync();
                var typeValue = await product.GetPosMaterialTypeValueAsync();
                enhancedItems.Add(new Tuple<PosAuditItem, string, string>(item, typeValue?.Value, product.Name));
            }

            // Keys match the editable sorters; Item3 holds the product name captured in the loop.
            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item3)
                .Select(x => x.Item1)
                .ToList();
        }

        /// <summary>
        /// Same steps and keys as SortPosAuditItemsAsync, applied to new audit items.
        /// </summary>
        internal static async Task<List<NewPosAuditItem>> SortNewPosAuditItemsAsync(List<NewPosAuditItem> items)
        {
            var enhancedItems = new List<Tuple<NewPosAuditItem, string, string>>();

            foreach (var item in items)
            {
                var product = await item.GetProductAsync();
                var typeValue = await product.GetPosMaterialTypeValueAsync();
                enhancedItems.Add(new Tuple<NewPosAuditItem, string, string>(item, typeValue?.Value, product.Name));
            }

            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item3)
                .Select(x => x.Item1)
                .ToList();
        }

        /// <summary>
        /// Same steps and keys as SortPosAuditItemsAsync, applied to missing audit items.
        /// </summary>
        internal static async Task<List<MissingPosAuditItem>> SortMissingPosAuditItemsAsync(List<MissingPosAuditItem> items)
        {
            var enhancedItems = new List<Tuple<MissingPosAuditItem, string, string>>();

            foreach (var item in items)
            {
                var product = await item.GetProductAsync();
                var typeValue = await product.GetPosMaterialTypeValueAsync();
                enhancedItems.Add(new Tuple<MissingPosAuditItem, string, string>(item, typeValue?.Value, product.Name));
            }

            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item3)
                .Select(x => x.Item1)
                .ToList();
        }

        /// <summary>
        /// Same steps and keys as SortPosAuditItemsAsync, applied to found audit items.
        /// </summary>
        internal static async Task<List<FoundPosAuditItem>> SortFoundPosAuditItemsAsync(List<FoundPosAuditItem> items)
        {
            var enhancedItems = new List<Tuple<FoundPosAuditItem, string, string>>();

            foreach (var item in items)
            {
                var product = await item.GetProductAsync();
                var typeValue = await product.GetPosMaterialTypeValueAsync();
                enhancedItems.Add(new Tuple<FoundPosAuditItem, string, string>(item, typeValue?.Value, product.Name));
            }

            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item3)
                .Select(x => x.Item1)
                .ToList();
        }

        /// <summary>
        /// Materials carry their own type value and Name, so no product lookup is needed and the
        /// tuple has only two slots.
        /// </summary>
        internal static async Task<List<PosMaterial>> SortPosMaterialsAsync(List<PosMaterial> items)
        {
            var enhancedItems = new List<Tuple<PosMaterial, string>>();

            foreach (var item in items)
            {
                var typeValue = await item.GetPosMaterialTypeValueAsync();

                enhancedItems.Add(new Tuple<PosMaterial, string>(item, typeValue?.Value));
            }

            // The final key is the material's own Name in place of a product name.
            return enhancedItems.OrderBy(x => x.Item1.PosMaterialSerialNumberType)
                .ThenBy(x => string.IsNullOrWhiteSpace(x.Item2))
                .ThenBy(x => x.Item2)
                .ThenBy(x => x.Item1.Name)
                .Select(x => x.Item1)
                .ToList();
        }
    }
}
