/*
 * Lists the nodes of one classification, keyed by CHN_ID and ordered by node name. Each node is
 * built on demand through the ClassificationNode constructor. The classification restriction is
 * fixed at construction, and further filters come from ClassificationNodeCollectionFilterBuilder.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class ClassificationNodeCollection : BusinessObjectCollection<int, ClassificationNode>
    {
        #region Constructor

        /// <summary>
        /// The key expression is aliased back to CHN_ID. The fixed classification filter and its
        /// parameter are handed to the base class.
        /// </summary>
        internal ClassificationNodeCollection(int classificationInternalId)
            : base("ClassificationNode.CHN_ID as CHN_ID",
                "ClassificationNode",
                OnlyClassificationNodes, new DbIntParameter("classificationId", classificationInternalId))
        {
            SetItemsOrder(
                new SortingDescription("ClassificationNode.CHN_Name", SortingDirection.Ascending)
            );
        }
        #endregion

        #region Statement

        private const string OnlyClassificationNodes = @"
           and ClassificationNode.CH_ID = @classificationId";

        #endregion

        #region Public methods

        public ClassificationNode GetClassificationNode(int classificationNodeInternalId)
        {
            return GetObjectByInternalId(classificationNodeInternalId);
        }

        public ClassificationNode GetClassificationNodeAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Hides the base LoadItems so that only node filter builders are accepted.
        /// </summary>
        public new IEnumerable<int> LoadItems(ClassificationNodeCollectionFilterBuilder classificationNodeFilterBuilder)
        {
            return base.LoadItems(classificationNodeFilterBuilder);
        }

        #endregion
        
        #region Helper methods
        /// <summary>
        /// Each call queries one node row and throws RecordNotFoundException if it is gone.
        /// </summary>
        protected override ClassificationNode Load(int primaryKey)
        {
            return new ClassificationNode(primaryKey);
        }

        #endregion
    }
}
