namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Argumenty pro event zmeny v poctu dostupnych aktualizaci.
    /// </summary>
    public class AvailableUpdatesCountChangedEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy AvailableUpdatesCountChangedEventArgs.
        /// </summary>
        /// <param name="availableUpdatesCount"></param>
        internal AvailableUpdatesCountChangedEventArgs(int availableUpdatesCount)
        {
            // Carries the new count of available updates after it changed.
            AvailableUpdatesCount = availableUpdatesCount;
        }

        /// <summary>
        /// Pocet dostupnych aktualizaci.
        /// </summary>
        public int AvailableUpdatesCount { private set; get; }
    }
}
