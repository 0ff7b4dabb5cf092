namespace Ixritec.Sync.Client.Core.SynchronizationBeginning
{
    /// <summary>
    /// Return codes of a synchronization that could not begin (the CoreReturnCode beginning range).
    /// </summary>
    public enum BeginSynchronizationResultType
    {
        CanNotSendRequest = CoreReturnCode.SynchronizationBeginningFailure,
        AuthenticationFailure = CoreReturnCode.AuthenticationFailure,
        ServerConflict = CoreReturnCode.UserAlreadySynchronizing,
        Maintenance = 103
    }
}
