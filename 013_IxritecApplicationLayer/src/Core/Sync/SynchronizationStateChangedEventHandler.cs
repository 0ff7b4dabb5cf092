/*
 * Carries the synchronization type for a state change. It is set once by the internal constructor
 * and is publicly readable only.
 */
namespace Ixritec.ApplicationLayer.Core.Sync
{
    public class SynchronizationStateChangedEventHandler
    {
        #region Constructors
        internal SynchronizationStateChangedEventHandler(SynchronizationType synchronizationType)
        {
            SynchronizationType = synchronizationType;
        }
        #endregion

        #region Public properties
        public SynchronizationType SynchronizationType { get; private set; }
        #endregion
    }
}
