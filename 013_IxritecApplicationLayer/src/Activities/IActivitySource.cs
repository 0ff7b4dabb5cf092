/*
 * Anything that can be an activity's source, identified by a unique string.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public interface IActivitySource
    {
        #region Public members

        string UniqueIdentifier { get; }

        #endregion
    }
}
