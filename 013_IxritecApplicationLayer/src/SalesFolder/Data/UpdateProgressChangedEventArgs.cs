namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Argumenty pro event o zmene prubehu stahovani.
    /// </summary>
    public class UpdateProgressChangedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy UpdateProgressChangedEventArgs.
        /// </summary>
        /// <param name="processedLength"></param>
        /// <param name="totalLength"></param>
        internal UpdateProgressChangedEventArgs(ulong processedLength, ulong totalLength)
        {
            // Progress of the update as processed length against total length, for example 50 of
            // 200 is 25 percent.
            ProcessedLength = processedLength;
            TotalLength = totalLength;
        }

        /// <summary>
        /// Zpracovana delka.
        /// </summary>
        public ulong ProcessedLength { get; private set; }

        /// <summary>
        /// Celkova delka.
        /// </summary>
        public ulong TotalLength { get; private set; }
    }
}
