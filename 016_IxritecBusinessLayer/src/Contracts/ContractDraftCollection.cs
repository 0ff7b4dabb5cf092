/*
 * Lists the draft contracts that a user may see for one customer, as a sorted collection whose
 * items are loaded one by one by internal id. The base collection receives the key column, a
 * source that joins Contract to ContractType, a chain of filter clauses and their parameters. Load
 * turns each key into a ContractDraft, which then runs its own query.
 */
using System;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts
{
    /// <summary>
    /// General interface for list of contracts draft - returned as <see cref="ContractDraftCollection"/>.
    /// </summary>
    public class ContractDraftCollection : BusinessObjectCollection<int, ContractDraft>
    {
        private const string DataSourceStatement = @"
                Contract
                    join ContractType
                      on ContractType.CT_ID = Contract.CT_ID ";

        private const string OnlyDraftStatusStatement = @"
                and Contract.CNT_Status in (@Draft)";

        /// <summary>
        /// Keeps a contract when the customer is its main customer or is listed for it in
        /// ContractCustomer; either match is enough.
        /// </summary>
        private const string OnlyCustomerStatement = @"
                and (   (Contract.CNT_MainCustomer = @customerId)
                     or (exists(select 1 
                                  from ContractCustomer
                                 where ContractCustomer.CNT_ID = Contract.CNT_ID
                                   and ContractCustomer.CUS_ID =  @customerId)
                        )
                     )";


        /// <summary>
        /// Keeps only contract types whose sales team is assigned both to the customer (CustomerST)
        /// and to the user (User_TabST).
        /// </summary>
        private const string ContractDraftOnlyMultiStStatement = @"
                and ContractType.ST_ID in (select CustomerST.ST_ID from CustomerST
                                            join User_TabST
                                              on User_TabST.ST_ID = CustomerST.ST_ID
                                                 and User_TabST.Usr_id = @usrId   
                                                   and CustomerST.Cus_ID = @customerId)";

        /// <summary>
        /// The three filters are concatenated in order and must all hold. The Draft value comes
        /// from ContractStatusToDbValueConverter, and the items are ordered by description
        /// ascending.
        /// </summary>
        internal ContractDraftCollection(Customer customer, User user)
            : base("CNT_ID", 
                   DataSourceStatement,
                   OnlyDraftStatusStatement + OnlyCustomerStatement + ContractDraftOnlyMultiStStatement,
                   new DbStringParameter("Draft", new ContractStatusToDbValueConverter().Convert(ContractStatus.Draft), true),
                   new DbIntParameter("customerId",  customer.CustomerInternalId), new DbIntParameter("usrId", user.UserInternalId))
        {
            SetItemsOrder(new SortingDescription("Contract.CNT_Description", SortingDirection.Ascending));
        }

        public ContractDraft GetContractDraft(int contractDraftInternalId)
        {
            return GetObjectByInternalId(contractDraftInternalId);
        }

        public ContractDraft GetContractDraftAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override ContractDraft Load(int primaryKey)
        {
            return new ContractDraft(primaryKey);
        }
    }
}
