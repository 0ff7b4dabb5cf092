namespace Ixritec.BusinessLayer.Infrastructure
{
    /// <summary>
    /// platform type that is declared in project
    /// </summary>
    internal enum PlatformType
    {
        /// <summary>
        /// Platforms targeted by the client apps.
        /// </summary>
        Android,
        iOS,
        Net,
        UWP,
        /// <summary>
        /// Names some callers use for the same platforms: the mobile client is Android, the
        /// Windows client is UWP and the server is Net.
        /// </summary>
        Mobile = Android,
        Windows = UWP,
        Server = Net,
    }
}
