/*
 * Loads one customer's contracts whose status is Submitted, Rejected, Signed or Active, relying on
 * a generic base collection keyed by CNT_ID on the Contract table. The constructor joins two SQL
 * fragments into an extra condition, binds every named placeholder in them to a parameter, and
 * sets a sort order by description. The public methods hand lookup by id, by index and filtered
 * loading to the base class, and Load builds each item from its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Contracts
{
    public class FinalContractCollection : BusinessObjectCollection<int, FinalContract>
    {
        /// <summary>
        /// Starts with "and" so it can be appended to conditions the base class already writes;
        /// each @ placeholder needs a parameter of the same name from the constructor.
        /// </summary>
        private const string OnlyFinalStatusStatement = @"
         and Contract.CNT_Status in (@Submitted, @Rejected, @Signed, @Active)";

        /// <summary>
        /// A contract matches if the customer is its main customer or is linked through
        /// ContractCustomer; using exists means several links still yield the contract only once.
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
        /// Chains to the private constructor so one converter instance can be passed into the base
        /// call, which runs before any constructor body.
        /// </summary>
        internal FinalContractCollection(Customer customer)
            : this(customer, new ContractStatusToDbValueConverter())
        {
        }

        private FinalContractCollection(Customer customer, ContractStatusToDbValueConverter contractStatusToDbValueConverter)
            : base("CNT_ID", "Contract", $"{OnlyFinalStatusStatement}{OnlyCustomerStatement}",
                new Infrastructure.Database.DbWrappers.DbStringParameter("Submitted",
                    contractStatusToDbValueConverter.Convert(ContractStatus.Submitted), true),
                new Infrastructure.Database.DbWrappers.DbStringParameter("Rejected",
                    contractStatusToDbValueConverter.Convert(ContractStatus.Rejected), true),
                new Infrastructure.Database.DbWrappers.DbStringParameter("Signed",
                    contractStatusToDbValueConverter.Convert(ContractStatus.Signed), true),
                new Infrastructure.Database.DbWrappers.DbStringParameter("Active",
                    contractStatusToDbValueConverter.Convert(ContractStatus.Active), true),
                new Infrastructure.Database.DbWrappers.DbIntParameter("customerId", customer.CustomerInternalId)
                )
        {
            // Orders the loaded items by description, A to Z.
            SetItemsOrder(new SortingDescription("Contract.CNT_Description", SortingDirection.Ascending));
        }

        public FinalContract GetFinalContract(int finalContractInternalId)
        {
            return GetObjectByInternalId(finalContractInternalId);
        }

        public FinalContract GetFinalContractAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(FinalContractCollectionFilterBuilder finalOrderFilter)
        {
            return base.LoadItems(finalOrderFilter);
        }

        protected override FinalContract Load(int primaryKey)
        {
            return new FinalContract(primaryKey);
        }
    }
}
