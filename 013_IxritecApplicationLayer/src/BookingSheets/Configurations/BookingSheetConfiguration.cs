/*
 * Reads the booking-sheet configuration XML and turns it into product information entries and a
 * flag for highlighting new booking sheets. The XML comes from one of two sources, depending on
 * the constructor used: a definition collection or a single definition. Both the actual and the
 * default XML are wrapped in an XmlConfigurationParser, which is created lazily on first use. The
 * parsed product information list and the highlight flag are cached in fields after their first
 * read. All parsing runs inside CustomTaskScheduler.Schedule, and each raw product information
 * value is resolved through BookingSheetProductInformationType into entries for the given product,
 * customer and sales team.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.BookingSheets.Configurations.Xml;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using DalleZo.Core.Interfaces.Xml;
using BookingSheetDefinition = Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition;
using XmlDocumentFactory = DalleZo.Core.Implementations.Xml.XmlDocumentFactory;

namespace Ixritec.ApplicationLayer.BookingSheets.Configurations
{
    /// <summary>
    /// Each constructor sets only one of the two definition fields.
    /// InitXmlConfigurationParserIfNecessary uses the collection when it is non-null and otherwise
    /// reads the single definition.
    /// </summary>
    internal class BookingSheetConfiguration
    {
        /// <summary>
        /// Null until ReadProductInformationValues first runs. After that the same list is reused
        /// for every call, whatever product is passed.
        /// </summary>
        private List<ProductInformationXmlData> _rawProductInformationValues;
        private readonly BookingSheetDefinition _bookingSheetDefinition;
        private readonly BookingSheetDefinitionCollection _bookingSheetDefinitionCollection;
        private readonly IXmlDocumentFactory _xmlDocumentFactory;
        /// <summary>
        /// Null means the flag has not been read yet. Once set,
        /// GetAreHighlightNewBookingSheetsAsync returns it without scheduling any work.
        /// </summary>
        private bool? _areHighlightNewBookingSheetsRawValue;
        /// <summary>
        /// Built on first use from the actual and default XML, then kept for the lifetime of this
        /// object.
        /// </summary>
        private XmlConfigurationParser _xmlConfigurationParser;

        internal BookingSheetConfiguration(BookingSheetDefinitionCollection bookingSheetDefinitionCollection)
            : this(bookingSheetDefinitionCollection, new XmlDocumentFactory())
        {
        }
        internal BookingSheetConfiguration(BookingSheetDefinition bookingSheetDefinition)
            : this(bookingSheetDefinition, new XmlDocumentFactory())
        {
        }

        internal BookingSheetConfiguration(BookingSheetDefinitionCollection bookingSheetDefinitionCollection, IXmlDocumentFactory xmlDocumentFactory)
        {
            _bookingSheetDefinitionCollection = bookingSheetDefinitionCollection;
            _xmlDocumentFactory = xmlDocumentFactory;
        }

        internal BookingSheetConfiguration(BookingSheetDefinition bookingSheetDefinition, IXmlDocumentFactory xmlDocumentFactory)
        {
            _bookingSheetDefinition = bookingSheetDefinition;
            _xmlDocumentFactory = xmlDocumentFactory;
        }

        /// <summary>
        /// The cached raw values are shared across products, but the entries built from them depend
        /// on the product and on the definition's sales team and customer. A raw value that matches
        /// no known type adds nothing to the result.
        /// </summary>
        internal async Task<CollectionPresenter<BookingSheetProductInformation>> GetBookingSheetProductInformation(Product product, BookingSheetDefinition bookingSheetDefinition)
        {
            var productInformation = new List<BookingSheetProductInformation>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The parser must exist before ReadProductInformationValues dereferences it, so
                // this order is required.
                InitXmlConfigurationParserIfNecessary();
                ReadProductInformationValues();

                foreach (var rawProductInformation in _rawProductInformationValues)
                {
                    // A null product is passed on as null. CustomerProductCodeType then yields a
                    // null code. The barcode types throw instead, and GetBuildInProductInformation
                    // logs that exception and contributes no entry.
                    var buildInInformation = GetBuildInProductInformation(rawProductInformation.XmlData, product?.BlProduct, bookingSheetDefinition.SalesTeam.BlSalesTeam, bookingSheetDefinition.Customer);
                    productInformation.AddRange(buildInInformation);
                }
            });

            return new CollectionPresenter<BookingSheetProductInformation>(productInformation);
        }

        /// <summary>
        /// The result starts as true, but it is overwritten either by the parser's answer on the
        /// first call or by the cached value on later calls.
        /// </summary>
        public async Task<bool> GetAreHighlightNewBookingSheetsAsync()
        {
            var result = true;

            if (!_areHighlightNewBookingSheetsRawValue.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    InitXmlConfigurationParserIfNecessary();
                    _areHighlightNewBookingSheetsRawValue =
                        _xmlConfigurationParser.GetAreHighlightNewBookingSheets();
                    result = _areHighlightNewBookingSheetsRawValue.Value;
                });
            }
            else
            {
                result = _areHighlightNewBookingSheetsRawValue.Value;
            }
            return result;
        }

        private void InitXmlConfigurationParserIfNecessary()
        {
            if (XmlConfigurationParserNotInitialized())
            {
                // When the collection is non-null it takes precedence, even though the other
                // constructor may have been used to set the single definition.
                var rawActualConfiguration = _bookingSheetDefinitionCollection != null
                    ? _bookingSheetDefinitionCollection.GetActualConfigurationXml()
                    : _bookingSheetDefinition.BlBookingSheetDefinition.ActualConfigurationXml;
                var rawDefaultConfiguration = _bookingSheetDefinitionCollection != null
                    ? _bookingSheetDefinitionCollection.GetDefaultConfigurationXml()
                    : _bookingSheetDefinition.BlBookingSheetDefinition.DefaultConfigurationXml;
                // Both documents are built before the parser. The parser falls back to the default
                // document for any path that fails on the actual one.
                var configurationXml = _xmlDocumentFactory.Create(rawActualConfiguration);
                var defaultConfigurationXml = _xmlDocumentFactory.Create(rawDefaultConfiguration);
                _xmlConfigurationParser = new XmlConfigurationParser(configurationXml, defaultConfigurationXml);
            }
        }

        private void ReadProductInformationValues()
        {
            if (_rawProductInformationValues == null)
            {
                 _rawProductInformationValues = _xmlConfigurationParser.GetProductInformationValues();
            }
        }

        /// <summary>
        /// Parse returns null for an unknown name, which gives an empty list. Any exception from
        /// parsing or from the type's GetProductInformation is logged as a warning and also gives
        /// an empty list, because the type returns a complete list or nothing.
        /// </summary>
        private IEnumerable<BuildInBookingSheetProductInformation> GetBuildInProductInformation(string rawBuiltInProductInformationValue, BusinessLayer.Products.Product product, BusinessLayer.SalesTeams.SalesTeam salesTeam, BusinessLayer.Customers.Customer customer)
        {
            var productInfomartion = new List<BuildInBookingSheetProductInformation>();

            try
            {
                var type = BookingSheetProductInformationType.Parse(rawBuiltInProductInformationValue);
                if (type != null)
                {
                    productInfomartion.AddRange(type.GetProductInformation(product, customer, salesTeam));
                }
            }
            catch (System.Exception e)
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(e.ToString());
            }

            return productInfomartion;
        }

        private bool XmlConfigurationParserNotInitialized()
        {
            return _xmlConfigurationParser == null;
        }
    }
}
