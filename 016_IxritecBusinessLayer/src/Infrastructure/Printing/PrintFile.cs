using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.PrintTemplates;

namespace Ixritec.BusinessLayer.Infrastructure.Printing
{
    /// <summary>
    /// Object for print functionality results containing a generated document plus some information useful for its printing.
    /// </summary>
    public class PrintFile
    {
        private readonly PrintTemplate _printTemplate;
        private readonly Customer _customer;
        private readonly DateTime _created;

        /// <summary>
        /// Initialize instance of print file.
        /// </summary>
        /// <param name="data">Array of bytes holding generated document (printout) data.</param>
        /// <param name="printTemplate">Print template instance used for document generation, allows access to properties like name or type.</param>
        /// <param name="printEngineExportType">Exported type of generated document necessary for correct printing.</param>
        /// <param name="customer">Customer object of customer used to resolve correct company, language and print template,
        /// allows access to properties Name1 to Name4, Address1, Address2, State, District, City, Zip and Country.
        /// Can be <c>null</c>.</param>
        public PrintFile(byte[] data, PrintTemplate printTemplate, PrintEngineExportType printEngineExportType, Customer customer)
        {
            // Only the template is required, because the template-based properties dereference it
            // directly. Customer may be null, and then every Customer* property returns null.
            if (printTemplate == null)
            {
                throw new ArgumentNullException("printTemplate");
            }
            this._printTemplate = printTemplate;
            this._customer = customer;
            // This single local-time instant feeds both Time and Date, so both always describe the
            // same moment.
            _created = DateTime.Now;
            Data = data;
            PrintEngineExportType = printEngineExportType;
            // Macros are read once at construction. Later changes to the print templates
            // configuration do not affect an existing PrintFile.
            FileNameMacros = GetFileNameMacrosFromConfig();
        }

        /// <summary>
        /// Generated document (printout) data.
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// Exported type of generated document necessary for correct printing.
        /// </summary>
        public PrintEngineExportType PrintEngineExportType { get; }

        /// <summary>
        /// Enumerable of macros which should be included in customer defined part of file name.
        /// </summary>
        public IEnumerable<PrintFileNameMacro> FileNameMacros { get; }

        /// <summary>
        /// Creation time value in format [H==24h][mm][ss] (H - hour, m - minute, s - second)
        /// </summary>
        public string Time
        {
            // This gives a 24-hour clock, so 2:05:09 PM becomes "140509".
            get { return _created.ToString("HHmmss"); }
        }

        /// <summary>
        /// Creation date value in format [yyyy][MM][dd] (y - year, M - month, d - day)
        /// </summary>
        public string Date
        {
            // For example, 3 March 2024 becomes "20240303".
            get { return _created.ToString("yyyyMMdd"); }
        }

        /// <summary>
        /// Value of corresponding print template property "Type".
        /// </summary>
        public string PrintTemplateType
        {
            get { return this._printTemplate.Type.ToString(); }
        }

        /// <summary>
        /// Value of corresponding print template property "Name".
        /// </summary>
        public string PrintTemplateName
        {
            get { return this._printTemplate.FriendlyName; }
        }

        /// <summary>
        /// Value of corresponding print template internal Id.
        /// </summary>
        public string PrintTemplateId
        {
            get { return this._printTemplate.Name; }
        }

        /// <summary>
        /// Value of corresponding customer property "Id" or <c>null</c>.
        /// </summary>
        public string CustomerId
        {
            get { return this._customer?.Id; }
        }

        /// <summary>
        /// Value of corresponding customer property "Name" or <c>null</c>.
        /// </summary>
        public string CustomerName1
        {
            get { return this._customer?.Name; }
        }

        /// <summary>
        /// Value of corresponding customer property "Name2" or <c>null</c>.
        /// </summary>
        public string CustomerName2
        {
            get { return this._customer?.Name2; }
        }

        /// <summary>
        /// Value of corresponding customer property "Name3" or <c>null</c>.
        /// </summary>
        public string CustomerName3
        {
            get { return this._customer?.Name3; }
        }

