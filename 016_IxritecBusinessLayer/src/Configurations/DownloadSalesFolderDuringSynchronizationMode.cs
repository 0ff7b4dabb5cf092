/*
 * When the sales folder downloads during sync; None, Wifi and WifiAndMobile alias 0 to 2, while
 * All and ReturnFromServerDirectly are distinct values.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum DownloadSalesFolderDuringSynchronizationMode
    {
        No = 0,
        WifiOnly = 1,
        WifiAndData = 2,
        None = No,
        Wifi = WifiOnly,
        WifiAndMobile = WifiAndData,
        All = 3,
        ReturnFromServerDirectly = 4,
    }
}
