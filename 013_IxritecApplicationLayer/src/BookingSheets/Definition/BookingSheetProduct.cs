/*
 * Wraps a business-layer booking sheet product for the application layer, exposing its product,
 * campaign, default unit, six codelist values and the free text, integer and decimal fields.
 * Derived classes build an instance with the protected constructor and must then call
 * InitBaseProperties, which turns the business-layer references into application-layer wrappers
 * once. Until that call, Product, Campaign, DefaultUnit and the codelist values return null. The
 * free fields, by contrast, are read from the wrapped object on every access, so they reflect
 * later changes while the wrappers stay as first built. GetProductInformationAsync hands Product
 * to the owning definition's configuration to fetch extra product information.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public abstract class BookingSheetProduct
    {
        /// <summary>
        /// Business-layer object that every field and wrapper here is read from; it is held for the
        /// life of this instance.
        /// </summary>
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct _bookingSheetProduct;
        /// <summary>
        /// Owning definition; when it is null, GetProductInformationAsync returns null.
        /// </summary>
        private readonly BookingSheetDefinition _bookingSheetDefinition;

        /// <summary>
        /// Snapshot wrappers filled by InitBaseProperties; each is null before that call and also
        /// when the matching business-layer value is null.
        /// </summary>
        private Product _product;
        private Campaign _campaign;
        private CodelistItem _bookingSheetCodelist1Value;
        private CodelistItem _bookingSheetCodelist2Value;
        private CodelistItem _bookingSheetCodelist3Value;
        private CodelistItem _bookingSheetCodelist4Value;
        private CodelistItem _bookingSheetCodelist5Value;
        private CodelistItem _bookingSheetCodelist6Value;
        /// <summary>
        /// Labels that InitBaseProperties copies from static members of the business-layer type, so
        /// every product holds the same label strings.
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
        private ProductPackage _defaultUnit;

        protected BookingSheetProduct(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct bookingSheetProduct, BookingSheetDefinition bookingSheetDefinition)
        {
            _bookingSheetProduct = bookingSheetProduct;
            _bookingSheetDefinition = bookingSheetDefinition;
        }

        public Product Product => _product;

        public Campaign Campaign => _campaign;

        public CodelistItem Codelist1Value => _bookingSheetCodelist1Value;

        public CodelistItem Codelist2Value => _bookingSheetCodelist2Value;

        public CodelistItem Codelist3Value => _bookingSheetCodelist3Value;

        public CodelistItem Codelist4Value => _bookingSheetCodelist4Value;

        public CodelistItem Codelist5Value => _bookingSheetCodelist5Value;

        public CodelistItem Codelist6Value => _bookingSheetCodelist6Value;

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

        public ProductPackage DefaultUnit => _defaultUnit;

        /// <summary>
        /// These attributes declare a limit of 14 digits with at most 4 after the decimal point;
        /// DecimalField2 carries no such attributes.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _bookingSheetProduct.DecimalField;

        /// <summary>
        /// Read from the wrapped object on each access, unlike the wrappers filled by
        /// InitBaseProperties.
        /// </summary>
        public string TextField => _bookingSheetProduct.TextField;

        public int? IntegerField => _bookingSheetProduct.IntegerField;

        public string TextField2 => _bookingSheetProduct.TextField2;

        public int? IntegerField2 => _bookingSheetProduct.IntegerField2;

        public decimal? DecimalField2 => _bookingSheetProduct.DecimalField2;

        /// <summary>
        /// Asks the definition's configuration for information about Product and passes the
        /// definition back in. With no definition the result is null rather than an empty
        /// collection. Product must already be set by InitBaseProperties, or null is passed on.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetProductInformation>> GetProductInformationAsync()
        {
            CollectionPresenter<BookingSheetProductInformation> productInformation = null;
            if (_bookingSheetDefinition != null)
            {
                productInformation = await _bookingSheetDefinition.Configuration.GetBookingSheetProductInformation(Product, _bookingSheetDefinition);
            }
            return productInformation;
        }

        protected void InitBaseProperties()
        {
            // Each reference is wrapped only when present, so a missing business-layer value stays
            // null instead of becoming an empty wrapper. Calling this again builds fresh wrappers
            // and replaces the old ones.
            _product = _bookingSheetProduct.Product != null ? new Product(_bookingSheetProduct.Product) : null;
            _campaign = _bookingSheetProduct.Campaign != null ? new Campaign(_bookingSheetProduct.Campaign) : null;
            _defaultUnit = _bookingSheetProduct.DefaultUnit != null ? new ProductPackage(_bookingSheetProduct.DefaultUnit) : null;
            _bookingSheetCodelist1Value = _bookingSheetProduct.Codelist1Value != null ? new CodelistItem(_bookingSheetProduct.Codelist1Value) : null;
            _bookingSheetCodelist2Value = _bookingSheetProduct.Codelist2Value != null ? new CodelistItem(_bookingSheetProduct.Codelist2Value) : null;
            _bookingSheetCodelist3Value = _bookingSheetProduct.Codelist3Value != null ? new CodelistItem(_bookingSheetProduct.Codelist3Value) : null;
            _bookingSheetCodelist4Value = _bookingSheetProduct.Codelist4Value != null ? new CodelistItem(_bookingSheetProduct.Codelist4Value) : null;
            _bookingSheetCodelist5Value = _bookingSheetProduct.Codelist5Value != null ? new CodelistItem(_bookingSheetProduct.Codelist5Value) : null;
            _bookingSheetCodelist6Value = _bookingSheetProduct.Codelist6Value != null ? new CodelistItem(_bookingSheetProduct.Codelist6Value) : null;
            // Labels come from the business-layer type itself, not from the wrapped instance.
            _codelist1Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.Codelist1Label;
            _codelist2Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.Codelist2Label;
            _codelist3Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.Codelist3Label;
            _codelist4Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.Codelist4Label;
            _codelist5Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.Codelist5Label;
            _codelist6Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.Codelist6Label;
            _textField1Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.TextField1Label;
            _textField2Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.TextField2Label;
            _integerField1Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.IntegerField1Label;
            _integerField2Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.IntegerField2Label;
            _decimalField1Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.DecimalField1Label;
            _decimalField2Label = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetProduct.DecimalField2Label;
        }
    }
}
