namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
  /// <summary>
  /// Represents the order configuration constants.
  /// </summary>
  internal class OrderConfigurationAttribute
  {
    /// <summary>
    /// The validation disallow delivery date in the past value
    /// </summary>
    internal const string ValidationDisallowDeliveryDateInThePastValue = "DisallowDeliveryDateInThePast";

    /// <summary>
    /// The validation disallow delivery date beyond delivery days for customer value.
    /// </summary>
    internal const string ValidationDisallowDeliveryDateBeyondDeliveryDaysForCustomerValue = "AllowOnlyCustomerDeliveryDays";

    /// <summary>
    /// The validation allow only products listed at customer value.
    /// </summary>
    internal const string ValidationAllowOnlyProductsListedAtCustomerValue = "AllowOnlyProductsListedAtCustomer";

    /// <summary>
    /// The validation allow only minimal uom value.
    /// </summary>
    internal const string ValidationAllowOnlyMinimalUomValue = "AllowOnlyMinimalUOM";

    /// <summary>
    /// The validation allow only default uom value
    /// </summary>
    internal const string ValidationAllowOnlyDefaultUom = "AllowOnlyDefaultUOM";

    /// <summary>
    /// The validation disallow to create order for customer with credit block.
    /// </summary>
    internal const string ValidationDisallowToCreateOrderForCustomerWithCreditBlock = "DisallowToCreateOrderForCustomerWithCreditBlock";

    /// <summary>
    /// The validation disallow delivery date for non working days and weekends value
    /// </summary>
    internal const string ValidationDisallowDeliveryDateForNonWorkingDaysAndWeekendsValue = "DisallowDeliveryDateForNonWorkingDaysAndWeekends";

    /// <summary>
    /// The validation disallow empty PO number for customers with mandatory PO number value.
    /// </summary>
    internal const string ValidationDisallowEmptyPONumberForCustomersWithMandatoryPONumberValue = "DisallowEmptyPONumberForCustomersWithMandatoryPONumber";

    /// <summary>
    /// The validation combo products available quantities value
    /// </summary>
    internal const string ValidationComboProductsAvailableQuantitiesValue = "ValidateComboProductsAvailableQuantities";

    /// <summary>
    /// The validate returnables quantity value
    /// </summary>
    internal const string ValidateReturnablesQuantity = "ValidateReturnablesQuantity";

    /// <summary>
    /// The validate product quotas value
    /// </summary>
    internal const string ValidateProductQuotas = "ValidateProductQuotas";

    /// <summary>
    /// The global wholesaler value.
    /// </summary>
    internal const string WholesalerGlobalWholesalerValue = "GlobalWholesaler";

    /// <summary>
    /// The preferred wholesaler value
    /// </summary>
    internal const string WholesalerPreferredWholesalerValue = "PreferredWholesaler";

    /// <summary>
    /// The last used wholesaler value.
    /// </summary>
    internal const string WholesalerLastUsedWholesalerValue = "LastUsedWholesaler";

    /// <summary>
    /// The basic delivery date value.
    /// </summary>
    internal const string DeliveryDateBasicValue = "Basic";

    /// <summary>
    /// The scheduled visits only delivery date value.
    /// </summary>
    internal const string DeliveryDateScheduledVisitsOnlyValue = "ScheduledVisitsOnly";

    /// <summary>
    /// The cut off time only delivery date.
    /// </summary>
    internal const string DeliveryDateCutOffTimeOnlyValue = "CutOffTimeOnly";

    /// <summary>
    /// The scheduled visits and cut off time delivery date.
    /// </summary>
    internal const string DeliveryDateScheduledVisitsAndCutOffTimeValue = "ScheduledVisitsAndCutOffTime";

    /// <summary>
    /// The scheduled visits and cut off time and delivery relevant delivery date.
    /// </summary>
    internal const string DeliveryDateScheduledVisitsAndCutOffTimeAndDeliveryRelevantValue = "ScheduledVisitsAndCutOffTimeAndDeliveryRelevant";

    /// <summary>
    /// The days from now delivery date name.
    /// </summary>
    internal const string DeliveryDateDaysFromNowName = "DaysFromNow";

    /// <summary>
    /// The skip days delivery date name.
    /// </summary>
    internal const string DeliveryDateSkipDaysName = "SkipDays";

    /// <summary>
    /// The skip weekends delivery date value.
    /// </summary>
    internal const string DeliveryDateSkipWeekendsValue = "Weekends";

    /// <summary>
    /// The skip non working days delivery date value.
    /// </summary>
    internal const string DeliveryDateSkipNonWorkingDaysValue = "NonWorkingDays";

    /// <summary>
    /// The skip non working days and weekends delivery date.
    /// </summary>
    internal const string DeliveryDateSkipNonWorkingDaysAndWeekendsValue = "NonWorkingDaysAndWeekends";

    /// <summary>
    /// The skip none delivery date value.
    /// </summary>
    internal const string DeliveryDateSkipNoneValue = "None";

    /// <summary>
    /// The all value of initial set of products.
    /// </summary>
    internal const string InitialSetOfProductsAllValue = "All";

    /// <summary>
    /// The listed at customer value of initial set of products.
    /// </summary>
    internal const string InitialSetOfProductsListedAtCustomerValue = "ListedAtCustomer";

    /// <summary>
    /// The all except restricted value of initial set of products.
    /// </summary>
    internal const string InitialSetOfProductsAllExceptRestrictedValue = "AllExceptRestricted";

    /// <summary>
    /// The BasedOnCustomerListingType value of initial set of product
    /// </summary>
    internal const string InitialSetOfProductsBasedOnCustomerListingType = "BasedOnCustomerListingType";

    /// <summary>
    /// The initial set of products from product group value.
    /// </summary>
    internal const string InitialSetOfProductsFromProductGroupValue = "FromProductGroup";

    /// <summary>
    /// The off value of external pricing mode.
    /// </summary>
    internal const string ExternalPricingModeOffValue = "Off";

    /// <summary>
    /// The mandatory value of external pricing mode.
    /// </summary>
    internal const string ExternalPricingModeMandatoryValue = "Mandatory";

    /// <summary>
    /// The optional value of external pricing mode.
    /// </summary>
    internal const string ExternalPricingModeOptionalValue = "Optional";

    /// <summary>
    /// The available for payment value.
    /// </summary>
    internal const string AvailableForPaymentValue = "True";

    /// <summary>
    /// The unavailable for payment value.
    /// </summary>
    internal const string UnavailableForPaymentValue = "False";

    /// <summary>
    /// The allowed order row types all value.
    /// </summary>
    internal const string AllowedOrderRowTypesAllValue = "All";

    /// <summary>
    /// The anytime cancellation availability value.
    /// </summary>
    internal const string AnytimeCancellationAvailabilityValue = "Anytime";

    /// <summary>
    /// The not allowed cancellation availability value.
    /// </summary>
    internal const string NotAllowedCancellationAvailabilityValue = "NotAllowed";

    /// <summary>
    /// The till synchronization cancellation availability value.
    /// </summary>
    internal const string TillSynchronizationCancellationAvailabilityValue = "TillSynchronization";

    /// <summary>
    /// The until activity finish cancellation availability value.
    /// </summary>
    internal const string UntilActivityFinishCancellationAvailabilityValue = "UntilActivityFinish";

    /// <summary>
    /// The anytime edit availability value.
    /// </summary>
    internal const string AnytimeEditAvailabilityValue = "Anytime";

    /// <summary>
    /// The not allowed edit availability value.
    /// </summary>
    internal const string NotAllowedEditAvailabilityValue = "NotAllowed";

    /// <summary>
    /// The mine until synchronization edit availability value.
    /// </summary>
    internal const string MineUntilSynchronizationEditAvailabilityValue = "MineUntilSynchronization";

    /// <summary>
    /// The mine until cutoff edit availability value.
    /// </summary>
    internal const string MineUntilCutoffEditAvailabilityValue = "MineUntilCutoff";

    /// <summary>
    /// The until cutoff edit availability value.
    /// </summary>
    internal const string AllUntilCutoffEditAvailabilityValue = "AllUntilCutoff";

    /// <summary>
    /// The optional signature requirement value
    /// </summary>
    internal const string OptionalSignatureRequirementValue = "Optional";

    /// <summary>
    /// The mandatory signature requirement value
    /// </summary>
    internal const string MandatorySignatureRequirementValue = "Mandatory";

    /// <summary>
    /// The base on customer signature requirement value
    /// </summary>
    internal const string BaseOnCustomerSignatureRequirementValue = "BaseOnCustomer";

    /// <summary>
    /// The no signature signature requirement value
    /// </summary>
    internal const string NoSignatureSignatureRequirementValue = "NoSignature";

    /// <summary>
    /// The general algorithm for base price
    /// </summary>
    internal const string GeneralAlgorithmForBasePrice = "General";

    /// <summary>
    /// The service product exclusion value.
    /// </summary>
    internal const string SetOfProductsExcludingService = "ExcludeServiceProducts";

    /// <summary>
    /// The trade asset exclusion value.
    /// </summary>
    internal const string SetOfProductsExcludingTradeAssets = "ExcludeTradeAssets";

    /// <summary>
    /// The virtual product exclusion value.
    /// </summary>
    internal const string SetOfProductsExcludingVirtual = "ExcludeVirtualProducts";

    /// <summary>
    /// The product group id value.
    /// </summary>
    internal const string SetOfProductsGroupId = "GroupId";

    /// <summary>
    /// The allow document creation for customers with credit block.
    /// </summary>
    internal const string CreateDocumentsForCustomersWithCreditBlock = "CreateDocumentsForCustomersWithCreditBlock";

    /// <summary>
    /// The delivery schedule value AnyDate
    /// </summary>
    internal const string DeliveryScheduleValueAnyDate = "AnyDate";

    /// <summary>
    /// The delivery schedule value BasedOnCustomersDeliveryDays
    /// </summary>
    internal const string DeliveryScheduleValueBasedOnCustomersDeliveryDays = "BasedOnCustomersDeliveryDays";

    /// <summary>
    /// The delivery schedule value NotUsed
    /// </summary>
    internal const string DeliveryScheduleValueNotUsed = "NotUsed";

    /// <summary>
    /// The campaign availability value All
    /// </summary>
    internal const string AvailableCampaignTypesValueAll = "All";

    /// <summary>
    /// The campaign availability value Specific
    /// </summary>
    internal const string AvailableCampaignTypesValueSpecific = "Specific";

    /// <summary>
    /// The dependency value of attribute
    /// </summary>
    internal const string Dependency = "Dependency";

    /// <summary>
    /// The dependency value ProductOnOrderGenInfo
    /// </summary>
    internal const string DependencyProductOnOrderGenInfo = "ProductOnOrderGenInfo";

    /// <summary>
    /// The navigation action value
    /// </summary>
    internal const string NavigationAction = "NavigationAction";

    /// <summary>
    /// The navigate to order header overview value
    /// </summary>
    internal const string OrderHeaderOverviewNavigationAction = "OrderHeaderOverview";

    /// <summary>
    /// The navigate to order header discounts value
    /// </summary>
    internal const string OrderHeaderDiscountsNavigationAction = "OrderHeaderDiscounts";

    /// <summary>
    /// The navigate to order rows value
    /// </summary>
    internal const string OrderRowsNavigationAction = "OrderRows";

    /// <summary>
    /// The all value for the show applicable row manual discount.
    /// </summary>
    internal const string ShowApplicableRowManualDiscountsAll = "All";

    /// <summary>
    /// The FirstWithLowestStepNumber value for the show applicable row manual discount.
    /// </summary>
    internal const string ShowApplicableRowManualDiscountsFirstWithLowestStepNumber = "FirstWithLowestStepNumber";
  }
}
