namespace Ixritec.ApplicationLayer.Android
{
    /// <summary>
    /// Device kind sent by the launching app in the DeviceType extra.
    /// </summary>
    public enum IssueReporterAndroidPlatform
    {
        Phone,
        Tablet
    }
}
