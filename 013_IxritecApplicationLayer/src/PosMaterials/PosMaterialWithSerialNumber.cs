/*
 * Serial-numbered POS material that exposes the serial and tag numbers from the wrapped business
 * object and loads its last known photo.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialWithSerialNumber : PosMaterial
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialWithSerialNumber _posMaterialWithSerialNumber;

        internal PosMaterialWithSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosMaterialWithSerialNumber posMaterialWithSerialNumber)
            : base(posMaterialWithSerialNumber)
        {
            _posMaterialWithSerialNumber = posMaterialWithSerialNumber;
        }

        public string SerialNumber
        {
            get { return _posMaterialWithSerialNumber.SerialNumber; }
        }

        public string TagNumber
        {
            get { return _posMaterialWithSerialNumber.TagNumber; }
        }

        /// <summary>
        /// The image name is fetched inside the scheduled callback, and the blob is loaded after
        /// the await with true as the second argument. Whatever name the business call returns,
        /// including null, is passed on unchanged.
        /// </summary>
        public async Task<BlobFile> GetLastKnownPhotoAsync()
        {
            string fileName = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                fileName = _posMaterialWithSerialNumber.GetPosMaterialImageName();
            });

            return await BlobFile.LoadExistingFileAsync(fileName, true);
        }
    }
}
