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
    }
}
