using Ixritec.ApplicationLayer.Documents.Orders.Filters;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations
{
    /// <summary>
    /// If new type of productFilter is created For filtering products in order edit page it must be implemented hereby using "rule":
    /// state configuration file: Resources\Order\ProductFilters\{your product Filter type name} *.configuration.xml
    /// implement new product filter as inheritance of <see cref="ConfigurationProductFilterType"/>,
    /// register product filter type to avoid  using same "rule" in many places (example: <see cref="Configuration.GetAvailableOrderProductFilters"/>),
    /// overriden <see cref="GetFilter"/> should return <see cref="OrderProductFilterBase"/> or derrived type which implement logic about filterring products.
    ///
    /// </summary>
    internal abstract class ConfigurationProductFilterType
    {
        /// <summary>
        /// Constructor of concrete product filter types
        /// </summary>
        /// <param name="name">The name is important for read matching corresponding state configuration files for example: "Returnables" for Returnables.configuration.xml</param>
        protected ConfigurationProductFilterType(string name)
        {
            // Name is kept exactly as passed; it has to match the stem of the state configuration
            // file name, so renaming the string passed by a subclass detaches that filter from its
            // configuration file.
            Name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name is important for read matching corresponding state configuration files for example: "Returnables" for Returnables.configuration.xml
        /// </value>
        internal string Name { get; }

        /// <summary>
        /// Gets ta product filter.
        /// </summary>
        /// <param name="filterParameter">state configuration parameters</param>
        /// <param name="editableOrderDraft">new filter is loaded for specific order draft, that could affect filter functionality</param>
        internal abstract OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft);
    }
}
