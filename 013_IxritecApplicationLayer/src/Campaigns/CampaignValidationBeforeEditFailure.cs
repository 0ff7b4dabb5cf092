namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// Checks run before the campaign wizard opens; any of these stops the edit from starting.
    /// </summary>
    public enum CampaignValidationBeforeEditFailure
    {
        /// <summary>
        /// One or more of the products that are part of some of the campaign's conditions is not orderable now.
        /// </summary>
        SomeOfTheMandatoryConditionProductsAreNotOrderable,

        /// <summary>
        ///     None of the products in the campaign are orderable at all at the moment of starting Campaign Wizard.
        /// </summary>
        AllCampaignProductsAreNotOrderable,

        /// <summary>
        /// One or more of the products that are part of some of the campaign's conditions has reached maximum possible amount of usage.
        /// </summary>
        MaximalUsageHasBeenReached
    }
}
