namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public enum BookingSheetConfigurationError
    {
        /// <summary>
        /// Settings of Order and Customisation are correct
        /// </summary>
        EverythingOk = 0,

        /// <summary>
        /// Configuration is missing, it is not correctly inserted in Config table
        /// </summary>
        MissingConfiguration = 1,

        /// <summary>
        /// Customisation is missing, it cannot be restored from server
        /// </summary>
        MissingReferencedCustomization = 2,

        /// <summary>
        /// Json deserialization of Customization or Configuration failed
        /// </summary>
        CorruptedConfigurationOrCustomization = 3,

        /// <summary>
        /// Referenced element was not found in Customization
        /// </summary>
        MissingReferencedElementInCustomization = 4,

        /// <summary>
        /// Configuration version is higher than code can expect then existing version cannot be loaded
        /// </summary>
        ConfigurationVersionHigherThanExpected = 5,

        /// <summary>
        /// Customization is corrupted, something doesn't parse well
        /// </summary>
        CorruptedCustomization = 6,

        /// <summary>
        /// Sql statement placed in Customization resulted in failed parsing or execution
        /// </summary>
        WrongSqlInCustomization = 7,

        /// <summary>
        /// BasePrice/converted BasePrice doesn't match
        /// </summary>
        OrderRowsDataInconsistency = 8
    }
}
