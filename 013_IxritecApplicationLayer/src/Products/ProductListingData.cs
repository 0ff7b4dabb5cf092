/*
 * Read-only application-layer view of a business-layer product listing record. Each property
 * returns the matching value of the wrapped record with no conversion or caching, so changes to
 * that record show through at once. Most values are nullable, and a null in the record is passed
 * on unchanged.
 */
using System;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductListingData
    {
        private readonly Ixritec.BusinessLayer.Products.ProductListingData _productListingData;

        internal ProductListingData(Ixritec.BusinessLayer.Products.ProductListingData productListingData)
        {
            _productListingData = productListingData;
        }

        /// <summary>
        /// The record is read on every access; a null record makes each property throw
        /// NullReferenceException.
        /// </summary>
        public decimal? RecommendedPrice
        {
            get { return _productListingData.RecommendedPrice; }
        }

        public int? Seqno
        {
            get { return _productListingData.Seqno; }
        }

        /// <summary>
        /// The price and its minimum and maximum are returned separately; nothing here checks that
        /// the price lies between them.
        /// </summary>
        public decimal? RecommendedPriceMin
        {
            get { return _productListingData.RecommendedPriceMin; }
        }

        public decimal? RecommendedPriceMax
        {
            get { return _productListingData.RecommendedPriceMax; }
        }

        /// <summary>
        /// The validity dates are passed on as stored; no check is made against the current date
        /// here.
        /// </summary>
        public DateTime? ValidFrom
        {
            get { return _productListingData.ValidFrom; }
        }

        public DateTime? ValidTill
        {
            get { return _productListingData.ValidTill; }
        }

        public bool? MustList
        {
            get { return _productListingData.MustList; }
        }

        /// <summary>
        /// The numbered decimal, integer and text fields are passed on as they are, with no meaning
        /// attached at this layer.
        /// </summary>
        public decimal? DecimalField1
        {
            get { return _productListingData.DecimalField1; }
        }

        public decimal? DecimalField2
        {
            get { return _productListingData.DecimalField2; }
        }

        public int? IntegerField1
        {
            get { return _productListingData.IntegerField1; }
        }

        public int? IntegerField2
        {
            get { return _productListingData.IntegerField2; }
        }

        public string TextField1
        {
            get { return _productListingData.TextField1; }
        }

        public string TextField2
        {
            get { return _productListingData.TextField2; }
        }

        public string Note
        {
            get { return _productListingData.Note; }
        }

        /// <summary>
        /// Lets other application-layer code reach the wrapped business record directly.
        /// </summary>
        internal Ixritec.BusinessLayer.Products.ProductListingData BlProductListingData
        {
            get { return _productListingData; }
        }
    }
}
