using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using Newtonsoft.Json.Linq;

namespace Ixritec.ApplicationLayer.Dir
{
    /// <summary>
    /// The JSON metadata file the uploader keeps per monitoring answer: the session status and, per
    /// scene, its photos, its stitched photo and the ids of the photos already uploaded.
    /// </summary>
    internal class DirSessionMetadataFile
    {
        private readonly JObject _metadata;

        private DirSessionMetadataFile(JObject metadata)
        {
            _metadata = metadata;
        }

        internal int MonitoringAnsId => (int)_metadata["MonitoringAnsId"];

        internal static async Task<DirSessionMetadataFile> LoadAsync(IFile file)
        {
            using (var reader = new StreamReader(await file.OpenStreamForReadAsync()))
            {
                return new DirSessionMetadataFile(JObject.Parse(await reader.ReadToEndAsync()));
            }
        }

        internal Task<DirUploadStatus> GetSessionStatusAsync()
        {
            return Task.FromResult(_metadata["SessionStatus"].ToObject<DirUploadStatus>());
        }

        /// <summary>
        /// A scene's stitched photo counts as one more photo of it.
        /// </summary>
        internal int GetTotalRirPhotosCount()
        {
            return GetScenes().Sum(x => ((JArray)x["Photos"]).Count + (x["StitchedPhoto"]?.HasValues == true ? 1 : 0));
        }

        internal int GetUploadRirPhotosCount()
        {
            return GetScenes().Sum(x => ((JArray)x["UploadedPhotoIds"]).Count);
        }

        private JArray GetScenes()
        {
            return (JArray)_metadata["Scenes"] ?? new JArray();
        }
    }
}
