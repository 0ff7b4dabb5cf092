/*
 * Application-layer wrappers over business-layer delivery movement items, in two kinds: items
 * counted by quantity and items tracked one by one with a serial number. Each wrapper keeps the
 * business object it was built from and hands it to the shared base. Its read-only properties read
 * that object on every access rather than copying values at construction. The serial-number
 * variant can also load the item's image from blob storage on request.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.BusinessLayer.PosMaterials;
using BlPosMaterialMovementItem = Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementItem;
using BlPosMaterialDeliveryMovementItemWithoutSerialNumber = Ixritec.BusinessLayer.PosMaterials.PosMaterialDeliveryMovementItemWithoutSerialNumber;
using BlPosMaterialDeliveryMovementItemWithSerialNumber = Ixritec.BusinessLayer.PosMaterials.PosMaterialDeliveryMovementItemWithSerialNumber;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    /// <summary>
    /// Abstract base that only forwards the business item to PosMaterialMovementItem, giving both
    /// delivery variants one common type.
    /// </summary>
    public abstract class PosMaterialDeliveryMovementItem : PosMaterialMovementItem
    {
        protected PosMaterialDeliveryMovementItem(BlPosMaterialMovementItem posMaterialMovementItem) : base(posMaterialMovementItem)
        {
        }
    }

    public class PosMaterialDeliveryMovementItemWithoutSerialNumber : PosMaterialDeliveryMovementItem
    {
        /// <summary>
        /// A typed reference is kept alongside the base, so the quantity can be read without
        /// casting.
        /// </summary>
        private readonly BlPosMaterialDeliveryMovementItemWithoutSerialNumber _posMaterialMovementItemWithoutSerialNumber;

        public PosMaterialDeliveryMovementItemWithoutSerialNumber(BlPosMaterialDeliveryMovementItemWithoutSerialNumber posMaterialMovementItemWithoutSerialNumber)
           : base(posMaterialMovementItemWithoutSerialNumber)
        {
            _posMaterialMovementItemWithoutSerialNumber = posMaterialMovementItemWithoutSerialNumber;
        }
               

        /// <summary>
        /// Exposed without a setter, so the quantity can only change through the business object.
        /// </summary>
        public decimal Quantity
        {
            get { return _posMaterialMovementItemWithoutSerialNumber.Quantity; }
        }
    }

    public class PosMaterialDeliveryMovementItemWithSerialNumber : PosMaterialDeliveryMovementItem
    {
        /// <summary>
        /// A typed reference is kept, so the serial, tag and image fields can be read without
        /// casting the base item.
        /// </summary>
        private readonly BlPosMaterialDeliveryMovementItemWithSerialNumber _posMaterialMovementItemWithSerialNumber;
        
        public PosMaterialDeliveryMovementItemWithSerialNumber(BlPosMaterialDeliveryMovementItemWithSerialNumber posMaterialMovementItemWithSerialNumber)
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

        /// <summary>
        /// Loads the blob named by the business item's ImageName. Each call starts a new load, and
        /// nothing is cached in this wrapper.
        /// </summary>
        public async Task<BlobFile> GetImageAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_posMaterialMovementItemWithSerialNumber.ImageName, true);
        }

    }
}
