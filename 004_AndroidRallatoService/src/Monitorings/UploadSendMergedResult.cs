/*
 * Turns a MergedResult XML into an upload item of type SendMergedResult, which produces
 * RirFrontendStitchData with the user session, session id, stitched size, merged data and error.
 * Nothing is cached: each call to GetRirFrontendStitchData and each read of SessionId parses the
 * values again from the XML's root.
 */
using DalleZo.AndroidServices.Core;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    internal class UploadSendMergedResult : UploadItem
    {
        private readonly UserSessionId _userSessionId;
        private readonly SendMergedResultXml _sendMergedResultXml;

        internal UploadSendMergedResult(UserSessionId userSessionId, string mergedResultXml)
        {
            _userSessionId = userSessionId;
            _sendMergedResultXml = new SendMergedResultXml(mergedResultXml);
        }

        internal override UploadItemType Type => UploadItemType.SendMergedResult;
        /// <summary>
        /// Reading SessionId here means a malformed session GUID makes the Identifier itself throw.
        /// </summary>
        internal override string Identifier => "SendMergedResultData" + SessionId.ToString();
        
        internal System.Guid SessionId => _sendMergedResultXml.SessionId();

        internal RirFrontendStitchData GetRirFrontendStitchData() => LoadRequests();
        
        private RirFrontendStitchData LoadRequests()
        {
            RirFrontendStitchData result = new RirFrontendStitchData();

            // Width and height are read first and throw when missing, so a failed read returns no
            // partly filled result.
            var stitchedPhotoWidth = _sendMergedResultXml.GetStitchedPhotoWidth();
            var stitchedPhotoHeight = _sendMergedResultXml.GetStitchedPhotoHeight();
            var mergedData = _sendMergedResultXml.GetData();
            var mergedDataError = _sendMergedResultXml.GetError();

            result.UserSessionId = _userSessionId.GetValue();
            result.SessionId = SessionId;
            result.PhotoWidth = stitchedPhotoWidth;
            result.PhotoHeight = stitchedPhotoHeight;
            // The Data text is passed through as the merged recognized locations without being
            // interpreted here.
            result.MergedRecognizedLocations = mergedData;
            result.Error = mergedDataError;

            return result;
        }
    }
}
