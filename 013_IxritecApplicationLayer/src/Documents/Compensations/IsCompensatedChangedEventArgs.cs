namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Event args
    /// </summary>
    public class IsCompensatedChangedEventArgs
    {
        internal IsCompensatedChangedEventArgs(bool isCompensated)
        {
            IsCompensated = isCompensated;
        }

        /// <summary>
        /// Whether it is compensated
        /// </summary>
        public bool IsCompensated { get; private set; }
    }
}
