/*
 * Builds the SceneTypeUploaded XML that UploadManager broadcasts after a scene is sent. It holds
 * the monitoring definition id and the scene type id from the request, plus the answer id, which
 * comes as a separate argument because the answer id is not read from the request here.
 */
using System.Xml.Linq;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    internal class MonitoringSubmitResponseXml
    {
        private const string SceneTypeUploaded = "SceneTypeUploaded";
        private const string MonitoringDefinitionId = "MonitoringDefinitionId";
        private const string MonitoringAnswerId = "MonitoringAnswerId";
        private const string SceneTypeId = "SceneTypeId";

        internal string GetXmlAsString(int monitoringAnswerIdValue, SendSceneInfoRequest sendSceneInfo)
        {
            return GetXml(monitoringAnswerIdValue, sendSceneInfo).ToString();
        }

        /// <summary>
        /// Child order is fixed as definition id, answer id, scene type id; a receiver that reads
        /// by position relies on this order.
        /// </summary>
        private XDocument GetXml(int monitoringAnswerIdValue, SendSceneInfoRequest sendSceneInfo)
        {
            var xDocument = new XDocument();
            var sceneTypeUploadedXml = new XElement(SceneTypeUploaded);
            var monitoringDefinitionIdXml = new XElement(MonitoringDefinitionId, sendSceneInfo.MonitoringDefId);
            sceneTypeUploadedXml.Add(monitoringDefinitionIdXml);
            var monitoringAnswerIdXml = new XElement(MonitoringAnswerId, monitoringAnswerIdValue);
            sceneTypeUploadedXml.Add(monitoringAnswerIdXml);
            var sceneTypeDefinitionIdXml = new XElement(SceneTypeId, sendSceneInfo.SceneTypeId);
            sceneTypeUploadedXml.Add(sceneTypeDefinitionIdXml);
            xDocument.Add(sceneTypeUploadedXml);
            return xDocument;
        }
    }
}
