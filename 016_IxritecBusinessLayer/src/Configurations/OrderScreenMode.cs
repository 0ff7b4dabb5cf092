namespace Ixritec.BusinessLayer.Configurations
{
    public enum OrderScreenMode
    {
        /// <summary>
        /// Zero is the default, so the classic order screen is used when nothing is configured.
        /// </summary>
        Classic = 0,
        QuickEntry = 1,
        OneCodeBase = 2,
    }
}
