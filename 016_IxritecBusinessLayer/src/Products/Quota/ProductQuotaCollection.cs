/*
 * Builds the list of product quotas that apply to one product for an order draft. The base
 * collection receives the key column, the table, a where fragment and the parameters, and selects
 * ids from them. LoadItems adds the delivery-date filter, and Load turns each id into a
 * ProductQuota, which runs its own query with the same draft. When the draft's validation manager
 * does not enable the quota-exceeded check, the fragment is " and 1 = 2", so no rows match and the
 * collection is empty.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Documents.Orders;
using static Ixritec.BusinessLayer.Products.Quota.ProductQuota;

namespace Ixritec.BusinessLayer.Products.Quota
{
    public class ProductQuotaCollection : BusinessObjectCollection<int, ProductQuota>
    {
        /// <summary>
        /// A quota applies when it is for this product and each optional restriction is either
        /// empty or met. The customer must be in the quota's customer group, with a group validity
        /// window covering today (null bounds are open). The customer must be a child of the
        /// quota's headquarters customer within the draft's sales team. When TER_ID is set, the
        /// shared territory statement must find a row for this quota. The constants below repeat
        /// these parts one by one.
        /// </summary>
        private const string ProductQuotaConditionStatement = @"
            and (ProductQuota.PRD_ID = @productInternalId)
            and (ProductQuota.GRP_IDCus is NULL
                or 
                ProductQuota.GRP_IDCus in (select CusGroup.GRP_ID 
                                             from CusGroup
                                             join GroupDefinition
                                               on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                              and CusGroup.CUS_ID = @customerId
                                              and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                              and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
        
            and (ProductQuota.PQ_CustomerHQ is null 
                or 
                exists (select 1
                          from CustomerSTParentChildView
                         where CustomerSTParentChildView.ChildCusId = @customerId    
                           and CustomerSTParentChildView.SalesTeamId = @salesTeamId
                           and CustomerSTParentChildView.ParentCusId = ProductQuota.PQ_CustomerHQ))
            and (   ProductQuota.TER_ID is null 
                 or 
                    (exists(" + ProductQuotaTerritoryAssignmentStatement + @"
          and ProductQuotaTerritoryAssignment.PQ_ID = ProductQuota.PQ_ID))
                )";
        private const string ProductConditionStatement = @"
            and (ProductQuota.PRD_ID = @productInternalId)";
        private const string CustomerGroupAssignmentStatement = @"
            and (ProductQuota.GRP_IDCus is NULL
                or 
                ProductQuota.GRP_IDCus in (select CusGroup.GRP_ID 
                                             from CusGroup
                                             join GroupDefinition
                                               on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                              and CusGroup.CUS_ID = @customerId
                                              and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                              and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
        ";
        private const string CustomerHeadquarterAssignmentStatement = @"
            and (ProductQuota.PQ_CustomerHQ is null 
                or 
                exists (select 1
                          from CustomerSTParentChildView
                         where CustomerSTParentChildView.ChildCusId = @customerId    
                           and CustomerSTParentChildView.SalesTeamId = @salesTeamId
                           and CustomerSTParentChildView.ParentCusId = ProductQuota.PQ_CustomerHQ))";
        private const string TerritoriesConditionStatement = @"
            and (   ProductQuota.TER_ID is null 
                 or 
                    (exists(" + ProductQuotaTerritoryAssignmentStatement + @"
          and ProductQuotaTerritoryAssignment.PQ_ID = ProductQuota.PQ_ID))
                )";
        private const string ProductQuotaTerritoryAssignmentCondition = @"
          and ProductQuotaTerritoryAssignment.PQ_ID = ProductQuota.PQ_ID";
        private readonly OrderDraft _orderDraft;

        /// <summary>
        /// All five parameters are passed even when the false condition is used. userId is used
        /// only inside the territory subquery, and salesTeamId only in the headquarters check.
        /// </summary>
        internal ProductQuotaCollection(int productInternalId, OrderDraft orderDraft)
            : base("ProductQuota.PQ_ID", 
                "ProductQuota",
                orderDraft.ValidationManager.IsProductQuotaWasExceededOrderItemValidation() ? ProductQuotaConditionStatement : " and 1 = 2",
                new DbParameter[]
                {
                    new DbIntParameter("productInternalId", productInternalId),
                    new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                    new DbIntParameter("userId", orderDraft.User.UserInternalId),
                    new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                    new DbIntParameter("salesTeamId", orderDraft.SalesTeam.SalesTeamInternalId)
                })
        {
            _orderDraft = orderDraft;
        }

        /// <summary>
        /// Narrows the constructor condition by the draft's delivery date; a draft without a
        /// delivery date keeps quotas of any validity period.
        /// </summary>
        public override IEnumerable<int> LoadItems()
        {
            var filter = new ProductQuotaFilterBuilder();
            filter.FilterByDeliveryDate(_orderDraft.DeliveryDate);

            return LoadItems(filter);
        }

        /// <summary>
        /// Each id gets a new ProductQuota, so loading n quotas issues n further queries.
        /// </summary>
        protected override ProductQuota Load(int productQuotaInternalId)
        {
            return new ProductQuota(productQuotaInternalId, _orderDraft);
        }
    }
}
