/*
 * Wraps a business-layer booking sheet order product for the application layer. It passes names,
 * prices and the sequence number straight through from the wrapped object and turns its product,
 * campaign and packages into application-layer types. Derived classes pass the wrapped object, the
 * sheet definition and a group unit name to the constructor, and must call InitBaseProperties
 * before Product, Campaign, DefaultUnit, GroupPackage or any label is read, since these stay null
 * until then. GetBasePriceInDisplayUnitAsync scales the base price to the package picked by
 * BasePriceDisplayUnit, and GetProductInformationAsync asks the definition's configuration for
 * product details.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Only the pass-through properties read the wrapped object each time they are accessed; the
    /// converted fields hold whatever InitBaseProperties built.
    /// </summary>
    public abstract class BookingSheetOrderProduct
    {
        /// <summary>
        /// The null initializer has no effect, because the constructor always assigns this field.
        /// </summary>
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct _bookingSheetOrderProduct = null;
        /// <summary>
        /// Package name that GetGroupPackage compares against each package's Name to find
        /// GroupPackage.
        /// </summary>
        private readonly string _groupUnit;

        /// <summary>
        /// Application-layer copy of the wrapped product, backing Product; it stays null until
        /// InitBaseProperties runs, or if the wrapped product is null.
        /// </summary>
        private Ixritec.ApplicationLayer.Products.Product _productWithST = null;
        private Ixritec.ApplicationLayer.Campaigns.Campaign _campaign = null;
        /// <summary>
        /// The label fields are copied from static members of the business-layer class, so every
        /// instance carries the same label text.
        /// </summary>
        private string _codelist1Label;
        private string _codelist2Label;
        private string _codelist3Label;
        private string _codelist4Label;
        private string _codelist5Label;
        private string _codelist6Label;
        private string _textField1Label;
        private string _textField2Label;
        private string _integerField1Label;
        private string _integerField2Label;
        private string _decimalField1Label;
        private string _decimalField2Label;
        private Ixritec.ApplicationLayer.Products.ProductPackage _defaultUnit;
        private Ixritec.ApplicationLayer.Products.ProductPackage _groupPackage;

        /// <summary>
        /// May be null, in which case GetProductInformationAsync returns null without calling the
        /// configuration.
        /// </summary>
        private BookingSheetDefinition _bookingSheetDefinition;

        public abstract BookingSheetType BookingSheetType { get; }
        internal abstract Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct BlBookingSheetOrderProduct { get; }

        /// <summary>
        /// Only stores its arguments; it does not build any converted field, which is left to
        /// InitBaseProperties.
        /// </summary>
        protected BookingSheetOrderProduct(Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct bookingSheetOrderProduct, BookingSheetDefinition bookingSheetDefinition, string groupUnit)
        {
            _bookingSheetDefinition = bookingSheetDefinition;
            _bookingSheetOrderProduct = bookingSheetOrderProduct;
            _groupUnit = groupUnit;
        }

        public Product Product => _productWithST;

        public Campaign Campaign => _campaign;

        public string Codelist1Label => _codelist1Label;
        public string Codelist2Label => _codelist2Label;
        public string Codelist3Label => _codelist3Label;
        public string Codelist4Label => _codelist4Label;
        public string Codelist5Label => _codelist5Label;
        public string Codelist6Label => _codelist6Label;

        public string TextField1Label => _textField1Label;
        public string TextField2Label => _textField2Label;
        public string IntegerField1Label => _integerField1Label;
        public string IntegerField2Label => _integerField2Label;
        public string DecimalField1Label => _decimalField1Label;
        public string DecimalField2Label => _decimalField2Label;

        public  ProductPackage DefaultUnit => _defaultUnit;

        /// <summary>
        /// Fixed value: every instance reports BookingSheet, whatever the derived type.
        /// </summary>
        public PaymentItemType
            Type => Ixritec.BusinessLayer.Payments.PaymentItemType.BookingSheet;

        public string ProductName => _bookingSheetOrderProduct.ProductName;

        public string ProductLongName => _bookingSheetOrderProduct.ProductLongName;

        public string UnitName => _bookingSheetOrderProduct.UnitName;

        internal decimal? BasePrice => _bookingSheetOrderProduct.BasePrice;

        public virtual decimal? ConfirmedValue => _bookingSheetOrderProduct.ConfirmedValue;

        public int? BookingSheetSequenceNumber => _bookingSheetOrderProduct.BookingSheetSequenceNumber;

        internal ProductPackage GroupPackage => _groupPackage;
        /// <summary>
        /// Casts between the two enums by numeric value, so both must keep the same member values
        /// for the switch in GetBasePriceInDisplayUnitAsync to pick the intended case.
        /// </summary>
        internal BookingSheetBasePriceDisplayUnit BasePriceDisplayUnit => (Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetBasePriceDisplayUnit)_bookingSheetOrderProduct.BasePriceDisplayUnit;

        /// <summary>
        /// Result is null when there is no definition; otherwise it is whatever the configuration
        /// returns for Product.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetProductInformation>> GetProductInformationAsync()
        {
            CollectionPresenter<BookingSheetProductInformation> result = null;
            if (_bookingSheetDefinition != null)
            {
                // Product is null before InitBaseProperties or when the wrapped object has no
                // product, and it is passed to the configuration as is.
                result =
                    await _bookingSheetDefinition.Configuration.GetBookingSheetProductInformation(Product,
                        _bookingSheetDefinition);
            }

            return result;
        }

        /// <summary>
        /// Example: BasePrice 2.50 with display unit Minimum and a minimal package of Qty 12 gives
        /// 2.50 × 12 = 30.00. A null BasePrice yields null through lifted multiplication, and
        /// Atomic returns BasePrice unchanged.
        /// </summary>
        public async Task<decimal?> GetBasePriceInDisplayUnitAsync()
        {
            // Starting with BasePrice means a display unit value that matches no case returns the
            // unscaled price.
            decimal? newBasePrice = _bookingSheetOrderProduct.BasePrice;

            switch (BasePriceDisplayUnit)
            {
                case BookingSheetBasePriceDisplayUnit.Atomic:
                    newBasePrice = _bookingSheetOrderProduct.BasePrice;
                    break;
                case BookingSheetBasePriceDisplayUnit.Minimum:
                    // The package lookup runs inside CustomTaskScheduler.Schedule, and the lambda
                    // writes its result into the captured local newBasePrice, which is read only
                    // after the await.
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        var minimalProductPackage = _bookingSheetOrderProduct.Product.GetMinimalPackage();

                        // With no minimal package the result is null, not the unscaled price.
                        newBasePrice = minimalProductPackage != null ? _bookingSheetOrderProduct.BasePrice * minimalProductPackage.Qty : null;
                    });
                    break;
                case BookingSheetBasePriceDisplayUnit.Default:
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        var defaultProductPackage = _bookingSheetOrderProduct.Product.GetDefaultPackage();

                        // As in the Minimum case, a missing default package gives null.
                        newBasePrice = defaultProductPackage != null ? _bookingSheetOrderProduct.BasePrice * defaultProductPackage.Qty : null;
                    });
                    break;
            }

            return newBasePrice;
        }


        /// <summary>
        /// Each call builds new wrapper objects and reloads the group package, so earlier
        /// references held by callers are not updated.
        /// </summary>
        protected void InitBaseProperties()
        {
            _productWithST =
                _bookingSheetOrderProduct.Product != null
                    ? new Product(_bookingSheetOrderProduct.Product)
                    : null;
            _campaign =
                _bookingSheetOrderProduct.Campaign != null
                    ? new Ixritec.ApplicationLayer.Campaigns.Campaign(_bookingSheetOrderProduct.Campaign)
                    : null;
            _defaultUnit =
                _bookingSheetOrderProduct.DefaultUnit != null
                    ? new ProductPackage(_bookingSheetOrderProduct.DefaultUnit)
                    : null;

            _codelist1Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist1Label;
            _codelist2Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist2Label;
            _codelist3Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist3Label;
            _codelist4Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist4Label;
            _codelist5Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist5Label;
            _codelist6Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.Codelist6Label;

            _textField1Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.TextField1Label;
            _textField2Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.TextField2Label;

            _integerField1Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.IntegerField1Label;
            _integerField2Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.IntegerField2Label;

            _decimalField1Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.DecimalField1Label;
            _decimalField2Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct.DecimalField2Label;

            // Must run after the constructor has set _groupUnit, which the match depends on.
            _groupPackage = GetGroupPackage();
        }

        /// <summary>
        /// Returns the business-layer package rather than a wrapper. It is null when there is no
        /// product or the package collection is empty.
        /// </summary>
        protected BusinessLayer.Products.ProductPackage GetFirstUnitFromAllProductPackages()
        {
            Ixritec.BusinessLayer.Products.ProductPackage productPackage = null;
            if (_bookingSheetOrderProduct.Product!= null)
            {
                var allPackages = _bookingSheetOrderProduct.Product.GetAllPackages();
                // LoadItems is called on the collection before it is queried, as GetGroupPackage
                // does.
                allPackages.LoadItems();
                productPackage = allPackages.FirstOrDefault();
            }

            return productPackage;
        }
        /// <summary>
        /// Uses the first package whose Name equals _groupUnit by ordinal, case-sensitive string
        /// comparison. Duplicates resolve to the first one, and with no product or no match the
        /// result is null.
        /// </summary>
        private ProductPackage GetGroupPackage()
        {
            Ixritec.ApplicationLayer.Products.ProductPackage productPackage = null;

            if (_bookingSheetOrderProduct.Product != null)
            {
                var allPackages = _bookingSheetOrderProduct.Product.GetAllPackages();
                allPackages.LoadItems();
                var group = allPackages.FirstOrDefault(x => x.Name == _groupUnit);
                if (group != null)
                {
                    productPackage = new Ixritec.ApplicationLayer.Products.ProductPackage(group);
                }
            }

            return productPackage;
        }
    }
}
