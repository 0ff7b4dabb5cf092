namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Event args
    /// </summary>
    public class IsCompensationChangedEventArgs
    {
        internal IsCompensationChangedEventArgs(bool isCompensation)
        {
            IsCompensation = isCompensation;
        }

        /// <summary>
        /// Whether it is a compensation
        /// </summary>
        public bool IsCompensation { get; private set; }
    }
}
