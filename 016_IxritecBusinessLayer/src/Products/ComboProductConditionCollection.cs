/*
 * Finds the combo product conditions that apply to one product for one customer on the current
 * date. Items are keyed by distinct CPC_ID, and Load builds them one at a time.
 */
namespace Ixritec.BusinessLayer.Products
{
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    internal class ComboProductConditionCollection : BusinessObjectCollection<int, ComboProductCondition>
    {
        const string DataSourceStatement = @"
              ComboProductCondition
         join GroupDefinition
           on GroupDefinition.GRP_ID = ComboProductCondition.GRP_IdCus
          and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
          and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)";
		/// <summary>
		/// Limits results to the given product and to customer groups that the customer belongs to.
		/// </summary>
		const string OnlyConditionsForProductAndCustomer = @"
         and PRD_ID = @productId
         and GRP_IdCus is not NULL
         and GRP_IdCus in (select distinct GRP_ID
                             from CusGroup
                            where CusGroup.CUS_ID = @customerId)";

		/// <summary>
		/// The date comes from CurrentDateTime once, at construction, and the collection keeps
		/// using it afterwards.
		/// </summary>
		internal ComboProductConditionCollection(Customer customer, int productInternalId)
            : base("distinct CPC_ID", DataSourceStatement,
					OnlyConditionsForProductAndCustomer,
                    new DbDateParameter("date", CurrentDateTime.Instance.Get()), 
					new DbIntParameter("customerId", customer.CustomerInternalId), 
					new DbIntParameter("productId", productInternalId))
        {
            // Sorts by the stored condition-type text.
            this.SetItemsOrder(new SortingDescription("ComboProductCondition.CPC_IntType", SortingDirection.Ascending));
        }

        protected override ComboProductCondition Load(int primaryKey)
        {
            return new ComboProductCondition(primaryKey);
        }
    }
}
