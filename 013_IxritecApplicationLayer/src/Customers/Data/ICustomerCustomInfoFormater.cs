namespace Ixritec.ApplicationLayer.Customers.Data
{
    /// <summary>
    /// Date formatter for the formats used in the custom info fields of a customer.
    /// </summary>
    public interface ICustomerCustomInfoFormater
    {
        /// <summary>
        /// Gets a string which must be prepended to all the labels for the activity results of this customer.
        /// </summary>
        string ActivityBlock { get; }

        /// <summary>
        /// Gets a string which must be prepended to all the labels for the documents of this customer.
        /// </summary>
        string DocumentBlock { get; }

        /// <summary>
        /// Gets a string which must be prepended to all the labels for the credit info of this customer.
        /// </summary>
        string CreditBlock { get; }

        /// <summary>
        /// Gets the cash only status of this customer.
        /// </summary>
        string CashOnly { get; }

        /// <summary>
        /// Gets the hard listing status of this customer.
        /// </summary>
        string HardListing { get; }

        /// <summary>
        /// Gets the soft listing status of this customer.
        /// </summary>
        string SoftListing { get; }

        /// <summary>
        /// Gets the wholesaler status of this customer.
        /// </summary>
        string Wholesaler { get; }

        /// <summary>
        /// Gets the aggregate invoice status of this customer.
        /// </summary>
        string AggregateInvoice { get; }

        /// <summary>
        /// Gets the indirect status of this customer.
        /// </summary>
        string Indirect { get; }

        /// <summary>
        /// Gets the prospect status of this customer.
        /// </summary>
        string Prospect { get; }

        /// <summary>
        /// Gets the string representation of a value from the reserved fields of a customer.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForReserved(int value);

        /// <summary>
        /// Gets the string representation of a value from the reserved fields of a customer.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForReserved(decimal value);

        /// <summary>
        /// Gets the string representation of a decimal general info answer or filter value.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForGenInfo(decimal value);

        /// <summary>
        /// Gets the string representation of a logical general info answer or filter value.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForGenInfo(bool value);

        /// <summary>
        /// Gets the string representation of a product answer or filter value.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForGenInfo(Products.Product value);

        /// <summary>
        /// Gets the string representation of a customer answer or filter value.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForGenInfo(Customer value);

        /// <summary>
        /// Gets the string representation of a date general info answer or filter value.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForGenInfo(System.DateTime value);

        /// <summary>
        /// Gets the string representation of a 'multiple-from-multiple-choice' general info answer or filter value.
        /// </summary>
        /// <param name="value">The value to get the string from.</param>
        /// <returns>A string describing the passed value.</returns>
        string GetValueForGenInfo(System.Collections.Generic.IEnumerable<GeneralInfo.GenInfoAnswerOption> value);

        /// <summary>
        /// Gets the formatted date for 'next planned activity'.
        /// </summary>
        /// <param name="nextActivityDate">The date value to format.</param>
        /// <returns>A string containing the formatted date.</returns>
        string GetNextActivityDateText(System.DateTime nextActivityDate);

        /// <summary>
        /// Gets the formatted date for 'last activity'.
        /// </summary>
        /// <param name="lastActivityDate">The date value to format.</param>
        /// <returns>A string containing the formatted date.</returns>
        string GetLastActivityDateText(System.DateTime lastActivityDate);

        /// <summary>
        /// Gets the text meaning that activity was never done for this customer.
        /// </summary>
        /// <returns>A string containing the formatted date.</returns>
        string GetActivityNeverDoneText();
    }
}
