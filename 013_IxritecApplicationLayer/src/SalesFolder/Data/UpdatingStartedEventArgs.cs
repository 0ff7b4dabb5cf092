namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Argumenty pro event o zahajeni stahovani.
    /// </summary>
    public class UpdatingStartedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy UpdatingStartedEventArgs.
        /// </summary>
        /// <param name="isFirst"></param>
        internal UpdatingStartedEventArgs(bool isFirst)
        {
            // IsFirst marks the first update notice of a run.
            IsFirst = isFirst;
        }

        /// <summary>
        /// O prvni dokument stahovani
        /// </summary>
        public bool IsFirst { get; internal set; }
    }
}
