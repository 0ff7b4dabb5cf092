/*
 * Lists the classification nodes assigned to one customer within one sales team, keyed by CHN_ID
 * and sorted by classification name. Each item is built through CustomerClassification.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class CustomerClassificationCollection : BusinessObjectCollection<int, CustomerClassification>
    {
        #region Constructor

        internal CustomerClassificationCollection(Customer customer, SalesTeam salesTeam) :
            base("CustomerClassification.CHN_ID", 
                DataSource,
                OnlyAssignedToCustomerAndSalesTeam,
                new DbIntParameter("cusId", customer.CustomerInternalId),
                new DbIntParameter("stId", salesTeam.SalesTeamInternalId))
        {
            SetItemsOrder(
                new SortingDescription("CH_Name", SortingDirection.Ascending)
            );
        }

        #endregion

        #region Statement

        /// <summary>
        /// Joins through ClassificationNode to Classification so that CH_Name is available for
        /// sorting.
        /// </summary>
        private const string DataSource = @"
         CustomerClassification
         join ClassificationNode 
              on CustomerClassification.CHN_ID = ClassificationNode.CHN_ID
         join Classification
              on Classification.CH_ID = ClassificationNode.CH_ID";

        /// <summary>
        /// Starts with AND so it is appended after the base conditions. Both the customer and the
        /// sales team must match.
        /// </summary>
        private const string OnlyAssignedToCustomerAndSalesTeam = @" AND
          CustomerClassification.CUS_ID = @cusId
      AND CustomerClassification.ST_ID = @stId";

        #endregion
     
        #region Public methods

        public CustomerClassification GetCustomerClassification(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Looks up by the collection key, which is CustomerClassification.CHN_ID.
        /// </summary>
        public CustomerClassification GetCustomerClassificationByInternalId(int classificationInternalId)
        {
            return GetObjectByInternalId(classificationInternalId);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Receives a CHN_ID and wraps it. The constructor throws RecordNotFoundException if the
        /// node is gone.
        /// </summary>
        protected override CustomerClassification Load(int primaryKey)
        {
            return new CustomerClassification(primaryKey);
        }

        #endregion
    }
}
