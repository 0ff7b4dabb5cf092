using JetBrains.Annotations;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    /// <summary>
    /// Pozadavek podle stitku.
    /// </summary>
    public class SalesFolderFullTextSearchFilterLabelNodeItem:SalesFolderFullTextSearchFilterItem
    {
        /// <summary>
        /// Stitek podle ktereho se filtruje.
        /// </summary>
        [NotNull] private readonly SalesFolderLabelNode _labelNode;

        /// <summary>
        /// The label node is taken as given with no null check; the NotNull annotation is the only
        /// guard.
        /// </summary>
        internal SalesFolderFullTextSearchFilterLabelNodeItem([NotNull]SalesFolderLabelNode labelNode)
        {
            _labelNode = labelNode;
        }

        /// <inheritdoc />
        public override SalesFolderFullTextSearchFilterItemType Type => SalesFolderFullTextSearchFilterItemType.LabelNode;

        /// <summary>
        /// Cesta ke stitku s lomitky.
        /// </summary>
        public string LabelPath => _labelNode.LabelPath;

        /// <summary>
        /// Uroven na ktere se nachazi stitek.
        /// </summary>
        public int LabelLevel => _labelNode.Level;

        /// <summary>
        /// Stitek podle ktereho se filtruje.
        /// </summary>
        public SalesFolderLabelNode LabelNode => _labelNode;

        /// <summary>
        /// Porovna se_s inicializovanou polozkou filtru na stitek.
        /// </summary>
        /// <param name="filterLabelNodeItem"></param>
        public bool EqualsWithFilterLabelNodeItem(SalesFolderFilterLabelNodeItem filterLabelNodeItem)
        {
            var result = false;

            // Returns false when either side has no label node, so a missing node never counts as
            // a match.
            if (filterLabelNodeItem != null && _labelNode != null && filterLabelNodeItem.LabelNode != null)
            {
                // Items match by the business-layer internal id of the label node, not by
                // reference, so two wrappers around the same label compare equal.
                result = _labelNode.BlLabelNode.SalesFolderLabelNodeInternalId == filterLabelNodeItem.LabelNode.BlLabelNode.SalesFolderLabelNodeInternalId;
            }

            return result;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var result = false;

            // Any object that is not this item type, including null, compares unequal.
            if (obj is SalesFolderFullTextSearchFilterLabelNodeItem item)
            {
                // The base comparison is kept as the result when either side lacks a
                // business-layer node.
                result = base.Equals(obj);

                // When both business-layer nodes exist, the id comparison replaces the base result
                // entirely.
                if (LabelNode.BlLabelNode != null && item.LabelNode.BlLabelNode != null)
                {
                    // Two items with equal ids compare equal here even if the base comparison
                    // returned false.
                    result = LabelNode.BlLabelNode.SalesFolderLabelNodeInternalId == item.LabelNode.BlLabelNode.SalesFolderLabelNodeInternalId;
                }
            }

            return result;
        }
    }
}
