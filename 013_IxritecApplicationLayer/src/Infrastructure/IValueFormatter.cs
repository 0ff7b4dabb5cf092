namespace Ixritec.ApplicationLayer.Infrastructure
{
    public interface IValueFormatter
    {
        /// <summary>
        /// Formats a decimal value as a text
        /// </summary>
        /// <param name="value">A value to format</param>
        string Format(decimal value);

        /// <summary>
        /// Formats a date and time value as text.
        /// </summary>
        string Format(System.DateTime value);
    }
}
