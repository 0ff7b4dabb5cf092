/*
 * Chooses a link creator for a storage type and base URL.
 */
using System;

namespace DalleZo.StorageManager.Contract.UrlLinkCreator
{
    public interface IUrlLinkCreatorFactory
    {
        IUrlLinkCreator Create(StorageType storageType, String baseUrl);
    }
}
