namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Sort orders for contacts. Each field has an ascending member followed by a descending one,
    /// so the pairs stay side by side when the list grows.
    /// </summary>
    public enum CustomerContactSorting
    {
        /// <summary>
        /// Represents contact sorting by surname in ascending order.
        /// </summary>
        SurnameAscending,
        /// <summary>
        /// Represents contact sorting by surname in descending order.
        /// </summary>
        SurnameDescending,
        /// <summary>
        /// Represents contact sorting by name in ascending order.
        /// </summary>
        NameAscending,
        /// <summary>
        /// Represents contact sorting by name in descending order.
        /// </summary>
        NameDescending,
        /// <summary>
        /// Represents contact sorting by title in ascending order.
        /// </summary>
        TitleAscending,
        /// <summary>
        /// Represents contact sorting by title in descending order.
        /// </summary>
        TitleDescending
    }
}
