/*
 * Lists the recommendations a user may see, optionally narrowed to one customer. It hands a base
 * table expression, default condition fragments and their parameters to BusinessObjectCollection,
 * which loads the keys and builds each item through Load. With a customer, recommendations must
 * belong to that customer and to one of the customer's sales teams. Without one, only the date,
 * user-group and user sales-team rules apply. Callers can narrow further through LoadItems with a
 * RecommendationCollectionFilterBuilder.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
namespace Ixritec.BusinessLayer.Recommendations
{
    public class RecommendationCollection : BusinessObjectCollection<long, Recommendation>
    {
        /// <summary>
        /// Base rows for every query. The deployment join matches the one in Recommendation's own
        /// query, and the sort order reads its AD_ID to bring deployed items forward.
        /// </summary>
        internal const string DataSource = @"
                Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = @customerId
              and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTimeRecommendation))
                   or (ActiveDeployment.AD_ValidTill is NULL))
              and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTimeRecommendation))
                   or (ActiveDeployment.AD_ValidFrom is NULL)
                  )";

        /// <summary>
        /// Each fragment starts with and, so fragments can be appended one after another.
        /// </summary>
        private const string OnlyCustomerStatement = @"
         and Recommendation.CUS_ID = @customerId";

        /// <summary>
        /// The validity bounds compare dates only and treat null as open. A recommendation whose
        /// ValidTill is today therefore stays listed all day.
        /// </summary>
        private const string OnlyFromStatement = @"
         and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date(@currentDateTimeRecommendation))";

        private const string OnlyTillStatement = @"
         and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date(@currentDateTimeRecommendation))";

        /// <summary>
        /// A type without a user group is visible to everyone. Otherwise the user must belong to
        /// that group, and its definition must have GRP_INTTYPE 3 and a from-till range containing
        /// today. Null bounds are replaced by today, so they always pass.
        /// </summary>
        private const string OnlyUserGroupStatement = @"
         and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                   from UserGroup
                                                             inner join GroupDefinition GroupDefinition
                                                                     on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                    and GroupDefinition.GRP_INTTYPE = 3
                                                                    and date(Coalesce(GroupDefinition.GRP_FROM, date(@currentDateTimeRecommendation))) <= date(@currentDateTimeRecommendation)
                                                                    and date(Coalesce(GroupDefinition.GRP_TILL, date(@currentDateTimeRecommendation))) >= date(@currentDateTimeRecommendation)
                                                                  where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                    and UserGroup.USR_ID = @userId))";

        /// <summary>
        /// Requires the recommendation's sales team to be one of the customer's. The next fragment
        /// does the same for the user, so with both applied the team must be shared by customer and
        /// user.
        /// </summary>
        private const string OnlyCustomerSalesTeamStatement = @"
         and exists( select 1
                       from CustomerST
                      where CustomerST.CUS_ID = @customerId
                        and CustomerST.ST_ID = Recommendation.ST_ID)";

        private const string OnlyUserSalesTeamStatement = @"
         and exists( select 1
                       from User_tabST
                      where User_tabST.USR_ID = @userId
                        and User_tabST.ST_ID = Recommendation.ST_ID)";

        private readonly Customer _customer;
        private readonly User _user;

        public RecommendationCollection(Customer customer, User user)
            : base(
                primaryKeyFieldName: "Recommendation.REC_ID",
                dataSource: DataSource, 
                defaultConditionStatement: OnlyCustomerStatement + OnlyFromStatement + OnlyTillStatement + OnlyUserGroupStatement + OnlyCustomerSalesTeamStatement + OnlyUserSalesTeamStatement,
                defaultConditionParameters: new DbParameter[]
                                {
                                    new DbIntParameter("customerId", customer.CustomerInternalId),
                                    new DbIntParameter("userId", user.UserInternalId),
                                    new DbDateParameter("currentDateTimeRecommendation", CurrentDateTime.Instance.Get()),
                                })
        {
            // Items with an active deployment or high priority come first, then higher Value, then
            // names in ascending order. Example: a deployed item with Value 5 sorts before a plain
            // item with Value 50.
            SetItemsOrder(new SortingDescription("ActiveDeployment.AD_ID is not null or Recommendation.REC_HighPriority", SortingDirection.Descending),
                          new SortingDescription("Recommendation.REC_Value", SortingDirection.Descending),
                          new SortingDescription("Recommendation.REC_Name", SortingDirection.Ascending));
            _customer = customer;
            _user = user;
        }

        /// <summary>
        /// Leaves out the customer and customer sales-team fragments. customerId is still declared
        /// without a value because DataSource refers to it.
        /// </summary>
        public RecommendationCollection(User user)
            :base(primaryKeyFieldName: "Recommendation.REC_ID",
                dataSource: DataSource,
                defaultConditionStatement: OnlyFromStatement + OnlyTillStatement + OnlyUserGroupStatement + OnlyUserSalesTeamStatement,
                defaultConditionParameters: new DbParameter[]
                    {
                        new DbIntParameter("customerId"),
                        new DbIntParameter("userId", user.UserInternalId),
                        new DbDateParameter("currentDateTimeRecommendation", CurrentDateTime.Instance.Get()),
                    })
        {
            SetItemsOrder(new SortingDescription("ActiveDeployment.AD_ID is not null or Recommendation.REC_HighPriority", SortingDirection.Descending),
                          new SortingDescription("Recommendation.REC_Value", SortingDirection.Descending),
                          new SortingDescription("Recommendation.REC_Name", SortingDirection.Ascending));
            // Items loaded here get a null customer, which Recommendation's constructor accepts.
            _customer = null;
            _user = user;
        }

        public System.Collections.Generic.IEnumerable<long> LoadItems(RecommendationCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// The int id widens to the long key type.
        /// </summary>
        public Recommendation GetRecommendationByInternalId(int recommendationInternalId)
        {
            return GetObjectByInternalId(recommendationInternalId);
        }

        /// <summary>
        /// Called by the base class for each key, and every item shares this collection's customer
        /// and user.
        /// </summary>
        protected override Recommendation Load(long primaryKey)
        {
            return new Recommendation(primaryKey, _customer, _user);
        }
    }
}
