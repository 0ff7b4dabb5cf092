/*
 * Pickup movement item for a serial-numbered POS material. On top of the pickup item data it
 * exposes the serial number, the tag number and the stored image, all read from the business item.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialPickupMovementItemWithSerialNumber : PosMaterialPickupMovementItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItemWithSerialNumber _posMaterialMovementItemWithSerialNumber;

        public PosMaterialPickupMovementItemWithSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItemWithSerialNumber posMaterialMovementItemWithSerialNumber)
            : base(posMaterialMovementItemWithSerialNumber)
        {
            _posMaterialMovementItemWithSerialNumber = posMaterialMovementItemWithSerialNumber;
        }


        public string SerialNumber
        {
            get { return _posMaterialMovementItemWithSerialNumber.SerialNumber; }
        }

        public string TagNumber
        {
            get { return _posMaterialMovementItemWithSerialNumber.TagNumber; }
        }

        public async Task<BlobFile> GetImageAsync()
        {
            // The image name is read directly from the business item, not inside a scheduled
            // callback. It is passed to BlobFile.LoadExistingFileAsync with true as the second
            // argument, and that call's result is returned as given.
            return await BlobFile.LoadExistingFileAsync(_posMaterialMovementItemWithSerialNumber.ImageName, true);
        }
    }
}
