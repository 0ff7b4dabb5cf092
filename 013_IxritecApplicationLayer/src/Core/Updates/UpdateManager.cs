/*
 * Calls the updater service over HTTP, with the address built from the session context's server
 * base path. CheckForUpdatesAsync sends a GET carrying the session id as a header and deserializes
 * an UpdateCheckResult. AcknowledgeLastInstallationAsync posts an XML body built from a saved
 * installation result and reads back a bool. Each call creates and disposes its own network
 * client, so nothing is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Core.Implementations.NetworkCommunication;
using System.Net.Http;
using Ixritec.Updater.Contract;

namespace Ixritec.ApplicationLayer.Core.Updates
{
    internal class UpdateManager
    {
        private readonly INetworkClientFactory _networkClientFactory;

        public UpdateManager(INetworkClientFactory networkClientFactory)
        {
            _networkClientFactory = networkClientFactory;
        }

        public async Task<UpdateCheckResult> CheckForUpdatesAsync(Guid sessionId)
        {
            UpdateCheckResult result = null;
            using (INetworkClient client = _networkClientFactory.Create())
            {
                // For the check, the session id travels in a header; the acknowledgement sends it
                // inside the XML body instead.
                client.AddSessionIdToRequestHeader(sessionId.ToString());
                string relativeUri = GetCheckForUpdatesUri();
                using (IHttpResponseMessage response = await client.GetAsync(relativeUri))
                {
                    response.EnsureSuccessStatusCode();
                    using (var stream = await response.AsStreamForReadAsync())
                    {
                        NetworkDataSerializer dataSerializer = new NetworkDataSerializer();
                        // The reply body is deserialized with the same serializer type the
                        // acknowledgement uses, here into an UpdateCheckResult.
                        result = dataSerializer.Deserialize<UpdateCheckResult>(stream);
                    }
                }
            }
            return result;
        }

        public async Task<bool> AcknowledgeLastInstallationAsync(InstallationResult savedResult, Guid sessionId)
        {
            bool ack = false;
            using (INetworkClient client = _networkClientFactory.Create())
            {
                // The body is the XML string from GetAcknowledgeRequestXmlString, labelled
                // application/xml.
                NetworkClientStringContent content = new NetworkClientStringContent(GetAcknowledgeRequestXmlString(sessionId, savedResult)) { ContentType = "application/xml" };
                // TrimEnd keeps exactly one slash at the join: a base of "srv/" becomes "srv"
                // followed by "/Updater/UpdaterService.svc/AcknowledgeInstallation".
                string relativeUri = ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/') + "/Updater/UpdaterService.svc/AcknowledgeInstallation";
                using (IHttpResponseMessage response = await client.PostAsync(relativeUri, content))
                {
                    response.EnsureSuccessStatusCode();
                    using (var stream = await response.AsStreamForReadAsync())
                    {
                        NetworkDataSerializer dataSerializer = new NetworkDataSerializer();
                        // The service answers with a serialized bool, which becomes the method's
                        // result.
                        ack = dataSerializer.Deserialize<bool>(stream);
                    }
                }
            }
            return ack;
        }

        private string GetCheckForUpdatesUri()
        {
            return ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/') + "/Updater/UpdaterService.svc/CheckForUpdates";
        }

        /// <summary>
        /// Builds an AcknowledgeInstallation element holding sessionId and an installationResult
        /// element with InstallationDate and InstalledPackageFileName, all in
        /// Definitions.Namespace. savedResult must not be null, because its properties are read
        /// directly.
        /// </summary>
        private string GetAcknowledgeRequestXmlString(Guid sessionId, InstallationResult savedResult)
        {
            XNamespace ns = Definitions.Namespace;
            List<XElement> installationResult = new List<XElement>
            {
                new XElement(ns + "InstallationDate", savedResult.InstallationDate), new XElement(ns + "InstalledPackageFileName", savedResult.InstalledPackageFileName)
            };

            XElement element = new XElement(ns + "AcknowledgeInstallation");
            element.Add(new XElement(ns + "sessionId", sessionId));
            element.Add(new XElement(ns + "installationResult", installationResult));
            // XElement.ToString gives indented XML without an XML declaration.
            return element.ToString();
        }
    }
}
