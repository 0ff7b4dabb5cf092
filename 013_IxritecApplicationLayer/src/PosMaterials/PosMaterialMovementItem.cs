/*
 * Wraps one business-layer POS material movement item, a single line of a movement, for the
 * application layer. Scalar fields are read straight from the wrapped item on every access. The
 * product and the six codelist values are fetched inside an awaited CustomTaskScheduler.Schedule
 * callback and returned as new wrappers, or as null when the business value is null. Subclasses
 * such as PosMaterialPickupMovementItem add movement-specific data and pass the business item in
 * through the protected constructor.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public abstract class PosMaterialMovementItem
    {
        /// <summary>
        /// Held for the wrapper's lifetime; getters read it on each access, so values follow
        /// changes to the business item.
        /// </summary>
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementItem _posMaterialMovementItem;

        protected PosMaterialMovementItem(Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementItem posMaterialMovementItem)
        {
            _posMaterialMovementItem = posMaterialMovementItem;
        }

        public PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            // Converted by numeric value between the business and application enums.
            // PosMaterialPickupMovement checks the business-side value of this type to pick the
            // serial-number or quantity item class.
            get { return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialSerialNumberType)_posMaterialMovementItem.PosMaterialSerialNumberType; }
        }

        public PosMaterialMovementType PosMaterialMovementType
        {
            // Also a numeric cast between the two enum types, so both must keep the same
            // underlying values.
            get { return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialMovementType)_posMaterialMovementItem.PosMaterialMovementType; }
        }

        public string TextField
        {
            get { return _posMaterialMovementItem.TextField; }
        }

        public int? IntegerField
        {
            get { return _posMaterialMovementItem.IntegerField; }
        }

        public decimal? DecimalField
        {
            get { return _posMaterialMovementItem.DecimalField; }
        }

        public string Note
        {
            get { return _posMaterialMovementItem.Note; }
        }

        /// <summary>
        /// The product lookup runs inside the scheduled callback, and the captured local is read
        /// only after the await. A new Product wrapper is made per call, or null is returned when
        /// the item has no product.
        /// </summary>
        public async Task<Product> GetProductAsync()
        {
            Product product = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Product != null)
                {
                    product = new Product(_posMaterialMovementItem.Product);
                }
            });

            return product;
        }

        /// <summary>
        /// Codelist slot 1. Slots 2 to 6 below repeat the same null-checked, scheduled wrap, each
        /// reading its own business property.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Codelist1Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovementItem.Codelist1Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Codelist2Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovementItem.Codelist2Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Codelist3Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovementItem.Codelist3Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Codelist4Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovementItem.Codelist4Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Codelist5Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovementItem.Codelist5Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Codelist6Value != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovementItem.Codelist6Value);
                }
            });

            return codelistItem;
        }
    }
}
