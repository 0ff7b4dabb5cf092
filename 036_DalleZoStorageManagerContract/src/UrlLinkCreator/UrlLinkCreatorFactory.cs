/*
 * Maps OnPremise to a token-based creator bound to baseUrl, and Azure to the Azure creator, which
 * ignores baseUrl.
 */
using System;

namespace DalleZo.StorageManager.Contract.UrlLinkCreator
{
    public class UrlLinkCreatorFactory : IUrlLinkCreatorFactory
    {
        public IUrlLinkCreator Create(StorageType storageType, String baseUrl)
        {
            IUrlLinkCreator urlCreator = null;
            switch (storageType)
            {
                case StorageType.OnPremise:
                    urlCreator = new UrlOnPremiseWithSasTokenLinkCreator(baseUrl);
                    break;
                case StorageType.Azure:
                    urlCreator = new UrlAzureLinkCreator();
                    break;
            }
            // An integer cast to StorageType outside the two members, such as 5, matches no case,
            // so null is returned.
            return urlCreator;
        }
    }
}
