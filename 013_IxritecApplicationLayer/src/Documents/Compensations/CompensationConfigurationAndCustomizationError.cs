namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// EverythingOk is zero, so a default-initialized value means no error.
    /// </summary>
    public enum CompensationConfigurationAndCustomizationError
    {
        /// <summary>
        /// There are no error.   
        /// </summary>
        EverythingOk = 0,

        /// <summary>
        /// Xml with configuration hasn't been configured.
        /// </summary>
        MissingConfiguration,

        /// <summary>
        /// One of the referenced element (for example a codelist) is not described in the customization file.
        /// </summary>
        MissingReferencedCustomization,

        /// <summary>
        /// Xml with configuration is invalid.
        /// </summary>
        CorruptedConfigurationOrCustomization,

        /// <summary>
        /// One of the referenced element (for example a codelist) is not described in the xml file.
        /// </summary>
        MissingReferencedElementInCustomization,

        /// <summary>
        /// Higher version of the XML structure that is supported by the application was found.
        /// </summary>
        ConfigurationVersionHigherThanExpected,

        /// <summary>
        /// Xml with customization is corrupted.
        /// </summary>
        CorruptedCustomization,

        /// <summary>
        /// Xml with customization contains invalid elements.
        /// </summary>
        WrongSqlInCustomization
    }
}
