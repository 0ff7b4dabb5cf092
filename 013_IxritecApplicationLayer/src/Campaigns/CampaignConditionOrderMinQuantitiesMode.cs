namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// An enumeration of possible mode values for required order minimum quantities in campaign condition,
    /// with respect to possible grouping.
    /// </summary>
    public enum CampaignConditionOrderMinQuantitiesMode
    {
        /// <summary>
        ///     All the products in PO must be part of one group.
        /// </summary>
        OneGroup,

        /// <summary>
        ///     All the products in PO must be part of all groups or in none of the groups.
        /// </summary>
        AllGroups,
        
        /// <summary>
        ///     Products in PO can be part of multiple groups, but must reach required min quantities in at least one group.
        /// </summary>
        EitherGroup,
    }
}
