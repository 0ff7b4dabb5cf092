namespace Ixritec.ApplicationLayer.Campaigns
{
/// <summary>
/// An enumeration of possible campaign types.
/// </summary>
    public enum CampaignType
    {
        /// <summary>
        ///     A type where condition amounts can be reached multiple times.
        /// </summary>
        /// <remarks>
        ///     One time from each group has to be satisfied, product amounts can not be partially used unless distributed among
        ///     more groups, these products then share an allowed amount.
        /// </remarks>
        Multiplicated,

        /// <summary>
        ///     A type where partial achievement of condition amount matters - if halfway from one condition category, half price of gifts is assigned.
        /// </summary>
        /// <remarks>
        ///     One time from each group has to be satisfied, not equally satisfying grades on product amounts are relevant.
        /// </remarks>
        Scaled
    }
}
