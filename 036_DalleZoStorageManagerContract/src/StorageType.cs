/*
 * Storage backends and, for Azure, which storage service is addressed.
 */
namespace DalleZo.StorageManager.Contract
{
    public enum StorageType
    {
        OnPremise,
        Azure
    }

    public enum AzureStorageServiceType
    {
        Blob,
        File,
        Queue,
        Table
    }
}
