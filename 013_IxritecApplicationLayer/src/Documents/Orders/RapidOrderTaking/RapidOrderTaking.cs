/*
 * Imports an order from a two-sheet Excel workbook into an editable order draft in two phases, and
 * can write the rejected entries back into a report workbook. GetImportExcelResultsAsync reads the
 * header-field sheet and the row sheet. It checks each value against the draft's customers,
 * products, packages and manual discounts, then returns per-field and per-row results plus data
 * ready to apply, leaving the draft as it was. ApplyImportExcelResultsAsync then pushes that data
 * into the draft. SaveExcelImportResult copies an embedded template and fills it with only the
 * invalid entries. Every public entry point first checks the current user's import permission.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.IO;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Products;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Interfaces.IO;
using IFolder = DalleZo.Core.Interfaces.IO.IFolder;

namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    using DiscountType = Ixritec.BusinessLayer.Documents.Orders.DiscountType;
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;
    using OrderProduct = Ixritec.BusinessLayer.Documents.Orders.OrderProduct;

    /// <summary>
    /// Holds only the workbook factory, so one instance can serve several imports; all per-import
    /// state lives in locals of the import methods and is passed between phases through the
    /// returned result objects.
    /// </summary>
    public class RapidOrderTaking
    {
        private const string EmailPattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";

        /// <summary>
        /// On import these sheet names are matched ignoring case. When filling the export template
        /// in SaveExcelImportResult they are matched with exact, case-sensitive Equals.
        /// </summary>
        private const string ImportOrderRowsSheetName = "RapidOrderTaking";
        private const string ImportOrderHeaderSheetName = "RapidOrderTakingHeaders";

        /// <summary>
        /// The report file is named "Upload results.xlsx", or gets a " (n)" counter from
        /// GetFileNameAsync when that name is already taken in the temp folder.
        /// </summary>
        private const string FileNamePrefix = "Upload results";
        private const string ExcelFileExtension = ".xlsx";

        /// <summary>
        /// Row sheet layout: row 1 holds the column captions and data starts at row 2. Columns 1 to
        /// 4 are product id, quantity, unit and discount, and column 5 receives the error text in
        /// the report.
        /// </summary>
        private const int HeaderRowIndex = 1;
        private const int ProductIdColumnIndex = 1;
        private const int QuantityColumnIndex = 2;
        private const int UnitColumnIndex = 3;
        private const int DiscountColumnIndex = 4;
        private const int UploadRowsResultColumnIndex = 5;

        /// <summary>
        /// Header sheet layout: one order field per row from 2 to 13, with the field caption in
        /// column 1 and its value in column 2. In the report, column 3 gets the error text. Row 1
        /// holds the sheet's own captions.
        /// </summary>
        private const int HeaderFieldColumnIndex = 1;
        private const int FieldValueColumnIndex = 2;
        private const int UploadHeadersResultColumnIndex = 3;
        private const int WholesalerRowIndex = 2;
        private const int DeliveryDateRowIndex = 3;
        private const int DeliveryRemarkRowIndex = 4;
        private const int BillToRowIndex = 5;
        private const int ShipToRowIndex = 6;
        private const int PayerRowIndex = 7;
        private const int CustomerPONumberRowIndex = 8;
        private const int TextReservedRowIndex = 9;
        private const int IntegerReservedRowIndex = 10;
        private const int DecimalReservedRowIndex = 11;
        private const int NoteRowIndex = 12;
        private const int NotificationRecipientsRowIndex = 13;

        /// <summary>
        /// Used both to open the uploaded workbook and to open the copied export template before it
        /// is filled.
        /// </summary>
        private readonly IExcelWorkbookFactory _workbookFactory;

        /// <summary>
        /// Internal, so instances are created only from inside this assembly; the factory is stored
        /// as given.
        /// </summary>
        internal RapidOrderTaking(IExcelWorkbookFactory workbookFactory)
        {
            _workbookFactory = workbookFactory;
        }

        /// <summary>
        /// Phase one of the import: parses and checks both sheets against the draft and returns the
        /// outcome without filling the draft. Returns an ExcelInvalidImportResult when the file
        /// cannot be opened as a workbook, or when neither sheet yields a single result (for
        /// example, both sheets missing or their captions rejected). Otherwise returns an
        /// ExcelValidImportResult carrying the captions, the per-entry results and the data that
        /// ApplyImportExcelResultsAsync later uses.
        /// </summary>
        public async Task<ExcelImportResult> GetImportExcelResultsAsync(IFile excelFile, EditableOrderDraft orderDraft, IRapidOrderTakingMessageFormatter messageFormatter)
        {
            // Throws InvalidOperationException before any file is opened if the user lacks the
            // import permission.
            await EnsureThatUserHasPermissionForImportAsync();

            // Default outcome, kept when the workbook cannot be opened or nothing importable is
            // found.
            var excelImportResult = (ExcelImportResult)new ExcelInvalidImportResult();

            // Null when the factory raises OpenExcelFileException, so a broken or non-Excel file
            // ends as the invalid result rather than as an exception.
            var excelWorkbook = await CreateExcelWorkbook(excelFile);
            if (excelWorkbook != null)
            {
                // Materialized once because both sheet lookups below search the same list.
                var worksheets = (await excelWorkbook.GetWorksheetsAsync()).ToList();

                // SingleOrDefault gives null for a missing sheet, which ImportOrderHeadersAsync
                // treats as no header data. Two sheets whose names match ignoring case would make
                // it throw.
                var excelWorksheetForOrderHeaders = worksheets.SingleOrDefault(x => ImportOrderHeaderSheetName.Equals(x.Name, StringComparison.OrdinalIgnoreCase));
                // Headers are imported before rows so that the delivery date read here can be put
                // on the draft while the rows are checked.
                var (orderHeaderHeaders, excelImportHeaderResults, orderHeadersData) = await ImportOrderHeadersAsync(excelWorksheetForOrderHeaders, orderDraft, messageFormatter);

                // The draft's current date is captured so it can be put back after the row pass.
                var deliveryDateFromDraft = await orderDraft.GetDeliveryDateAsync();
                // Only a date that passed the header checks (today or later) is set. With no valid
                // date, the rows are checked against the draft's own date.
                if (orderHeadersData.DeliveryDate != null) await orderDraft.SetDeliveryDateAsync(orderHeadersData.DeliveryDate);

                // Same case-insensitive lookup as for the header sheet; a missing row sheet gives
                // no row results.
                var excelWorksheetForOrderRows = worksheets.SingleOrDefault(x => ImportOrderRowsSheetName.Equals(x.Name, StringComparison.OrdinalIgnoreCase));
                // Row checks query the draft (products, existing items, manual discounts) while it
                // holds the imported delivery date.
                var (orderRowHeaders, excelImportRowResults, orderItemsData) = await ImportOrderRowsAsync(excelWorksheetForOrderRows, orderDraft, messageFormatter);

                // vrátim OrderDraft do pôvodného stavu
                if (orderHeadersData.DeliveryDate != null) await orderDraft.SetDeliveryDateAsync(deliveryDateFromDraft);

                // One result from either sheet is enough, and invalid entries count as well as
                // valid ones. A file whose every row failed therefore still gives a valid result
                // that carries those errors for the report.
                if (excelImportRowResults.Count > 0 || excelImportHeaderResults.Count > 0)
                {
                    excelImportResult = new ExcelValidImportResult(orderRowHeaders, excelImportRowResults, orderItemsData, orderHeaderHeaders, excelImportHeaderResults, orderHeadersData);
                }
            }

            return excelImportResult;
        }

        /// <summary>
        /// Phase two: copies the data gathered by GetImportExcelResultsAsync into the draft. Header
        /// data is applied when at least one header field was valid. Order items are created only
        /// when some row produced item data; failed rows never enter OrderItemsData, so only
        /// accepted rows reach the draft.
        /// </summary>
        public async Task ApplyImportExcelResultsAsync(EditableOrderDraft orderDraft, ExcelValidImportResult importResult)
        {
            await EnsureThatUserHasPermissionForImportAsync();

            // Invalid header fields left their property unset in OrderHeadersData, so only the
            // fields that passed carry values into FillFieldsFromImportAsync.
            if (importResult.HeadersResult.Any(x => x.IsValid) && importResult.OrderHeadersData != null)
            {
                await orderDraft.FillFieldsFromImportAsync(importResult.OrderHeadersData);
            }

            // Row results alone are not enough, because OrderItemsData is empty when every row
            // failed.
            if (importResult.RowsResult.Any() && importResult.OrderItemsData.Any())
            {
                await orderDraft.CreateNewEditableOrderItemsAsync(importResult.OrderItemsData);
            }

            // Raised in every case, even when neither block above applied anything.
            orderDraft.RaiseProductsChangedEvents();
        }

        /// <summary>
        /// Copies the embedded import template into a new file in the session temp folder and
        /// returns that file, for the user to fill in and upload.
        /// </summary>
        public async Task<IFile> GetImportExcelTemplateAsync()
        {
            await EnsureThatUserHasPermissionForImportAsync();

            // The file name carries the time from CurrentDateTime as a UTC file time, so downloads
            // made at different moments get different names in the same folder.
            var importTemplateFile = await ApplicationSessionContext.Instance.TempFolder.CreateFileAsync($"RapidOrderTakingImportTemplate_{CurrentDateTime.Instance.Get().ToFileTimeUtc()}.xlsx", true, CancellationToken.None);

            // Single throws unless exactly one manifest resource name ends with the template name.
            var templateFileName = typeof(RapidOrderTaking).GetTypeInfo().Assembly.GetManifestResourceNames().Single(x => x.EndsWith("RapidOrderTakingImportTemplate.xlsx"));

            using (var templateStream = typeof(RapidOrderTaking).GetTypeInfo().Assembly.GetManifestResourceStream(templateFileName))
            using (var fileToSaveStream = await importTemplateFile.OpenStreamForWriteAsync(CancellationToken.None))
            {
                // Synchronous copy between the two streams. Both streams are disposed by the using
                // blocks before the file is returned, so the caller gets a complete, closed file.
                templateStream.CopyTo(fileToSaveStream);
            }

            return importTemplateFile;
        }

        /// <summary>
        /// Builds the error report. It copies the embedded export template into the temp folder,
        /// writes the captions and each invalid row and header entry into it, and saves it under a
        /// free "Upload results" name. The header sheet is written only when the import read a
        /// header sheet, because OrderHeaderHeaders stays null when that sheet was missing.
        /// </summary>
        public async Task<IFile> SaveExcelImportResult(ExcelValidImportResult excelImportResult, IRapidOrderTakingMessageFormatter rapidOrderTakingMessageFormatter)
        {
            await EnsureThatUserHasPermissionForImportAsync();

            IFolder tempFolder = ApplicationSessionContext.Instance.TempFolder;
            // The template copy goes to a fixed name; the filled workbook is saved separately
            // under the name chosen by GetFileNameAsync.
            IFile fileToSave = await tempFolder.CreateFileAsync("RapidOrderTakingExportTemplate.xlsx", true, CancellationToken.None);

            var templateFileName = typeof(RapidOrderTaking).GetTypeInfo().Assembly.GetManifestResourceNames().Single(x => x.EndsWith("RapidOrderTakingExportTemplate.xlsx"));

            using (var templateStream = typeof(RapidOrderTaking).GetTypeInfo().Assembly.GetManifestResourceStream(templateFileName))
            using (var fileToSaveStream = await fileToSave.OpenStreamForWriteAsync(CancellationToken.None))
            {
                templateStream.CopyTo(fileToSaveStream);
            }

            var newExcelWorkbook = await _workbookFactory.CreateAsync(fileToSave);
            // Single with exact-case Equals: the export template must contain exactly one sheet
            // with the row sheet's name.
            var excelWorksheetForOrderRows = (await newExcelWorkbook.GetWorksheetsAsync()).Single(x => ImportOrderRowsSheetName.Equals(x.Name));
            await SaveExcelRowsImportResultsAsync(excelWorksheetForOrderRows, excelImportResult.OrderRowHeaders, excelImportResult.RowsResult, rapidOrderTakingMessageFormatter);

            // OrderHeaderHeaders is set whenever the upload had a header sheet, even if its
            // captions were rejected; in that case HeadersResult is empty and only the caption row
            // is written.
            if (excelImportResult.OrderHeaderHeaders != null)
            {
                var excelWorksheetForOrderHeaders = (await newExcelWorkbook.GetWorksheetsAsync()).Single(x => ImportOrderHeaderSheetName.Equals(x.Name));
                await SaveExcelHeadersImportResultsAsync(excelWorksheetForOrderHeaders, excelImportResult.OrderHeaderHeaders, excelImportResult.HeadersResult, rapidOrderTakingMessageFormatter);
            }

            // The name is chosen from the .xlsx files already in the temp folder, which by now
            // include the template copy written above.
            var fileName = await GetFileNameAsync(tempFolder);
            return await newExcelWorkbook.Save(tempFolder, fileName);
        }

        /// <summary>
        /// Writes the four captions read from the upload plus the result caption into row 1, then
        /// one line per invalid row starting at row 2. Valid rows are skipped, so report lines are
        /// packed together and do not keep the upload's row numbers. For example, invalid upload
        /// rows 3 and 7 land on report rows 2 and 3.
        /// </summary>
        private async Task SaveExcelRowsImportResultsAsync(IExcelWorksheet excelWorksheet, ExcelImportOrderRowHeaders orderRowHeaders, IEnumerable<ExcelImportRowResult> rowsResult, IRapidOrderTakingMessageFormatter rapidOrderTakingMessageFormatter)
        {
            var cellParser = new CellParser();

            // Incremented before each write, so the first invalid row goes to row 2, directly
            // under the captions.
            var row = HeaderRowIndex;

            await excelWorksheet.WriteStringAsync(row, ProductIdColumnIndex, orderRowHeaders.ProductId);
            await excelWorksheet.WriteStringAsync(row, QuantityColumnIndex, orderRowHeaders.Quantity);
            await excelWorksheet.WriteStringAsync(row, UnitColumnIndex, orderRowHeaders.Unit);
            await excelWorksheet.WriteStringAsync(row, DiscountColumnIndex, orderRowHeaders.Discount);
            await excelWorksheet.WriteStringAsync(row, UploadRowsResultColumnIndex, rapidOrderTakingMessageFormatter.UploadResultHeaderString);

            // Every non-valid row result built by ImportOrderRowsAsync is an
            // ExcelImportInvalidRowResult, so the cast holds for results coming from that method.
            foreach (var rowResult in rowsResult.Where(x => !x.IsValid))
            {
                var excelImportInvalidRowResult = (ExcelImportInvalidRowResult)rowResult;
                row++;

                // A product id that parses is written back as text. A cell that could not be read
                // is copied back as its raw cell value so the user sees what was uploaded.
                if (cellParser.TryParseProductIdCell(excelImportInvalidRowResult.ProductIdentificator, out var productId))
                {
                    await excelWorksheet.WriteStringAsync(row, ProductIdColumnIndex, productId);
                }
                else
                {
                    await excelWorksheet.WriteCellValueAsync(row, ProductIdColumnIndex, excelImportInvalidRowResult.ProductIdentificator);
                }

                // Quantity and unit go back as the original cell values, whatever their parse
                // outcome.
                await excelWorksheet.WriteCellValueAsync(row, QuantityColumnIndex, excelImportInvalidRowResult.Quantity);
                await excelWorksheet.WriteCellValueAsync(row, UnitColumnIndex, excelImportInvalidRowResult.Unit);

                // Discount is null when the upload had no discount caption, which leaves the
                // report column blank for that row.
                if (excelImportInvalidRowResult.Discount != null)
                {
                    // A numeric discount is rewritten with two decimals through
                    // ConvertToTwoDecimalPlacesWithNull; for example, 5 becomes "5.00" under an
                    // en-US culture. Anything that is not numeric is copied back raw.
                    if (cellParser.TryParseDiscountCell(excelImportInvalidRowResult.Discount, out double? discount) && discount.HasValue)
                    {
                        await excelWorksheet.WriteStringAsync(row, DiscountColumnIndex, ConvertToTwoDecimalPlacesWithNull(discount.Value));
                    }
                    else
                    {
                        await excelWorksheet.WriteCellValueAsync(row, DiscountColumnIndex, excelImportInvalidRowResult.Discount);
                    }
                }

                // The message comes from the formatter text chosen at the first failed check in
                // ImportOrderRowsAsync.
                await excelWorksheet.WriteStringAsync(row, UploadRowsResultColumnIndex, excelImportInvalidRowResult.ErrorMessage);
            }
        }

        /// <summary>
        /// Same packing as the row report: captions go into row 1, then one line per invalid header
        /// entry from row 2, with the original field caption and value cells copied back beside the
        /// error text. Header fields left blank produce no result at all, so they never appear
        /// here.
        /// </summary>
        private async Task SaveExcelHeadersImportResultsAsync(IExcelWorksheet excelWorksheet, ExcelImportOrderHeaderHeaders orderHeaderHeaders, IEnumerable<ExcelImportHeaderResult> headersResult, IRapidOrderTakingMessageFormatter rapidOrderTakingMessageFormatter)
        {
            var row = HeaderRowIndex;

            await excelWorksheet.WriteStringAsync(row, HeaderFieldColumnIndex, orderHeaderHeaders.HeaderField);
            await excelWorksheet.WriteStringAsync(row, FieldValueColumnIndex, orderHeaderHeaders.FieldValue);
            await excelWorksheet.WriteStringAsync(row, UploadHeadersResultColumnIndex, rapidOrderTakingMessageFormatter.UploadResultHeaderString);

            foreach (var headerResult in headersResult.Where(x => !x.IsValid))
            {
                // Non-valid header results built by ImportOrderHeadersAsync are always
                // ExcelImportInvalidHeaderResult, which makes this cast hold.
                var excelImportInvalidHeaderResult = (ExcelImportInvalidHeaderResult)headerResult;
                row++;

                await excelWorksheet.WriteCellValueAsync(row, HeaderFieldColumnIndex, excelImportInvalidHeaderResult.HeaderField);
                await excelWorksheet.WriteCellValueAsync(row, FieldValueColumnIndex, excelImportInvalidHeaderResult.FieldValue);
                await excelWorksheet.WriteStringAsync(row, UploadHeadersResultColumnIndex, excelImportInvalidHeaderResult.ErrorMessage);
            }
        }

        /// <summary>
        /// Returns "Upload results.xlsx" if no .xlsx file in the folder has that name. Otherwise
        /// returns the first free "Upload results (n).xlsx", counting up from 1. For example, with
        /// the plain name and "(1)" taken, it returns "Upload results (2).xlsx".
        /// </summary>
        private async Task<string> GetFileNameAsync(IFolder folder)
        {
            var fileName = $"{FileNamePrefix}{ExcelFileExtension}";

            // The listing is filtered by extension and taken once, so the loop compares against a
            // snapshot; a file created while it runs is not seen.
            var filesInFolder = await folder.GetFilesAsync(CancellationToken.None, ExcelFileExtension);

            var counter = 0;
            // Name comparison is ordinal and case-sensitive, so a file differing only in letter
            // case does not count as taken.
            if (filesInFolder.Any(x => fileName.Equals(x.Name)))
            {
                bool fileNameFound = false;
                while (!fileNameFound)
                {
                    counter++;

                    var newFileName = $"{FileNamePrefix} ({counter}){ExcelFileExtension}";

                    // The loop ends because the snapshot is finite: some counter value is always
                    // absent from it.
                    fileNameFound = !filesInFolder.Any(x => newFileName.Equals(x.Name));
                    if (fileNameFound)
                    {
                        fileName = newFileName;
                    }
                }
            }

            return fileName;
        }

        /// <summary>
        /// Returns null only for OpenExcelFileException; any other exception from the factory
        /// reaches the caller of GetImportExcelResultsAsync.
        /// </summary>
        private async Task<IExcelWorkbook> CreateExcelWorkbook(IFile excelFile)
        {
            var workbook = (IExcelWorkbook)null;

            try
            {
                workbook = await _workbookFactory.CreateAsync(excelFile);
            }
            catch (OpenExcelFileException)
            {
            }

            return workbook;
        }

        /// <summary>
        /// Runs a full-text search for the typed id over the draft's available products, then keeps
        /// only an exact Id match, so a search hit whose Id merely contains the text is ignored.
        /// Null tells ImportOrderRowsAsync to fall back to the barcode search.
        /// </summary>
        private async Task<Product> GetProductByIdAsRealId(OrderDraft orderDraft, string productId)
        {
            var filterBuilder = new ProductCollectionFilterBuilder();
            filterBuilder.FilterProductsUsingFulltext(productId);

            Product product = null;

            // Collection loading runs inside CustomTaskScheduler.Schedule. The product is passed
            // out through the captured local, which is read only after the await completes; the
            // other lookup helpers use the same pattern.
            await CustomTaskScheduler.Schedule(() =>
            {
                var productCollection = orderDraft.AvailableProducts;
                productCollection.LoadItems(filterBuilder);

                // Pokud produkt s pozadovanym id neexistuje v AvailableProducts, tak se nenahraje.
                product = productCollection.FirstOrDefault(x => x.Id == productId);
            });

            return product;
        }

        /// <summary>
        /// Loads all packages of the product, reloads the collection filtered to the given unit
        /// name, and returns the first remaining package. Returns null when no package matches the
        /// unit, which the caller reports as unit not found.
        /// </summary>
        private static async Task<ProductPackage> GetPackageForProductByName(Product product, string unit)
        {
            ProductPackage productPackage = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var productPackageCollection = product.GetAllPackages();
                productPackageCollection.LoadItems();
                var productPackageCollectionFilterBuilder = new ProductPackageCollectionFilterBuilder();
                productPackageCollectionFilterBuilder.FilterOnlyProductPackage(unit);
                productPackageCollection.LoadItems(productPackageCollectionFilterBuilder);

                // With several packages left after filtering, index 0 is taken.
                if (productPackageCollection.Any())
                {
                    productPackage = productPackageCollection.GetProductPackageAtIndex(0);
                }
            });

            return productPackage;
        }

        /// <summary>
        /// A product counts as already in the order if the draft has an item for it with a positive
        /// quantity, or if an earlier accepted row of this same upload queued it. Draft items with
        /// quantity 0 do not block the import.
        /// </summary>
        private async Task<bool> DoesOrderAlreadyContainProduct(EditableOrderDraft orderDraft, Product product, List<EditableOrderItemCreatingData> currentlyImportingOrderItems)
        {
            var doesOrderContainProduct = (await orderDraft.GetActualOrderItemsForProductAsync(product)).Any(x => x.Quantity > 0);

            if (!doesOrderContainProduct)
            {
                // Compared on ProductInternalId, so a second row for the same product is caught
                // whether it was found by id or by barcode.
                doesOrderContainProduct = currentlyImportingOrderItems.Any(x => x.Product.ProductInternalId == product.ProductInternalId);
            }

            return doesOrderContainProduct;
        }

        /// <summary>
        /// Queues creation data for one accepted row; nothing touches the draft until
        /// ApplyImportExcelResultsAsync. The caller has already checked that quantity is above
        /// zero, so the default of 0 is not reached from ImportOrderRowsAsync.
        /// </summary>
        private void ImportProductToOrder(Product product, ProductPackage productPackage, int? quantity, CodelistItem type, DiscountDefinition discountDefinition, decimal? discountValue, List<EditableOrderItemCreatingData> orderItemDatas)
        {
            var editableOrderItemCreatingData = new EditableOrderItemCreatingData(
                                                            product,
                                                            type,
                                                            productPackage,
                                                            quantity.GetValueOrDefault(0))
            {
                DiscountDefinition = discountDefinition,
                DiscountValue = discountValue
            };

            orderItemDatas.Add(editableOrderItemCreatingData);
        }

        /// <summary>
        /// Takes the first order item type the draft offers for the product. Every imported row
        /// gets that type, and it is also the type used to look up manual discounts for the row.
        /// </summary>
        private static async Task<CodelistItem> GetFirstOrderRowTypeAsync(EditableOrderDraft orderDraft, Product product)
        {
            CodelistItem type = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var availableOrderItemTypesForProduct = orderDraft.BlOrderDraft.OrderItems.GetAvailableOrderItemTypesForProduct(product);
                availableOrderItemTypesForProduct.LoadItems();
                type = availableOrderItemTypesForProduct.GetCodelistItemAtIndex(0);
            });

            return type;
        }

        /// <summary>
        /// True when the value equals one of the loaded allowed values as a decimal. For example, 5
        /// matches an allowed 5.00, but 5.5 matches neither of the allowed values 5 and 10. Allowed
        /// entries without a value never match.
        /// </summary>
        private static async Task<bool> IsManualDiscountWithRestrictedValuesValidAsync(ManualPercentageDiscountDefinitionWithRestrictedValue manualPercentageDiscountDefinitionWithRestrictedValue, decimal discountValue)
        {
            bool result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                manualPercentageDiscountDefinitionWithRestrictedValue.AllowedValues.LoadItems();
                result = manualPercentageDiscountDefinitionWithRestrictedValue.AllowedValues.Any(x => x.Value.HasValue && x.Value.Value.Equals(discountValue));
            });

            return result;
        }

        /// <summary>
        /// Returns true when the value lies outside MinMaxRange, and the caller treats true as the
        /// limit-exceeded error. With a range of 0 to 20, 25 returns true and 10 returns false.
        /// </summary>
        private static bool IsManualDiscountValueExceededValid(ManualPercentageDiscountDefinition manualPercentageDiscountDefinition, decimal discountValue)
        {
            return !manualPercentageDiscountDefinition.MinMaxRange.IsInRange(discountValue);
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise formats with two decimals and group
        /// separators using the current culture; for example, 1234.5 gives "1,234.50" under an
        /// en-US culture.
        /// </summary>
        private static string ConvertToTwoDecimalPlacesWithNull(double? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            return string.Format("{0:#,0.00}", value.Value);
        }

        /// <summary>
        /// Reads the row sheet from row 2 downward until the first row whose product, quantity and
        /// unit cells are all empty and parse cleanly. It produces one result per row read and
        /// creation data for each accepted row. Checks run in a fixed order and the first failure
        /// sets the row's message: product cell, quantity, unit, product lookup (id, then barcode),
        /// package for the unit, duplicate in order, then discount. A missing sheet gives null
        /// captions and empty lists.
        /// </summary>
        private async Task<Tuple<ExcelImportOrderRowHeaders, List<ExcelImportRowResult>, List<EditableOrderItemCreatingData>>> ImportOrderRowsAsync(IExcelWorksheet orderRowsSheet, EditableOrderDraft orderDraft, IRapidOrderTakingMessageFormatter messageFormatter)
        {
            ExcelImportOrderRowHeaders orderRowHeaders = null;
            var excelImportRowResults = new List<ExcelImportRowResult>();
            var importingOrderItems = new List<EditableOrderItemCreatingData>();

            if (orderRowsSheet != null)
            {
                // The captions are kept even when rows are not read, so the report can repeat them
                // in its first line.
                var productIdColumnHeader = (await orderRowsSheet.ReadCellValueAsync(HeaderRowIndex, ProductIdColumnIndex)).EvaluateAsString();
                var quantityColumnHeader = (await orderRowsSheet.ReadCellValueAsync(HeaderRowIndex, QuantityColumnIndex)).EvaluateAsString();
                var unitColumnHeader = (await orderRowsSheet.ReadCellValueAsync(HeaderRowIndex, UnitColumnIndex)).EvaluateAsString();
                var discountColumnHeader = (await orderRowsSheet.ReadCellValueAsync(HeaderRowIndex, DiscountColumnIndex)).EvaluateAsString();
                orderRowHeaders = new ExcelImportOrderRowHeaders(productIdColumnHeader, quantityColumnHeader, unitColumnHeader, discountColumnHeader);

                // AreAllSet decides whether data rows are read at all; ContainsDiscountColumn
                // below separately decides whether column 4 is read.
                if (orderRowHeaders.AreAllSet())
                {
                    var rowIndex = 2;
                    // Starts true so the first data row is always read.
                    var hadLastRowValues = true;
                    var cellParser = new CellParser();


                    OrderProductCollection productCollection = null;

                    // The draft's product collection is fetched once here for the barcode
                    // fallback, and it is loaded lazily on first use inside the loop.
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        productCollection = orderDraft.BlOrderDraft.AvailableProducts;
                    });
                    bool isDiscountHeaderExist = orderRowHeaders.ContainsDiscountColumn();

                    while (hadLastRowValues)
                    {
                        var productIdCellValue = await orderRowsSheet.ReadCellValueAsync(rowIndex, ProductIdColumnIndex);
                        var isProductIdOk = cellParser.TryParseProductIdCell(productIdCellValue, out var productId);

                        var quantityCellValue = await orderRowsSheet.ReadCellValueAsync(rowIndex, QuantityColumnIndex);
                        var isQuantityOk = cellParser.TryParseQuantityCell(quantityCellValue, out var quantity);

                        var unitCellValue = await orderRowsSheet.ReadCellValueAsync(rowIndex, UnitColumnIndex);
                        var isUnitOk = cellParser.TryParseUnitCell(unitCellValue, out string unit);

                        // Stays null when the sheet has no discount caption; a null cell value
                        // later means the row is handled as having no discount.
                        Ixritec.ApplicationLayer.IO.IExcelCellValue discountCellValue = null;
                        double? discountValue = null;
                        bool containsDiscountSomeValue = false;

                        if (isDiscountHeaderExist)
                        {
                            discountCellValue = await orderRowsSheet.ReadCellValueAsync(rowIndex, DiscountColumnIndex);
                            // Numeric parse. discountValue stays null if the text is not a number,
                            // which is later reported as a wrong discount format.
                            cellParser.TryParseDiscountCell(discountCellValue, out discountValue);
                        }

                        // This second parse, as text, only tells whether the discount cell holds
                        // anything. A non-blank cell makes the discount checks run even when the
                        // numeric parse failed.
                        if (discountCellValue != null && cellParser.TryParseDiscountCell(discountCellValue, out string discount))
                        {
                            containsDiscountSomeValue = !String.IsNullOrWhiteSpace(discount);
                        }

                        // The loop ends at the first row where all three key cells parse as empty.
                        // A discount alone does not keep it going, while a cell that fails to
                        // parse does, so the failure gets reported. Rows below such an empty row
                        // are never read.
                        hadLastRowValues = productId != null || !isProductIdOk || quantity != null || !isQuantityOk || unit != null || !isUnitOk;

                        if (hadLastRowValues)
                        {
                            ExcelImportRowResult excelImportRowResult = null;

                            // The product id is checked first; an unreadable cell and an empty
                            // cell get different messages.
                            if (string.IsNullOrEmpty(productId))
                            {
                                if (!isProductIdOk)
                                {
                                    excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ProductIdReadErrorMessage);
                                }
                                else
                                {
                                    excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ProductEmptyErrorMessage);
                                }
                            }

                            // The ?? keeps any earlier message, so only the first failed check is
                            // reported for a row.
                            if (quantity == null)
                            {
                                if (!isQuantityOk)
                                {
                                    excelImportRowResult = excelImportRowResult ?? new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.QuantityReadErrorMessage);
                                }
                                else
                                {
                                    excelImportRowResult = excelImportRowResult ?? new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.QuantityEmptyErrorMessage);
                                }
                            }
                            else if (quantity.Value <= 0)
                            {
                                // A zero or negative quantity gets the same read-error message as
                                // an unreadable quantity cell.
                                excelImportRowResult = excelImportRowResult ?? new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.QuantityReadErrorMessage);
                            }

                            // Unit text must be non-empty; like the product id, an unreadable cell
                            // and an empty cell get different messages.
                            if (string.IsNullOrEmpty(unit))
                            {
                                if (!isUnitOk)
                                {
                                    excelImportRowResult = excelImportRowResult ?? new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.UnitReadErrorMessage);
                                }
                                else
                                {
                                    excelImportRowResult = excelImportRowResult ?? new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.UnitEmptyErrorMessage);
                                }
                            }

                            // Lookups against the draft run only when all three cells passed, so a
                            // malformed row costs no product queries.
                            if (excelImportRowResult == null)
                            {
                                // Exact Id match first; a null here starts the barcode search.
                                var product = await GetProductByIdAsRealId(orderDraft.BlOrderDraft, productId);
                                if (product == null)
                                {
                                    // Item1 is the product found and Item2 its matching package,
                                    // which may be null; when it is null, the unit is not compared
                                    // here.
                                    Tuple<OrderProduct, ProductPackage> productWithPackageForBarcode = null;

                                    await CustomTaskScheduler.Schedule(() =>
                                    {
                                        // EAN Package Discovery - Search for product by package barcode
                                        if (!productCollection.IsLoaded)
                                        {
                                            productCollection.LoadItems();
                                        }
                                        // The typed id is searched as a barcode among the draft's
                                        // products.
                                        productWithPackageForBarcode = productCollection.GetProductWithPackageForBarcode(productId);
                                    });

                                    if (productWithPackageForBarcode != null)
                                    {
                                        if (productWithPackageForBarcode.Item2 is null)
                                        {
                                            // With no package attached, the product is taken and
                                            // its unit is still checked below by
                                            // GetPackageForProductByName like any other row.
                                            product = productWithPackageForBarcode.Item1;
                                        }
                                        else if (unit.Equals(productWithPackageForBarcode.Item2.Name))
                                        {
                                            // A package barcode is accepted only when the unit
                                            // cell equals that package's Name, compared ordinally
                                            // and case-sensitively. For example, unit "BOX"
                                            // against package "Box" gives the barcode-unit
                                            // mismatch error.
                                            product = productWithPackageForBarcode.Item1;
                                        }
                                        else
                                        {
                                            excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ProductBarcodeDoesNotMatchUnitErrorMessage);
                                        }
                                    }
                                    else
                                    {
                                        // Neither an exact id nor a barcode matched anything the
                                        // draft offers.
                                        excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ProductNotFoundErrorMessage);
                                    }
                                }

                                if (product != null)
                                {
                                    // The unit must name one of the product's packages, otherwise
                                    // the row fails with unit not found.
                                    var productPackage = await GetPackageForProductByName(product, unit);
                                    if (productPackage != null)
                                    {
                                        // Duplicates are rejected, not merged. A product already
                                        // in the draft with positive quantity, or queued by an
                                        // earlier accepted row of this upload, fails here.
                                        if (!await DoesOrderAlreadyContainProduct(orderDraft, product, importingOrderItems))
                                        {

                                            var type = await GetFirstOrderRowTypeAsync(orderDraft, product);

                                            // Discount checks run only when the sheet has a
                                            // discount caption and this row's discount cell is
                                            // non-blank; otherwise the row is accepted without a
                                            // discount.
                                            if (isDiscountHeaderExist && containsDiscountSomeValue)
                                            {
                                                if (discountValue != null)
                                                {
                                                    // Manual discounts offered for this product and the
                                                    // item type chosen above.
                                                    var manualProductRowDiscounts = await orderDraft.GetManualDiscountForProductAndRowTypeAsync(product, type);

                                                    // Only percentage discounts of the absolute or
                                                    // relative manual kind qualify. They are then sorted
                                                    // by Priority ascending, so the first one has the
                                                    // lowest Priority value.
                                                    var validType = manualProductRowDiscounts.Where(x => x.Type == DiscountType.PercentageDiscount && (x.IntType == DiscountIntType.AbsoluteManual || x.IntType == DiscountIntType.RelativeManual)).ToList();
                                                    var validDiscounts = validType.OrderBy(x => x.Priority).ToList();

                                                    if (!validDiscounts.Any())
                                                    {
                                                        // The product and item type offer no qualifying
                                                        // manual percentage discount, so a discount cannot
                                                        // be applied.
                                                        excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.NoManualDiscountErrorMessage);
                                                    }
                                                    else
                                                    {
                                                        var manualDiscountMinPriority = validDiscounts.Min(x => x.Priority);

                                                        var firstManualPercentageDiscount = validDiscounts.FirstOrDefault();

                                                        // More than one candidate sharing the lowest
                                                        // Priority makes the choice ambiguous and fails the
                                                        // row. For example, priorities 1, 1, 3 fail, while
                                                        // 1, 2, 3 pick the priority-1 discount.
                                                        if (validDiscounts.Count(x => x.Priority == manualDiscountMinPriority) > 1)
                                                        {
                                                            excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ManualDiscountsWithSamePriorityErrorMessage);
                                                        }
                                                        else if (firstManualPercentageDiscount.HasSetOfAllowedValues && !await IsManualDiscountWithRestrictedValuesValidAsync((ManualPercentageDiscountDefinitionWithRestrictedValue)firstManualPercentageDiscount, (decimal)discountValue.Value))
                                                        {
                                                            // Reached when the chosen discount has a set of
                                                            // allowed values and the row's value is not one of
                                                            // them.
                                                            excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ManualDiscountValueIsNotAllowedErrorMessage);
                                                        }
                                                        else if (!firstManualPercentageDiscount.HasSetOfAllowedValues && IsManualDiscountValueExceededValid((ManualPercentageDiscountDefinition)firstManualPercentageDiscount, (decimal)discountValue.Value))
                                                        {
                                                            // Reached when the chosen discount has no
                                                            // allowed-value set and the value falls outside its
                                                            // MinMaxRange.
                                                            excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ManualDiscountLimitExceededErrorMessage);
                                                        }
                                                        else
                                                        {
                                                            // The double read from the sheet is converted to
                                                            // decimal and stored together with the chosen
                                                            // definition; for example, a cell of 7.5 becomes
                                                            // discount value 7.5.
                                                            ImportProductToOrder(product, productPackage, quantity, type, firstManualPercentageDiscount, (decimal)discountValue.Value, importingOrderItems);
                                                            excelImportRowResult = new ExcelImportValidRowResult();
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    // The discount cell is non-blank but not numeric,
                                                    // for example "ten".
                                                    excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ManualDiscountIncorrectFormatErrorMessage);
                                                }

                                            }
                                            else
                                            {
                                                // No discount column or a blank discount cell: the
                                                // row is accepted with neither a definition nor a
                                                // value.
                                                ImportProductToOrder(product, productPackage, quantity, type, null, null, importingOrderItems);
                                                excelImportRowResult = new ExcelImportValidRowResult();
                                            }
                                        }
                                        else
                                        {
                                            excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.ProductAlreadyInOrderErrorMessage);
                                        }
                                    }
                                    else
                                    {
                                        excelImportRowResult = new ExcelImportInvalidRowResult(productIdCellValue, quantityCellValue, unitCellValue, discountCellValue, messageFormatter.UnitNotFoundErrorMessage);
                                    }
                                }
                            }

                            // Every row read adds exactly one result, valid or invalid, so the
                            // results line up one-to-one with the rows from 2 down to the stop
                            // row.
                            excelImportRowResults.Add(excelImportRowResult);
                            excelImportRowResult = null;
                        }

                        rowIndex++;

                        // Resets the per-row outputs before the next iteration; productId is
                        // overwritten by the next TryParseProductIdCell call.
                        quantity = null;
                        unit = null;
                        discountCellValue = null;
                        discountValue = null;
                    }
                }
            }

            // Captions are null when the sheet is missing; both lists are empty then, never null.
            return new Tuple<ExcelImportOrderRowHeaders, List<ExcelImportRowResult>, List<EditableOrderItemCreatingData>>(orderRowHeaders, excelImportRowResults, importingOrderItems);
        }

        /// <summary>
        /// Reads fixed rows 2 to 13 of the header sheet, one order field each. It returns the
        /// captions, one result for each field that had a value or failed to read, and the
        /// collected values. A blank value that reads cleanly is skipped with no result, so the
        /// draft keeps its own value for that field. Each field follows the same steps: parse
        /// column 2, report a read error, or check and store the value.
        /// </summary>
        private async Task<Tuple<ExcelImportOrderHeaderHeaders, List<ExcelImportHeaderResult>, EditableOrderHeaderCreatingData>> ImportOrderHeadersAsync(IExcelWorksheet orderHeadersSheet, EditableOrderDraft orderDraft, IRapidOrderTakingMessageFormatter messageFormatter)
        {
            ExcelImportOrderHeaderHeaders orderHeaderHeaders = null;
            var excelImportHeaderResults = new List<ExcelImportHeaderResult>();
            // Created even when the sheet is missing, so GetImportExcelResultsAsync can read its
            // DeliveryDate without a null check.
            var importingOrderHeaderCreatingData = new EditableOrderHeaderCreatingData();

            if (orderHeadersSheet != null)
            {
                var headerFieldHeader = (await orderHeadersSheet.ReadCellValueAsync(HeaderRowIndex, HeaderFieldColumnIndex)).EvaluateAsString();
                var fieldValueHeader = (await orderHeadersSheet.ReadCellValueAsync(HeaderRowIndex, FieldValueColumnIndex)).EvaluateAsString();

                orderHeaderHeaders = new ExcelImportOrderHeaderHeaders(headerFieldHeader, fieldValueHeader);

                // Nothing below runs unless AreAllSet accepts the two captions; the results then
                // stay empty and the data object stays blank.
                if (orderHeaderHeaders.AreAllSet())
                {
                    var cellParser = new CellParser();

                    // fieldValueWholesaler = row 2
                    ExcelImportHeaderResult wholesalerImportResult = null;
                    var wholesalerFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(WholesalerRowIndex, HeaderFieldColumnIndex);
                    var wholesalerValueCellValue = await orderHeadersSheet.ReadCellValueAsync(WholesalerRowIndex, FieldValueColumnIndex);
                    // Wholesaler, bill-to, ship-to and payer values are customer ids resolved
                    // among the partners the draft makes available; an id not found there gives a
                    // not-found error.
                    var isWholesalerOk = cellParser.TryParseCustomerRealIdCell(wholesalerValueCellValue, out var wholesalerId);

                    // Blank after a clean read means the field was left empty and gets no result
                    // at all.
                    if (string.IsNullOrWhiteSpace(wholesalerId))
                    {
                        if (!isWholesalerOk)
                        {
                            wholesalerImportResult = new ExcelImportInvalidHeaderResult(wholesalerFieldCellValue, wholesalerValueCellValue, messageFormatter.WholesalerIdReadErrorMessage);
                        }
                    }
                    else
                    {
                        var orderWholesaler = await GetWholesalerByRealIdAsync(orderDraft, wholesalerId);
                        if (orderWholesaler == null)
                        {
                            wholesalerImportResult = new ExcelImportInvalidHeaderResult(wholesalerFieldCellValue, wholesalerValueCellValue, messageFormatter.WholesalerNotFoundErrorMessage);
                        }
                        else
                        {
                            // A valid result is recorded only for fields that carried a value,
                            // which is what makes ApplyImportExcelResultsAsync apply the headers.
                            wholesalerImportResult = new ExcelImportValidHeaderResult();
                            importingOrderHeaderCreatingData.Wholesaler = orderWholesaler;
                        }
                    }

                    if (wholesalerImportResult != null)
                    {
                        excelImportHeaderResults.Add(wholesalerImportResult);
                    }

                    // fieldValueDeliveryDate = 3
                    ExcelImportHeaderResult deliveryDateImportResult = null;
                    var deliveryDateFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(DeliveryDateRowIndex, HeaderFieldColumnIndex);
                    var deliveryDateValueCellValue = await orderHeadersSheet.ReadCellValueAsync(DeliveryDateRowIndex, FieldValueColumnIndex);
                    // The cell parser reads the date as text first; the exact yyyy-MM-dd check
                    // follows below.
                    var isDeliveryDateOk = cellParser.TryParseDeliveryDateCell(deliveryDateValueCellValue, out var deliveryDate);

                    if (string.IsNullOrWhiteSpace(deliveryDate))
                    {
                        if (!isDeliveryDateOk)
                        {
                            deliveryDateImportResult = new ExcelImportInvalidHeaderResult(deliveryDateFieldCellValue, deliveryDateValueCellValue, messageFormatter.DeliveryDateFormatErrorMessage);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Invariant culture and an exact pattern: "2030-01-15" parses, while
                            // "15.01.2030" throws FormatException, which is caught below and
                            // reported as a format error.
                            var desiredDeliveryDate = DateTime.ParseExact(deliveryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                            // Compared with DateTime.Today, the local machine date: today passes
                            // and yesterday gives the past-date error.
                            if (desiredDeliveryDate.Date < DateTime.Today)
                            {
                                deliveryDateImportResult = new ExcelImportInvalidHeaderResult(deliveryDateFieldCellValue, deliveryDateValueCellValue, messageFormatter.DeliveryDateFromPastErrorMessage);
                            }
                            else
                            {
                                deliveryDateImportResult = new ExcelImportValidHeaderResult();
                                importingOrderHeaderCreatingData.DeliveryDate = desiredDeliveryDate;
                            }
                        }
                        catch (FormatException)
                        {
                            deliveryDateImportResult = new ExcelImportInvalidHeaderResult(deliveryDateFieldCellValue, deliveryDateValueCellValue, messageFormatter.DeliveryDateFormatErrorMessage);
                        }
                    }

                    if (deliveryDateImportResult != null)
                    {
                        excelImportHeaderResults.Add(deliveryDateImportResult);
                    }

                    // fieldValueDeliveryRemark = row 4
                    ExcelImportHeaderResult deliveryRemarkImportResult = null;
                    var deliveryRemarkFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(DeliveryRemarkRowIndex, HeaderFieldColumnIndex);
                    var deliveryRemarkValueCellValue = await orderHeadersSheet.ReadCellValueAsync(DeliveryRemarkRowIndex, FieldValueColumnIndex);
                    // Free-text fields (delivery remark, PO number, reserved text, note) are
                    // stored exactly as read whenever they are non-blank; there is no further
                    // check.
                    var isDeliveryRemarkOk = cellParser.TryParseFullTextCell(deliveryRemarkValueCellValue, out var deliveryRemark);

                    if (string.IsNullOrWhiteSpace(deliveryRemark))
                    {
                        if (!isDeliveryRemarkOk)
                        {
                            deliveryRemarkImportResult = new ExcelImportInvalidHeaderResult(deliveryRemarkFieldCellValue, deliveryRemarkValueCellValue, messageFormatter.DeliveryRemarkReadErrorMessage);
                        }
                    }
                    else
                    {
                        deliveryRemarkImportResult = new ExcelImportValidHeaderResult();
                        importingOrderHeaderCreatingData.DeliveryRemark = deliveryRemark;
                    }

                    if (deliveryRemarkImportResult != null)
                    {
                        excelImportHeaderResults.Add(deliveryRemarkImportResult);
                    }

                    // fieldValueBillTo = row 5
                    ExcelImportHeaderResult billToImportResult = null;
                    var billToFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(BillToRowIndex, HeaderFieldColumnIndex);
                    var billToValueCellValue = await orderHeadersSheet.ReadCellValueAsync(BillToRowIndex, FieldValueColumnIndex);
                    var isBillToOk = cellParser.TryParseCustomerRealIdCell(billToValueCellValue, out var billToId);

                    if (string.IsNullOrWhiteSpace(billToId))
                    {
                        if (!isBillToOk)
                        {
                            billToImportResult = new ExcelImportInvalidHeaderResult(billToFieldCellValue, billToValueCellValue, messageFormatter.BillToIdReadErrorMessage);
                        }
                    }
                    else
                    {
                        // Looked up among the bill-to partners the draft offers for this id.
                        var billToCustomer = await GetBillToByRealIdAsync(orderDraft, billToId);
                        if (billToCustomer == null)
                        {
                            billToImportResult = new ExcelImportInvalidHeaderResult(billToFieldCellValue, billToValueCellValue, messageFormatter.BillToNotFoundErrorMessage);
                        }
                        else
                        {
                            billToImportResult = new ExcelImportValidHeaderResult();
                            importingOrderHeaderCreatingData.BillTo = billToCustomer;
                        }
                    }

                    if (billToImportResult != null)
                    {
                        excelImportHeaderResults.Add(billToImportResult);
                    }

                    // fieldValueShipTo = row 6
                    ExcelImportHeaderResult shipToImportResult = null;
                    var shipToFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(ShipToRowIndex, HeaderFieldColumnIndex);
                    var shipToValueCellValue = await orderHeadersSheet.ReadCellValueAsync(ShipToRowIndex, FieldValueColumnIndex);
                    var isShipToOk = cellParser.TryParseCustomerRealIdCell(shipToValueCellValue, out var shipToId);

                    if (string.IsNullOrWhiteSpace(shipToId))
                    {
                        if (!isShipToOk)
                        {
                            shipToImportResult = new ExcelImportInvalidHeaderResult(shipToFieldCellValue, shipToValueCellValue, messageFormatter.ShipToIdReadErrorMessage);
                        }
                    }
                    else
                    {
                        // Looked up among the ship-to partners the draft offers for this id.
                        var shipToCustomer = await GetShipToByRealIdAsync(orderDraft, shipToId);
                        if (shipToCustomer == null)
                        {
                            shipToImportResult = new ExcelImportInvalidHeaderResult(shipToFieldCellValue, shipToValueCellValue, messageFormatter.ShipToNotFoundErrorMessage);
                        }
                        else
                        {
                            shipToImportResult = new ExcelImportValidHeaderResult();
                            importingOrderHeaderCreatingData.ShipTo = shipToCustomer;
                        }
                    }

                    if (shipToImportResult != null)
                    {
                        excelImportHeaderResults.Add(shipToImportResult);
                    }

                    // fieldValuePayer = row 7
                    ExcelImportHeaderResult payerImportResult = null;
                    var payerFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(PayerRowIndex, HeaderFieldColumnIndex);
                    var payerValueCellValue = await orderHeadersSheet.ReadCellValueAsync(PayerRowIndex, FieldValueColumnIndex);
                    var isPayerOk = cellParser.TryParseCustomerRealIdCell(payerValueCellValue, out var payerId);

                    if (string.IsNullOrWhiteSpace(payerId))
                    {
                        if (!isPayerOk)
                        {
                            payerImportResult = new ExcelImportInvalidHeaderResult(payerFieldCellValue, payerValueCellValue, messageFormatter.PayerIdReadErrorMessage);
                        }
                    }
                    else
                    {
                        // Looked up among the payer partners the draft offers for this id.
                        var payerCustomer = await GetPayerByRealIdAsync(orderDraft, payerId);
                        if (payerCustomer == null)
                        {
                            payerImportResult = new ExcelImportInvalidHeaderResult(payerFieldCellValue, payerValueCellValue, messageFormatter.PayerNotFoundErrorMessage);
                        }
                        else
                        {
                            payerImportResult = new ExcelImportValidHeaderResult();
                            importingOrderHeaderCreatingData.Payer = payerCustomer;
                        }
                    }

                    if (payerImportResult != null)
                    {
                        excelImportHeaderResults.Add(payerImportResult);
                    }

                    // fieldValueCustomerPONumber = row 8
                    ExcelImportHeaderResult customerPONumberImportResult = null;
                    var customerPONumberFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(CustomerPONumberRowIndex, HeaderFieldColumnIndex);
                    var customerPONumberValueCellValue = await orderHeadersSheet.ReadCellValueAsync(CustomerPONumberRowIndex, FieldValueColumnIndex);
                    var isCustomerPONumberOk = cellParser.TryParseFullTextCell(customerPONumberValueCellValue, out var customerPONumber);

                    if (string.IsNullOrWhiteSpace(customerPONumber))
                    {
                        if (!isCustomerPONumberOk)
                        {
                            customerPONumberImportResult = new ExcelImportInvalidHeaderResult(customerPONumberFieldCellValue, customerPONumberValueCellValue, messageFormatter.CustomerPONumberReadErrorMessage);
                        }
                    }
                    else
                    {
                        customerPONumberImportResult = new ExcelImportValidHeaderResult();
                        importingOrderHeaderCreatingData.CustomerPONumber = customerPONumber;
                    }

                    if (customerPONumberImportResult != null)
                    {
                        excelImportHeaderResults.Add(customerPONumberImportResult);
                    }

                    // fieldValueTextReserved = row 9
                    ExcelImportHeaderResult textReservedImportResult = null;
                    var textReservedFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(TextReservedRowIndex, HeaderFieldColumnIndex);
                    var textReservedValueCellValue = await orderHeadersSheet.ReadCellValueAsync(TextReservedRowIndex, FieldValueColumnIndex);
                    var isTextReservedOk = cellParser.TryParseFullTextCell(textReservedValueCellValue, out var textReserved);

                    if (string.IsNullOrWhiteSpace(textReserved))
                    {
                        if (!isTextReservedOk)
                        {
                            textReservedImportResult = new ExcelImportInvalidHeaderResult(textReservedFieldCellValue, textReservedValueCellValue, messageFormatter.TextReservedReadErrorMessage);
                        }
                    }
                    else
                    {
                        textReservedImportResult = new ExcelImportValidHeaderResult();
                        importingOrderHeaderCreatingData.TextReserved = textReserved;
                    }

                    if (textReservedImportResult != null)
                    {
                        excelImportHeaderResults.Add(textReservedImportResult);
                    }

                    // fieldValueIntegerReserved = row 10
                    ExcelImportHeaderResult integerReservedImportResult = null;
                    var integerReservedFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(IntegerReservedRowIndex, HeaderFieldColumnIndex);
                    var integerReservedValueCellValue = await orderHeadersSheet.ReadCellValueAsync(IntegerReservedRowIndex, FieldValueColumnIndex);
                    // The integer and decimal fields test for null rather than blank text, so any
                    // parsed number, zero included, is stored.
                    var isIntegerReservedOk = cellParser.TryParseIntegerCell(integerReservedValueCellValue, out var integerReserved);

                    if (integerReserved == null)
                    {
                        if (!isIntegerReservedOk)
                        {
                            integerReservedImportResult = new ExcelImportInvalidHeaderResult(integerReservedFieldCellValue, integerReservedValueCellValue, messageFormatter.IntegerReservedReadErrorMessage);
                        }
                    }
                    else
                    {
                        integerReservedImportResult = new ExcelImportValidHeaderResult();
                        importingOrderHeaderCreatingData.IntegerReserved = integerReserved;
                    }

                    if (integerReservedImportResult != null)
                    {
                        excelImportHeaderResults.Add(integerReservedImportResult);
                    }

                    // fieldValueDecimalReserved = row 11
                    ExcelImportHeaderResult decimalReservedImportResult = null;
                    var decimalReservedFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(DecimalReservedRowIndex, HeaderFieldColumnIndex);
                    var decimalReservedValueCellValue = await orderHeadersSheet.ReadCellValueAsync(DecimalReservedRowIndex, FieldValueColumnIndex);
                    var isDecimalReservedOk = cellParser.TryParseDecimalCell(decimalReservedValueCellValue, out var decimalReserved);

                    if (decimalReserved == null)
                    {
                        if (!isDecimalReservedOk)
                        {
                            decimalReservedImportResult = new ExcelImportInvalidHeaderResult(decimalReservedFieldCellValue, decimalReservedValueCellValue, messageFormatter.DecimalReservedReadErrorMessage);
                        }
                    }
                    else
                    {
                        decimalReservedImportResult = new ExcelImportValidHeaderResult();
                        importingOrderHeaderCreatingData.DecimalReserved = decimalReserved;
                    }

                    if (decimalReservedImportResult != null)
                    {
                        excelImportHeaderResults.Add(decimalReservedImportResult);
                    }

                    // fieldValueNote = row 12
                    ExcelImportHeaderResult noteImportResult = null;
                    var noteFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(NoteRowIndex, HeaderFieldColumnIndex);
                    var noteValueCellValue = await orderHeadersSheet.ReadCellValueAsync(NoteRowIndex, FieldValueColumnIndex);
                    var isNoteOk = cellParser.TryParseFullTextCell(noteValueCellValue, out var note);

                    if (string.IsNullOrWhiteSpace(note))
                    {
                        if (!isNoteOk)
                        {
                            noteImportResult = new ExcelImportInvalidHeaderResult(noteFieldCellValue, noteValueCellValue, messageFormatter.NoteReadErrorMessage);
                        }
                    }
                    else
                    {
                        noteImportResult = new ExcelImportValidHeaderResult();
                        importingOrderHeaderCreatingData.Note = note;
                    }

                    if (noteImportResult != null)
                    {
                        excelImportHeaderResults.Add(noteImportResult);
                    }

                    // fieldValueNotificationRecipients = row 13
                    ExcelImportHeaderResult notificationRecipientsImportResult = null;
                    var notificationRecipientsFieldCellValue = await orderHeadersSheet.ReadCellValueAsync(NotificationRecipientsRowIndex, HeaderFieldColumnIndex);
                    var notificationRecipientsValueCellValue = await orderHeadersSheet.ReadCellValueAsync(NotificationRecipientsRowIndex, FieldValueColumnIndex);
                    // Read as free text and then split into addresses by GetEmails.
                    var isNotificationRecipientsOk = cellParser.TryParseFullTextCell(notificationRecipientsValueCellValue, out var notificationRecipients);

                    // Tested against null, not blank. A whitespace-only value goes on to
                    // GetEmails, which returns null for it, so it is reported as a format error
                    // instead of being skipped.
                    if (notificationRecipients == null)
                    {
                        if (!isNotificationRecipientsOk)
                        {
                            notificationRecipientsImportResult = new ExcelImportInvalidHeaderResult(notificationRecipientsFieldCellValue, notificationRecipientsValueCellValue, messageFormatter.NotificationRecipientsFormatErrorMessage);
                        }
                    }
                    else
                    {
                        // Null when any address fails the pattern, so the whole field is rejected
                        // rather than just the bad address.
                        var emails = GetEmails(notificationRecipients);
                        if (emails == null || !emails.Any())
                        {
                            notificationRecipientsImportResult = new ExcelImportInvalidHeaderResult(notificationRecipientsFieldCellValue, notificationRecipientsValueCellValue, messageFormatter.NotificationRecipientsFormatErrorMessage);
                        }
                        else
                        {
                            notificationRecipientsImportResult = new ExcelImportValidHeaderResult();
                            importingOrderHeaderCreatingData.NotificationRecipients = emails;
                        }
                    }

                    if (notificationRecipientsImportResult != null)
                    {
                        excelImportHeaderResults.Add(notificationRecipientsImportResult);
                    }
                }
            }

            return new Tuple<ExcelImportOrderHeaderHeaders, List<ExcelImportHeaderResult>, EditableOrderHeaderCreatingData>(orderHeaderHeaders, excelImportHeaderResults, importingOrderHeaderCreatingData);
        }

        /// <summary>
        /// Asks the draft for the wholesalers available for the id, then picks the customer with
        /// that id. A miss returns null through ?., which the caller reports as not found. The
        /// three partner lookups below follow the same two steps.
        /// </summary>
        private async Task<Customer> GetWholesalerByRealIdAsync(EditableOrderDraft orderDraft, string customerId)
        {
            var availableWholesalers = await orderDraft.GetAvailableAllWholesalersAsync(customerId);

            return (await availableWholesalers.GetCustomerAsync(customerId))?.BlCustomer;
        }

        private async Task<Customer> GetBillToByRealIdAsync(EditableOrderDraft orderDraft, string customerId)
        {
            var billToPartners = await orderDraft.GetAvailableBillToPartnersAsync(customerId);

            return (await billToPartners.GetCustomerAsync(customerId))?.BlCustomer;
        }

        private async Task<Customer> GetShipToByRealIdAsync(EditableOrderDraft orderDraft, string customerId)
        {
            var shipToPartners = await orderDraft.GetAvailableShipToPartnersAsync(customerId);

            return (await shipToPartners.GetCustomerAsync(customerId))?.BlCustomer;
        }

        private async Task<Customer> GetPayerByRealIdAsync(EditableOrderDraft orderDraft, string customerId)
        {
            var payerPartners = await orderDraft.GetAvailablePayerPartnersAsync(customerId);

            return (await payerPartners.GetCustomerAsync(customerId))?.BlCustomer;
        }

        private List<string> GetEmails(string rawString)
        {
            bool hadInvalidEmail = false;
            List<string> emails = null;

            if (!String.IsNullOrWhiteSpace(rawString))
            {
                var emailsAsArrayOfStrings = rawString.Split(',');
                var emailsAsList = new List<string>();

                foreach (var emailOrg in emailsAsArrayOfStrings)
                {
                    var email = emailOrg.Trim();

                    if (IsValidEmail(email))
                    {
                        if (!emailsAsList.Contains(email))
                        {
                            emailsAsList.Add(email);
                        }
                    }
                    else
                    {
                        hadInvalidEmail = true;
                        // Stops at the first invalid part; the addresses gathered so far are
                        // discarded.
                        break;
                    }
                }

                // A non-empty list is returned only when every part was valid; blank input leaves
                // it null.
                if (!hadInvalidEmail)
                {
                    emails = emailsAsList;
                }
            }

            return emails;
        }

        /// <summary>
        /// Builds a new case-insensitive Regex from EmailPattern on every call and tests the whole
        /// trimmed string against it.
        /// </summary>
        private bool IsValidEmail(string value)
        {
            Regex regex = new Regex(EmailPattern, RegexOptions.IgnoreCase);
            return regex.IsMatch(value);
        }

        /// <summary>
        /// Shared guard for all four public methods: throws InvalidOperationException when the
        /// current user lacks the import-from-Excel permission, before any work is done.
        /// </summary>
        private async Task EnsureThatUserHasPermissionForImportAsync()
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToImportOrderFromExcelAsync())
            {
                throw new InvalidOperationException("Import order from excel is not allowed.");
            }
        }
    }
}
