namespace Ixritec.Sync.Client.MonoAndroid
{
    /// <summary>
    /// Names of the parameters the client adds by itself to the begin synchronization request.
    /// </summary>
    public static class SystemParameterNames
    {
        public const string LastSyncSessionId = "LastSyncSessionId";

        public const string LastSyncMessage = "LastSyncMessage";
    }
}
