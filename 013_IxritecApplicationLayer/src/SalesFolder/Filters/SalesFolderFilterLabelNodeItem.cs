/*
 * Wraps a label tree node as a filter item, exposing its name, level and path, and wrapping the
 * node's children as new items on demand. Equals and EqualsWithSearchFilterLabelNodeItem identify
 * nodes by the business-layer internal id, so separately created wrappers of one node compare
 * equal. ContainsChildChoice tests whether this node's id appears in a given item's dot-separated
 * id path.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public class SalesFolderFilterLabelNodeItem : SalesFolderFilterItem
    {
        private readonly SalesFolderLabelNode _labelNode;

        internal SalesFolderFilterLabelNodeItem(SalesFolderLabelNode labelNode)
        {
            _labelNode = labelNode;
        }

        public override SalesFolderFilterItemType Type => SalesFolderFilterItemType.LabelNode;

        public string LabelName => _labelNode.Name;

        public int LabelLevel => _labelNode.Level;

        public string LabelPath => _labelNode.LabelPath;

        public SalesFolderLabelNode LabelNode => _labelNode;

        public async Task<CollectionPresenter<SalesFolderFilterLabelNodeItem>> GetChildrenAsync()
        {

            // Each call wraps the node's children in fresh items; nothing is cached.
            return new CollectionPresenter<SalesFolderFilterLabelNodeItem>(
                (await _labelNode.GetChildrenAsync()).Select(x => new SalesFolderFilterLabelNodeItem(x)).ToList());

        }

        public async Task<int> GetFilesCountAsync()
        {
            return await _labelNode.GetFilesCountAsync();
        }

		public bool EqualsWithSearchFilterLabelNodeItem(SalesFolderFullTextSearchFilterLabelNodeItem fullTextSearchFilterLabelNodeItem)
        {
            bool result = false;

            // Any null argument, wrapped node or search-item node yields false.
            if(fullTextSearchFilterLabelNodeItem != null && _labelNode != null &&
                fullTextSearchFilterLabelNodeItem.LabelNode != null)
            {
                result = _labelNode.BlLabelNode.SalesFolderLabelNodeInternalId == fullTextSearchFilterLabelNodeItem.LabelNode.BlLabelNode.SalesFolderLabelNodeInternalId;
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            bool result = false;

            SalesFolderFilterLabelNodeItem item = obj as SalesFolderFilterLabelNodeItem;

            if (item != null)
            {
                // SalesFolderFilterItem does not override Equals, so this is reference equality.
                // It stands only when either side lacks a business-layer node.
                result = base.Equals(obj);

                if (this.LabelNode.BlLabelNode != null && item.LabelNode.BlLabelNode != null)
                {
                    result = this.LabelNode.BlLabelNode.SalesFolderLabelNodeInternalId == item.LabelNode.BlLabelNode.SalesFolderLabelNodeInternalId;
                }
            }

            return result;
        }

        public bool ContainsChildChoice(SalesFolderFilterLabelNodeItem child)
        {
            bool result = false;

            if (child != null && child.Type == SalesFolderFilterItemType.LabelNode &&
                this.Type == SalesFolderFilterItemType.LabelNode)
            {
                // Example: IdPath "3.17.42." is trimmed to "3.17.42" and split into 3, 17 and 42.
                // A node whose id is 17 returns true.
                string childIdPath = child.LabelNode.BlLabelNode.IdPath;
                if (!string.IsNullOrEmpty(childIdPath))
                {
                    childIdPath = childIdPath.TrimEnd('.');
                    // Every segment must parse as an int, otherwise int.Parse throws
                    // FormatException.
                    result = childIdPath.Split('.').Any(x => int.Parse(x) == _labelNode.BlLabelNode.SalesFolderLabelNodeInternalId);
                }
            }

            return result;
        }
    }
}
