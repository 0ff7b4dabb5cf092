/*
 * Wraps a business-layer classification and loads its nodes on CustomTaskScheduler: all of them,
 * those matching a full-text search, or only the root nodes. Each returned ClassificationNode
 * keeps a reference to this business classification, which it needs in order to load its own
 * children. Every call reloads the collection returned by Nodes using its own filter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Customers.Classifications;
using BlClassification = Ixritec.BusinessLayer.Customers.Classifications.Classification;
using BlClassificationNode = Ixritec.BusinessLayer.Customers.Classifications.ClassificationNode;

namespace Ixritec.ApplicationLayer.Customers.Classifications
{
    public class Classification
    {
        private readonly BlClassification _blClassification;

        internal Classification(BlClassification classification)
        {
            this._blClassification = classification;
        }

        /// <summary>
        /// Gives other application-layer code internal access to the wrapped business object.
        /// </summary>
        internal BlClassification BlClassification
        {
            get
            {
                return this._blClassification;
            }
        }

        public string Id
        {
            get
            {
                return this._blClassification.Id;
            }
        }

        public string Name
        {
            get
            {
                return this._blClassification.Name;
            }
        }

        /// <summary>
        /// A null or empty search text loads every node with no filter. Any other text, including
        /// whitespace, applies the full-text filter.
        /// </summary>
        public async Task<CollectionPresenter<ClassificationNode>> GetNodesAsync(string searchText = null)
        {
            List<ClassificationNode> nodes = new List<ClassificationNode>();

            await CustomTaskScheduler.Schedule(delegate
            {
                var classifications = this._blClassification.Nodes;
                if (!string.IsNullOrEmpty(searchText))
                {
                    ClassificationNodeCollectionFilterBuilder filterBuilder =new ClassificationNodeCollectionFilterBuilder();
                    filterBuilder.FilterClassificationNodesUsingFulltext(searchText);
                    classifications.LoadItems(filterBuilder);

                }
                else
                {
                    classifications.LoadItems();
                }

                // The loop reads the collection after LoadItems, so it yields whatever the filter
                // just applied selected.
                foreach (BlClassificationNode node in classifications)
                {
                    nodes.Add(new ClassificationNode(node, this._blClassification));
                }
            });

            return new CollectionPresenter<ClassificationNode>(nodes);
        }
        /// <summary>
        /// Loads only the nodes the business filter marks as roots; their children come from
        /// ClassificationNode.GetChildrenAsync.
        /// </summary>
        public async Task<CollectionPresenter<ClassificationNode>> GetRootNodesAsync()
        {
            List<ClassificationNode> nodes = new List<ClassificationNode>();

            await CustomTaskScheduler.Schedule(delegate
            {
                var classifications = this._blClassification.Nodes;
                ClassificationNodeCollectionFilterBuilder builder = new ClassificationNodeCollectionFilterBuilder();
                builder.FilterRootClassificationNodes();
                classifications.LoadItems(builder);

                foreach (BlClassificationNode node in classifications)
                {
                    nodes.Add(new ClassificationNode(node, this._blClassification));
                }
            });

            return new CollectionPresenter<ClassificationNode>(nodes);
        }
    }
}
