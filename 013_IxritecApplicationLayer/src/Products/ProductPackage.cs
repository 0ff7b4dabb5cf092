/*
 * Represents a product package in one of two forms: backed by a business-layer package record, or
 * carrying only a name. With a record, every value comes from the record. Without one,
 * measurements read as null, Qty as 0 and Name as the given name. UniqueIdentifier and Equals both
 * depend on which form the object has.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductPackage
    {
        /// <summary>
        /// Set only by the name-only constructor; with a record it stays null, and Name reads from
        /// the record.
        /// </summary>
        private readonly string _packageName;
        private readonly Ixritec.BusinessLayer.Products.ProductPackage _productPackage;

        internal ProductPackage(Ixritec.BusinessLayer.Products.ProductPackage productPackage)
        {
            _productPackage = productPackage;
        }

        internal ProductPackage(string packageName)
        {
            _packageName = packageName;
        }

        public string UniqueIdentifier
        {
            // Example: a record with ProductPackageInternalId 42 gives "42"; a name-only package
            // returns its name.
            get { return _productPackage != null ? string.Format("{0}", _productPackage.ProductPackageInternalId) : Name; }
        }

        /// <summary>
        /// The attributes declare a limit of 14 digits with 4 decimal places, for code that reads
        /// them; the getter itself enforces nothing.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Gweight
        {
            get { return _productPackage == null ? (decimal?) null : _productPackage.Gweight; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Nweight
        {
            get { return _productPackage == null ? (decimal?) null : _productPackage.Nweight; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Volume
        {
            get { return _productPackage == null ? (decimal?) null : _productPackage.Volume; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Depth
        {
            get { return _productPackage == null ? (decimal?) null : _productPackage.Depth; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Width
        {
            get { return _productPackage == null ? (decimal?) null : _productPackage.Width; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Height
        {
            get { return _productPackage == null ? (decimal?) null : _productPackage.Height; }
        }

        public int Qty
        {
            // A name-only package reports a quantity of 0, not null.
            get { return _productPackage == null ? 0 : _productPackage.Qty; }
        }

        public string Name
        {
            get { return _productPackage == null ? _packageName : _productPackage.Name; }
        }

        internal Ixritec.BusinessLayer.Products.ProductPackage BlProductPackage
        {
            get { return _productPackage; }
        }

        public override bool Equals(object obj)
        {
            var equals = false;
            var productPackage = obj as ProductPackage;

            // Two record-backed packages match by internal id, and two name-only packages match by
            // name. A record-backed package never equals a name-only one.
            if ((productPackage) != null && productPackage.BlProductPackage != null && BlProductPackage != null)
            {
                equals = (BlProductPackage.ProductPackageInternalId == productPackage.BlProductPackage.ProductPackageInternalId);
            }
            else if ((productPackage) != null && productPackage.BlProductPackage == null && BlProductPackage == null)
            {
                equals = productPackage.Name == Name;
            }

            return equals;
        }
    }
}