        /// <summary>
        /// Value of corresponding customer property "Name4" or <c>null</c>.
        /// </summary>
        public string CustomerName4
        {
            get { return this._customer?.Name4; }
        }

        /// <summary>
        /// Value of corresponding customer property "Address" or <c>null</c>.
        /// </summary>
        public string CustomerAddress1
        {
            get { return this._customer?.Address1; }
        }

        /// <summary>
        /// Value of corresponding customer property "Address2" or <c>null</c>.
        /// </summary>
        public string CustomerAddress2
        {
            get { return this._customer?.Address2; }
        }

        /// <summary>
        /// Value of corresponding customer property "City" or <c>null</c>.
        /// </summary>
        public string CustomerCity
        {
            get { return this._customer?.City; }
        }

        /// <summary>
        /// Value of corresponding customer property "Zip" or <c>null</c>.
        /// </summary>
        public string CustomerZip
        {
            get { return this._customer?.Zip; }
        }

        /// <summary>
        /// Value of corresponding customer property "State" or <c>null</c>.
        /// </summary>
        public string CustomerState
        {
            get { return this._customer?.State; }
        }

        /// <summary>
        /// Value of corresponding customer property "District" or <c>null</c>.
        /// </summary>
        public string CustomerDistrict
        {
            get { return this._customer?.District; }
        }

        /// <summary>
        /// Value of corresponding customer property "Country" or <c>null</c>.
        /// </summary>
        public string CustomerCountry
        {
            get { return this._customer?.Country; }
        }

        /// <summary>
        /// Value of corresponding customer property "Email" or <c>null</c>.
        /// </summary>
        public string CustomerEmail
        {
            get { return this._customer?.Email; }
        }

        /// <summary>
        /// This never returns null. A blank configuration, a missing element or a parse failure all
        /// yield an empty sequence.
        /// </summary>
        private IEnumerable<PrintFileNameMacro> GetFileNameMacrosFromConfig()
        {
            var fileNameMacroEnumObjects = Enumerable.Empty<PrintFileNameMacro>();

            var configurationXml = PrintTemplatesProvider.Instance.PrintTemplatesConfiguration;
            if (!String.IsNullOrWhiteSpace(configurationXml))
            {
                try
                {
                    // Parse throws on malformed XML. The catch below turns that into a logged
                    // warning and an empty macro list.
                    var document = XDocument.Parse(configurationXml.Trim());
                    var configuration = document.Descendants(XName.Get("Configuration")).FirstOrDefault();
                    if (configuration != null)
                    {
                        // PrintoutName and Macros are searched across the whole document, and the
                        // first match in document order is used.
                        var printoutName = document.Descendants(XName.Get("PrintoutName")).FirstOrDefault();
                        if (printoutName != null)
                        {
                            var macros = document.Descendants(XName.Get("Macros")).FirstOrDefault();
                            if (macros != null)
                            {
                                // Type values that are missing, blank or not a PrintFileNameMacro
                                // name are dropped. Matching ignores case. Duplicates are kept in
                                // document order. The query is deferred and runs each time the
                                // sequence is enumerated.
                                fileNameMacroEnumObjects = macros
                                    .Descendants(XName.Get("Macro"))
                                    .Select(element => element.Attribute(XName.Get("Type")))
                                    .Where(attr => attr != null && !String.IsNullOrWhiteSpace(attr.Value) &&
                                                   Enum.TryParse<PrintFileNameMacro>(attr.Value, true, out var macroType))
                                    .Select(attr => Enum.Parse(typeof(PrintFileNameMacro), attr.Value, true))
                                    .Cast<PrintFileNameMacro>();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A configuration failure is only logged, so creating the print file still
                    // succeeds.
                    BusinessLayerStateInternal.Instance.LogWarning("Read print templates configuration failed. Details: " + e);
                }
            }
            return fileNameMacroEnumObjects;
        }
    }
}
