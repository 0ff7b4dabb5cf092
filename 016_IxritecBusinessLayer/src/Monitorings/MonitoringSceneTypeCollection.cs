/*
 * Loads, as a keyed collection of MonitoringSceneType sorted by scene type name, the scene types
 * of one monitoring definition that a given customer may see. The filtering constructor hands the
 * base collection a join over MonitoringDefSceneTypes and SceneType, a filter and three
 * parameters. The filter keeps one definition's rows, and keeps a scene type only when each
 * customer restriction on it (headquarters hierarchy, customer group, explicit customer list) is
 * unset or met. Load builds each item from its primary key.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringSceneTypeCollection : BusinessObjectCollection<int, MonitoringSceneType>
    {
        /// <summary>
        /// The left joins match only for the given customer and sales team, so a null on a joined
        /// side means that restriction was not met. HQChildCustomerST matches when the customer's
        /// CST_IDPath starts with the headquarters' path, as "1/4/9/" does under "1/4/".
        /// </summary>
        const string DataSourceStatement = @"
         MonitoringDefSceneTypes 
            join SceneType 
              on SceneType.SCT_ID = MonitoringDefSceneTypes.SCT_ID
            left outer join CusGroup as CusGroup 
              on CusGroup.GRP_ID = SceneType.GRP_IDCus 
             and CusGroup.CUS_ID = @customerId
            left outer join CustomerST as CustomerSTHQ
              on CustomerSTHQ.CUS_ID = SceneType.SCT_CustomerHQ
             and CustomerSTHQ.ST_ID = @salesTeamId
            left outer join CustomerST as HQChildCustomerST
              on HQChildCustomerST.CST_IDPath like CustomerSTHQ.CST_IDPath || '%'
             and HQChildCustomerST.CUS_ID = @customerId
             and HQChildCustomerST.ST_ID = @salesTeamId
            left outer join SceneTypeCustomerList
              on SceneTypeCustomerList.SCT_ID = MonitoringDefSceneTypes.SCT_ID
             and SceneTypeCustomerList.CUS_ID = @customerId";

        const string OnlyMonitoringStatement = @"
         and MTD_ID = @monitoringId";

        /// <summary>
        /// The exists test separates a scene type with no customer list at all, which passes, from
        /// one whose list lacks this customer, which is dropped.
        /// </summary>
        const string OnlyCustomerStatement = @"
                     and ((SceneType.SCT_CustomerHQ is null)
                          or
                          (HQChildCustomerST.CUS_ID is not null)) 
                     and ((SceneType.GRP_IDCus is null) 
                          or 
                          (CusGroup.CUS_ID is not null))
                     and ((not exists(select 1
                                        from SceneTypeCustomerList 
                                       where SceneTypeCustomerList.SCT_ID = MonitoringDefSceneTypes.SCT_ID)) 
                          or 
                          (SceneTypeCustomerList.CUS_ID is not null))";

        /// <summary>
        /// Reads the SceneType table directly, with no monitoring or customer filter and no
        /// parameters.
        /// </summary>
        internal MonitoringSceneTypeCollection()
            : base("SCT_ID",
                   @"SceneType")
        {
            SetItemsOrder(new SortingDescription("SceneType.SCT_Name", SortingDirection.Ascending));
        }

        /// <summary>
        /// Both arguments must be non-null, because their internal ids are read to build the query
        /// parameters.
        /// </summary>
        internal MonitoringSceneTypeCollection(MonitoringDefinition monitoringDefinition,
                                               Customer customer)
            : base("SceneType.SCT_ID",
                   DataSourceStatement,
                   OnlyMonitoringStatement + OnlyCustomerStatement,
                   new DbIntParameter("customerId", customer.CustomerInternalId),
                   new DbIntParameter("salesTeamId", monitoringDefinition.SalesTeamInternalId),
                   new DbIntParameter("monitoringId", monitoringDefinition.MonitoringDefinitionInternalId))
        {
            SetItemsOrder(new SortingDescription("SceneType.SCT_Name", SortingDirection.Ascending));
        }

        public MonitoringSceneType GetMonitoringSceneType(int monitoringSceneTypeInternalId)
        {
            return GetObjectByInternalId(monitoringSceneTypeInternalId);
        }

        public MonitoringSceneType GetMonitoringSceneTypeAtIndex(int index)
        {
            return GetObjectAtIndex(index);            
        }

        protected override MonitoringSceneType Load(int primaryKey)
        {
            return new MonitoringSceneType(primaryKey);
        }
    }
}
