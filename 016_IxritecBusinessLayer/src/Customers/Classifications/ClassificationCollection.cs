/*
 * Lists classifications keyed by CH_ID from the Classification table, ordered by name. Each item
 * is built on demand through the Classification constructor, which queries its row.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class ClassificationCollection : BusinessObjectCollection<int, Classification>
    {
        #region Constructor

        public ClassificationCollection() : base("CH_ID", "Classification")
        {
            SetItemsOrder(
                new SortingDescription("CH_Name", SortingDirection.Ascending)
            );
        }

        #endregion

        #region Public methods

        public Classification GetClassification(int index)
        {
            return GetObjectAtIndex(index);
        }

        public Classification GetClassificationByInternalId(int classificationInternalId)
        {
            return GetObjectByInternalId(classificationInternalId);
        }

        /// <summary>
        /// Hides the base LoadItems so that only a classification filter builder can be passed, and
        /// returns the base result unchanged.
        /// </summary>
        public new IEnumerable<int> LoadItems(ClassificationCollectionFilterBuilder classificationFilterBuilder)
        {
            return base.LoadItems(classificationFilterBuilder);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Called by the base class for a key. Throws RecordNotFoundException if that row no longer
        /// exists.
        /// </summary>
        protected override Classification Load(int primaryKey)
        {
            return new Classification(primaryKey);
        }

        #endregion
    }
}
