/*
 * Lists contract types through the base collection and offers three scopes: a user and customer, a
 * user alone, or one sales team. Each constructor passes the key column, a source, a filter and
 * parameters, and orders the list by description ascending. Load builds each ContractType with the
 * stored customer and user, which stay null when a constructor did not receive them.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts
{
    /// <summary>
    /// General interface for list of contract types - returned as <see cref="ContractTypeCollection"/>.
    /// </summary>
    public class ContractTypeCollection : BusinessObjectCollection<int, ContractType>
    {
        /// <summary>
        /// The inner joins keep only types whose sales team is linked to the customer in CustomerST
        /// and to the user in User_tabST.
        /// </summary>
        private const string DataSourceStatement = @"
                ContractType
                  join CustomerST
                      on CustomerST.ST_ID = ContractType.ST_ID
                         and CustomerST.Cus_id = @cusId
                  join User_tabST
                      on User_tabST.ST_ID = ContractType.ST_ID
                         and User_tabST.Usr_id = @usrId";

        private const string SalesTeamStatement = @"
                and ContractType.ST_ID = @salesTeamId";

        /// <summary>
        /// Works like DataSourceStatement without the customer join, so every sales team of the
        /// user counts.
        /// </summary>
        private const string DataSourceUserStatement = @"
                ContractType
                  join User_tabST
                      on User_tabST.ST_ID = ContractType.ST_ID
                      and User_tabST.Usr_id = @usrId";

        private Customer _customer;
        private User _user;


        public ContractTypeCollection(User user, Customer customer)
            : base("CT_ID", DataSourceStatement, string.Empty, new DbIntParameter("usrId", user.UserInternalId), new DbIntParameter("cusId", customer.CustomerInternalId))
        {
            _customer = customer;
            _user = user;

            SetItemsOrder(new SortingDescription("CT_Description", SortingDirection.Ascending));
        }

        public ContractTypeCollection(User user)
            : base("CT_ID", DataSourceUserStatement, string.Empty, new DbIntParameter("usrId", user.UserInternalId))
        {
            _user = user;

            SetItemsOrder(new SortingDescription("CT_Description", SortingDirection.Ascending));
        }

        /// <summary>
        /// Uses the plain ContractType table filtered on ST_ID. No user or customer is stored, so
        /// the loaded types and their language collections get null for both.
        /// </summary>
        public ContractTypeCollection(SalesTeam salesTeam)
            : base("CT_ID", "ContractType", string.Empty + SalesTeamStatement, new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId))
        {
            SetItemsOrder(new SortingDescription("CT_Description", SortingDirection.Ascending));
        }

        public ContractType GetContractType(int contractTypeInternalId)
        {
            return GetObjectByInternalId(contractTypeInternalId);
        }

        public ContractType GetContractTypeAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Each ContractType runs its own query for its key.
        /// </summary>
        protected override ContractType Load(int primaryKey)
        {
            return new ContractType(primaryKey, _customer, _user);
        }
    }
}
