namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// An enumeration of possible mode values for allowed order maximum quantities in campaign,
    /// with respect to possible grouping.
    /// </summary>
    public enum CampaignProductAllowMaxQuantitiesMode
    {
        /// <summary>
        ///     Each product with multiple products without campaign (i.e., a product for each group).
        /// </summary>
        None,

        /// <summary>
        ///     Each product with a single common product, or a product in one selected group.
        /// </summary>
        OneGroup,

        /// <summary>
        ///     A product in each group with a common maximum quantity.
        /// </summary>
        PerWholeCampaign,

        /// <summary>
        ///     A product in each group with a maximum quantity separate for each group.
        /// </summary>
        PerEachGroup
    }
}
