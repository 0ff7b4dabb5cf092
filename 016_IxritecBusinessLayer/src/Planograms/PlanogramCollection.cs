/*
 * Collection of the planograms that apply to the customer of a given activity. The base class gets
 * the id column, a FROM source full of joins, and an extra condition with its parameters.
 * LoadItems can narrow the set further with a PlanogramCollectionFilterBuilder. Load builds each
 * planogram with the same activity.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Listings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Planograms {
  public class PlanogramCollection : BusinessObjectCollection<int, Planogram> {
    private readonly CustomerActivity _activity;

    /// <summary>
    /// The customer id, the configuration flag, the two hierarchy types and the current date are
    /// bound once here, so the selection reflects their values at construction.
    /// </summary>
    internal PlanogramCollection(CustomerActivity activity)
      : base(
        "PLG_ID",
        SelectionSourcePart, Condition,
        new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
        new DbBoolParamter("listingSalesTeamDependent", Configuration.ListingSalesTeamDependent),
        new DbIntParameter("listingIntType", Listing.IntType),
        new DbIntParameter("mmlIntType", MinimumMustList.IntType),
        new DbDateParameter("@date", CurrentDateTime.Instance.Get()))
    {
      _activity = activity;
    }

    private const string Condition =
      @"
                     and ((Planogram.PLG_CustomerHQ is null)
                          or
                          (HQChildCustomerST.CUS_ID is not null)) 
                     and ((Planogram.GRP_IDCUS is null) 
                          or 
                          (CusGroup.CUS_ID is not null
                           and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                           and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date))) 
                     and ((Planogram.HIN_ID is null) 
                          or 
                          (HierarchyCustomerST.CUS_ID is not null) 
                          or 
                          (Cus2Hierarchy.CUS_ID is not null))";

    /// <summary>
    /// The inner join on CustomerST keeps only planograms of sales teams the customer belongs to;
    /// every other join is outer, so a failed match only shows up as nulls read by Condition. A
    /// subtree test matches any customer whose CST_IDPath starts with the HQ's path, the HQ itself
    /// included. The Hierarchy join ties the hierarchy to the planogram's sales team when it is a
    /// MinimumMustList, or a Listing while listings depend on sales team; any other hierarchy must
    /// have no sales team.
    /// </summary>
    private const string SelectionSourcePart =
      @"Planogram 
		                     join CustomerST
		                       on CustomerST.ST_ID = Planogram.ST_ID 
		    	                and CustomerST.CUS_ID = @customerId
                           left outer join CusGroup as CusGroup 
                             on CusGroup.GRP_ID = Planogram.GRP_IDCUS 
                            and CusGroup.CUS_ID = @customerId
                           left outer join GroupDefinition
                             on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                           left outer join CustomerST as PlanogramCustomerHQST
                             on PlanogramCustomerHQST.CUS_ID = Planogram.PLG_CustomerHQ
                            and PlanogramCustomerHQST.ST_ID = Planogram.ST_ID
                           left outer join CustomerST as HQChildCustomerST
                             on HQChildCustomerST.CST_IDPath like PlanogramCustomerHQST.CST_IDPath || '%'
                            and HQChildCustomerST.CUS_ID = @customerId
                            and HQChildCustomerST.ST_ID = Planogram.ST_ID
                           left outer join Hierarchy
                             on Hierarchy.HIE_ID = Planogram.HIE_ID
                            and case when (   (    @listingSalesTeamDependent = 1 
                                               and Hierarchy.HIE_INTTYPE = @listingIntType)
                                           or (Hierarchy.HIE_INTTYPE = @mmlIntType))
                                  then Hierarchy.ST_ID = Planogram.ST_ID
                                  else Hierarchy.ST_ID is null
                                end                             
                           left outer join HierarchyNode as HierarchyNode
                             on HierarchyNode.HIE_ID = Hierarchy.HIE_ID 
                            and HierarchyNode.HIN_ID = Planogram.HIN_ID
                           left outer join CustomerST as HierarchyNodeCustomerHQST
                             on HierarchyNodeCustomerHQST.CUS_ID = HierarchyNode.HIN_CustomerHQ
                            and HierarchyNodeCustomerHQST.ST_ID = Planogram.ST_ID
                           left outer join CustomerST as HierarchyCustomerST
                             on HierarchyCustomerST.CST_IDPath like HierarchyNodeCustomerHQST.CST_IDPath || '%'
                            and HierarchyCustomerST.CUS_ID = @customerId
                            and HierarchyCustomerST.ST_ID = Planogram.ST_ID
                           left outer join Cus2Hierarchy as Cus2Hierarchy
                             on Cus2Hierarchy.HIE_ID = Hierarchy.HIE_ID
                            and Cus2Hierarchy.HIN_ID = Planogram.HIN_ID
                            and Cus2Hierarchy.CUS_ID = @customerId";

    public Planogram GetPlanogram(int planogramInternalId) {
      return GetObjectByInternalId(planogramInternalId);
    }

    public Planogram GetPlanogramAtIndex(int index) {
      return GetObjectAtIndex(index);
    }

    /// <summary>
    /// Exposes the base LoadItems with its filter type narrowed to
    /// PlanogramCollectionFilterBuilder.
    /// </summary>
    public IEnumerable<int> LoadItems(PlanogramCollectionFilterBuilder filters) {
      return base.LoadItems(filters);
    }

    /// <summary>
    /// Each loaded planogram gets the activity the collection was created with.
    /// </summary>
    protected override Planogram Load(int planogramInternalId) {
      return new Planogram(planogramInternalId, _activity);
    }
  }
}
