/*
 * Upload-queue item for submitting a monitoring session. It wraps the submitted XML, and each
 * request it produces is built fresh by combining values parsed from that XML with the user
 * session id, the device id and the values stored in MonitoringAnswer. UploadManager sends the
 * request and then calls the cache to remove this item. ClearCache removes the stored session id
 * and scene count for the answer.
 */
using DalleZo.AndroidServices.Core;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    internal class SubmitMonitoring : UploadItem
    {
        private readonly SubmitMonitoringXml _submitMonitoringXml;
        private readonly AndroidLogger _logger;
        private SendSessionInfoRequest _sendSessionInfoRequest;
        private readonly UserSessionId _userSessionId;
        private readonly int _deviceId;

        internal SubmitMonitoring(UserSessionId userSessionId, int deviceId, string xmlText, AndroidLogger androidLogger)
        {
            _userSessionId = userSessionId;
            _deviceId = deviceId;
            _logger = androidLogger;
            _submitMonitoringXml = new SubmitMonitoringXml(xmlText);
        }
        
        /// <summary>
        /// Read through the XML wrapper on every access; .Value assumes the XML contains an answer
        /// id.
        /// </summary>
        internal int MonitoringAnswerId => _submitMonitoringXml.GetMonitoringAnswerId().Value;
        internal override UploadItemType Type => UploadItemType.Monitoring;
        /// <summary>
        /// UploadManager compares this text to find requests that are new since a pass started,
        /// e.g. id 42 gives "SubmitMonitoring42".
        /// </summary>
        internal override string Identifier => "SubmitMonitoring" + MonitoringAnswerId;

        /// <summary>
        /// Rebuilds the request on every call, so it reflects the current stored scene count.
        /// </summary>
        internal SendSessionInfoRequest GetSendSessionInfoRequest()
        {
            LoadRequests();
            return _sendSessionInfoRequest;
        }
        
        internal void ClearCache()
        {
            var monitoringAnswer = new MonitoringAnswer(MonitoringAnswerId);
            monitoringAnswer.ClearCache();
        }

        /// <summary>
        /// Uses .Value, which assumes the definition and customer ids are in the XML.
        /// </summary>
        private void LoadRequests()
        {
            _sendSessionInfoRequest = new SendSessionInfoRequest();
            
            var monitoringDefinitionIdValue = _submitMonitoringXml.GetMonitoringDefinitionId().Value;
            var customerIdValue = _submitMonitoringXml.GetCustomerId().Value;

            var monitoringAnswer = new MonitoringAnswer(MonitoringAnswerId);
            
            _sendSessionInfoRequest.UserSessionId = _userSessionId.GetValue();
            // On first use for this answer id, GetSessionId creates and persists a new Guid. Later
            // requests reuse it until ClearCache runs.
            _sendSessionInfoRequest.SessionId = monitoringAnswer.GetSessionId();
            _sendSessionInfoRequest.DeviceId = _deviceId;
            _sendSessionInfoRequest.MonitoringDefId = monitoringDefinitionIdValue;
            _sendSessionInfoRequest.MonitoringAnsId = MonitoringAnswerId;
            _sendSessionInfoRequest.TimeStamp = _submitMonitoringXml.GetTimeStamp();
            _sendSessionInfoRequest.CustomerId = customerIdValue;
            _sendSessionInfoRequest.Products = _submitMonitoringXml.GetRallatoSessionProducts();
            _sendSessionInfoRequest.NumberOfScenes = monitoringAnswer.GetCountScenes();
            _logger.LogNotice("monitoringAnswer scenes num " + monitoringAnswer.GetCountScenes());
        }
    }
}
