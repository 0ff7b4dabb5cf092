/*
 * Collects string constants shared by both ends of this contract: the XML namespace that the data
 * contracts here declare, and, for each operation, a relative route paired with the HTTP verb it
 * is called with. Client and service stay in step only while both read these values, so changing
 * one changes the wire contract for every caller. The upload constants describe the parts of a
 * multipart form-data body. The photo page route carries brace placeholders that are replaced with
 * real values.
 */
namespace DalleZo.Dir.Contract
{
    public class Definitions
    {
        /// <summary>
        /// Used as the DataContract namespace, so changing it changes the XML namespace of every
        /// contract that references it, and peers still using the old value would no longer match
        /// the elements.
        /// </summary>
        public const string Namespace = "http://schemas.melrevia.com/VTE/v10";

        /// <summary>
        /// Routes and verbs come in XxxUri and XxxMethod pairs; most operations use POST, the two
        /// cache resets use DELETE, and the connection test and photo page use GET.
        /// </summary>
        public const string UploadScenePhotoUri = "/UploadScenePhoto";
        public const string UploadScenePhotoMethod = "POST";

        /// <summary>
        /// An upload body has two named parts: a text/plain data part and an
        /// application/octet-stream file part.
        /// </summary>
        public const string UploadScenePhotoPartNameData = "uploadData";
        public const string UploadScenePhotoPartNameFile = "uploadFile";
        public const string UploadScenePhotoPartContentTypeData = "text/plain";
        /// <summary>
        /// Kept apart from the media type; joined to the data part's type it gives a header value
        /// such as text/plain; charset=UTF-8.
        /// </summary>
        public const string UploadScenePhotoPartContentTypeDataCharset = "charset=UTF-8";
        public const string UploadScenePhotoPartContentTypeFile = "application/octet-stream";

        /// <summary>
        /// Disposition type of each part, as in Content-Disposition: form-data; name="uploadData".
        /// </summary>
        public const string UploadScenePhotoPartDispositionType = "form-data";

        public const string RemoveScenePhotoUri = "/RemoveScenePhoto";
        public const string RemoveScenePhotoMethod = "POST";

        public const string SendSceneInfoUri = "/SendSceneInfo";
        public const string SendSceneInfoMethod = "POST";

        public const string SendSceneInfoAsStreamUri = "/SendSceneInfoAsStream";
        public const string SendSceneInfoAsStreamMethod = "POST";

        public const string SendSessionInfoUri = "/SendSessionInfo";
        public const string SendSessionInfoMethod = "POST";

        public const string SendSessionInfoAsStreamUri = "/SendSessionInfoAsStream";
        public const string SendSessionInfoAsStreamMethod = "POST";

        public const string SendMetaDataAsStreamUri = "/SendMetaDataAsStream";
        public const string SendMetaDataAsStreamMethod = "POST";

        public const string SendMetaDataUri = "/SendMetaData";
        public const string SendMetaDataMethod = "POST";

        public const string SendMultipleScenesUri = "/SendMultipleScenes";
        public const string SendMultipleScenesMethod = "POST";

        public const string SendMultipleScenesAsStreamUri = "/SendMultipleScenesAsStream";
        public const string SendMultipleScenesAsStreamMethod = "POST";

        public const string CancelSessionUri = "/CancelSession";
        public const string CancelSessionMethod = "POST";

        public const string GetMonitoringUri = "/GetMonitoring";
        public const string GetMonitoringMethod = "POST";

        public const string UploadUri = "/Upload";
        public const string UploadMethod = "POST";

        public const string UploadStitchedDataUri = "/SendStitchedData";
        public const string UploadStitchedDataMethod = "POST";

        public const string GetIntermediateRecognitionResultsUri = "/GetIntermediateRecognitionResults";
        public const string GetIntermediateRecognitionResultsMethod = "POST";

        public const string GetPhotoUrlInfoUri = "/GetPhotoUrlInfo";
        public const string GetPhotoUrlInfoMethod = "POST";

        /// <summary>
        /// Each brace token is one of the placeholder constants below; replacing all three with
        /// numbers gives, for example,
        /// /GetRallatoPhotoPage?MonitoringAnsId=12&amp;SceneTypeId=3&amp;MonitoringAnswerSceneId=45.
        /// </summary>
        public const string GetRallatoPhotoPageUri = "/GetRallatoPhotoPage?MonitoringAnsId={monitoringAnsId}&SceneTypeId={sceneTypeId}&MonitoringAnswerSceneId={monitoringAnswerSceneId}";
        public const string GetRallatoPhotoPageMethod = "GET";

        /// <summary>
        /// These must match the tokens in GetRallatoPhotoPageUri exactly, including braces and
        /// case, or a string replace leaves the token in the URL.
        /// </summary>
        public const string GetRallatoPhotoPageMonitoringAnsIdPlaceholder = "{monitoringAnsId}";
        public const string GetRallatoPhotoPageSceneTypeIdPlaceholder = "{sceneTypeId}";
        public const string GetRallatoPhotoPageMonitoringAnsSceneIdPlaceholder = "{monitoringAnswerSceneId}";

        public const string ResetDirConfigurationCacheUri = "/ResetDirConfigurationCache";
        public const string ResetDirConfigurationCacheMethod = "DELETE";

        public const string ResetCustomKpiConfigurationCacheUri = "/ResetCustomKpiConfigurationCache";
        public const string ResetCustomKpiConfigurationCacheMethod = "DELETE";

        public const string TestRirConnectionUri = "/TestRirConnection";
        public const string TestRirConnectionMethod = "GET";

        public const string WakeUpRirConnectionUri = "/WakeUpRir";
        public const string WakeUpRirConnectionMethod = "POST";

        public const string GetAndSaveRirTrainReportDataConnectionUri = "/GetAndSaveRirTrainReportData";
        public const string GetAndSaveRirTrainReportDataConnectionMethod = "POST";
    }
}
