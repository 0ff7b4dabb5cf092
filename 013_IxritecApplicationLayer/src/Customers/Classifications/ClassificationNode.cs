/*
 * Wraps one business-layer classification node together with its owning classification. This lets
 * it load its children from that classification's node collection on CustomTaskScheduler. Equality
 * is based on the node's internal id when both business nodes are present.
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
    public class ClassificationNode
    {
        private readonly BlClassificationNode _blClassificationNode;
        /// <summary>
        /// The owning classification is kept because children are loaded through its Nodes
        /// collection, not through the node itself.
        /// </summary>
        private readonly BlClassification _blClassification;

        /// <summary>
        /// Neither argument is checked for null here.
        /// </summary>
        public ClassificationNode(BlClassificationNode classificationNode, BlClassification classification)
        {
            this._blClassificationNode = classificationNode;
            this._blClassification = classification;
        }

        internal BlClassification BlClassification
        {
            get
            {
                return this._blClassification;
            }
        }

        internal BlClassificationNode BlClassificationNode
        {
            get
            {
                return this._blClassificationNode;
            }
        }

        public string Id
        {
            get
            {
                return this._blClassificationNode.Id;
            }
        }

        public string Name
        {
            get
            {
                return this._blClassificationNode.Name;
            }
        }

        /// <summary>
        /// Reloads the owning classification's Nodes with a filter for the children of this node,
        /// and wraps each child with the same classification. This lets the tree be walked one
        /// level per call.
        /// </summary>
        public async Task<CollectionPresenter<ClassificationNode>> GetChildrenAsync()
        {
            List<ClassificationNode> nodes = new List<ClassificationNode>();

            await CustomTaskScheduler.Schedule(delegate
            {
                var classifications = this._blClassification.Nodes;
                ClassificationNodeCollectionFilterBuilder builder = new ClassificationNodeCollectionFilterBuilder();
                builder.FilterChildrenClassificationNodes(this._blClassificationNode);
                classifications.LoadItems(builder);

                foreach (BlClassificationNode node in classifications)
                {
                    nodes.Add(new ClassificationNode(node, this._blClassification));
                }
            });

            return new CollectionPresenter<ClassificationNode>(nodes);
        }

        /// <summary>
        /// Objects that are not ClassificationNode, including null, are never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            ClassificationNode node = obj as ClassificationNode;
            if (node != null)
            {
                result = base.Equals(obj);
                // When both business nodes exist, their ids decide; for example, two wrappers of
                // separate objects with id 12 are equal. If either business node is null, equality
                // falls back to reference identity.
                if (this.BlClassificationNode != null && node.BlClassificationNode != null)
                {
                    result = this.BlClassificationNode.ClassificationNodeInternalId.Equals(node.BlClassificationNode.ClassificationNodeInternalId);
                }
            }

            return result;
        }
    }
}
