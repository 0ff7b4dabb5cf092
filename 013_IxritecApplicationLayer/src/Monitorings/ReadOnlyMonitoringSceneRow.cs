/*
 * One row of a read-only scene. A row built from stored image records fetches its photos and
 * thumbnails from the data storage on the first GetScenePhotosAsync call and keeps them. A row
 * built from editable photos copies them immediately and never touches the storage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Data;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class ReadOnlyMonitoringSceneRow
    {

        private readonly ImageData[] _imageDatas;
        private readonly int _axisY;

        private List<ReadOnlyMonitoringScenePhoto> _photos;

        internal ReadOnlyMonitoringSceneRow(int axisY, ImageData[] images)
        {
            _imageDatas = images;
            _axisY = axisY;
        }

        internal ReadOnlyMonitoringSceneRow(IEnumerable<EditableMonitoringScenePhoto> photos)
        {
            _photos = new List<ReadOnlyMonitoringScenePhoto>();
            _photos.AddRange(photos.Select(x => new ReadOnlyMonitoringScenePhoto(x.AxisX, x.AxisY, x.Photo, x.Thumbnail)));
        }


        public async Task<CollectionPresenter<ReadOnlyMonitoringScenePhoto>> GetScenePhotosAsync()
        {
            // _photos is null only for rows built from image records; the first call fills it and
            // later calls reuse it.
            if (_photos == null)
            {
                _photos = new List<ReadOnlyMonitoringScenePhoto>();
                for (var x = 0; x < _imageDatas.Count(); x++)
                {
                    // The photo and then the thumbnail are awaited one image at a time, keyed by
                    // the image id string; each photo takes the row's Y and the record's X.
                    var photo = await DigitalMerchandizingDataStorage.Instance.GetPhotoAsync(_imageDatas[x].Id.ToString());
                    var thumbnail = await DigitalMerchandizingDataStorage.Instance.GetThumbnailAsync(_imageDatas[x].Id.ToString());
                    _photos.Add(new ReadOnlyMonitoringScenePhoto(_imageDatas[x].X, _axisY, photo, thumbnail));
                }
            }
            return new CollectionPresenter<ReadOnlyMonitoringScenePhoto>(_photos);
        }
    }
}
