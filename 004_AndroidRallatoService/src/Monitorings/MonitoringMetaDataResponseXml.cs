/*
 * Builds the MonitoringProcess XML that UploadManager broadcasts as metadata-upload progress. It
 * always contains MonitoringAnswerId and MetaDataUploaded. When the upload is incomplete it adds
 * photo counts. When it is complete and a result is given, it adds a Result attribute.
 */
using System.Xml.Linq;

namespace AndroidRallatoService.Monitorings
{
    internal class MonitoringMetaDataResponseXml
    {
        private const string MonitoringProcess = "MonitoringProcess";
        private const string MonitoringAnswerId = "MonitoringAnswerId";
        private const string TotlaPhotoCount = "TotlaPhotoCount";
        private const string UploadedPhotoCount = "UploadedPhotoCount";
        private const string MetaDataUploaded = "MetaDataUploaded";
        private const string ResultAttribute = "Result";

        internal string GetXmlAsString(int monitoringAnswerId, UploadMetaData uploadMetaData, bool? resultUploadMetaData)
        {
            return GetXml(monitoringAnswerId, uploadMetaData, resultUploadMetaData).ToString();
        }

        private XDocument GetXml(int monitoringAnswerId, UploadMetaData uploadMetaData, bool? resultUploadMetaData)
        {
            // A null uploadMetaData counts as complete, so only the answer id and
            // MetaDataUploaded=true are written and the count branch, which dereferences
            // uploadMetaData, is not reached.
            var metaDataWasUploadedCompletle = true;
            if (uploadMetaData != null)
            {
                metaDataWasUploadedCompletle = uploadMetaData.WasUploaded;
            }
            
            var xDocument = new XDocument();
            
            var monitoringProcessXml = new XElement(MonitoringProcess);
            var monitoringAnswerIdXml = new XElement(MonitoringAnswerId, monitoringAnswerId);
            monitoringProcessXml.Add(monitoringAnswerIdXml);

            if (!metaDataWasUploadedCompletle)
            {
                var totalPhotoCountXml = new XElement(TotlaPhotoCount, uploadMetaData.TotalPhotos);
                monitoringProcessXml.Add(totalPhotoCountXml);
                // Uploaded count is total minus photos still pending, e.g. TotalPhotos 5 with 2
                // left in Photos gives 3.
                var uploadedPhotoCountXml = new XElement(UploadedPhotoCount, uploadMetaData.TotalPhotos-uploadMetaData.Photos.Count);
                monitoringProcessXml.Add(uploadedPhotoCountXml);
            }

            var metaDataUploadedXml = new XElement(MetaDataUploaded, metaDataWasUploadedCompletle);
            // UploadManager passes null during per-photo progress and the send outcome after the
            // metadata call, so Result appears only on that final message.
            if(metaDataWasUploadedCompletle && resultUploadMetaData != null)
            {
                var resultXml = new XAttribute(ResultAttribute,resultUploadMetaData.Value);
                metaDataUploadedXml.Add(resultXml);
            }
            monitoringProcessXml.Add(metaDataUploadedXml);
            xDocument.Add(monitoringProcessXml);
            
            return xDocument;
        }
    }
}
