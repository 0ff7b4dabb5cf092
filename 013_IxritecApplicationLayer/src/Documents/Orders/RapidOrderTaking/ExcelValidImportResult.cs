using System.Collections.Generic;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// The rows and header fields read from the import workbook, with one result per present row
    /// or field and the data taken from the valid ones.
    /// </summary>
    public class ExcelValidImportResult : ExcelImportResult
    {
        internal ExcelValidImportResult(ExcelImportOrderRowHeaders orderRowHeaders, List<ExcelImportRowResult> rowsResult, List<EditableOrderItemCreatingData> orderItemsData, ExcelImportOrderHeaderHeaders orderHeaderHeaders, List<ExcelImportHeaderResult> headersResult, EditableOrderHeaderCreatingData orderHeadersData)
        {
            OrderRowHeaders = orderRowHeaders;
            RowsResult = rowsResult;
            OrderItemsData = orderItemsData;
            OrderHeaderHeaders = orderHeaderHeaders;
            HeadersResult = headersResult;
            OrderHeadersData = orderHeadersData;
        }

        /// <summary>
        /// Null when the rows sheet was missing.
        /// </summary>
        public ExcelImportOrderRowHeaders OrderRowHeaders { get; }

        public List<ExcelImportRowResult> RowsResult { get; }

        internal List<EditableOrderItemCreatingData> OrderItemsData { get; }

        /// <summary>
        /// Null when the header sheet was missing.
        /// </summary>
        public ExcelImportOrderHeaderHeaders OrderHeaderHeaders { get; }

        public List<ExcelImportHeaderResult> HeadersResult { get; }

        internal EditableOrderHeaderCreatingData OrderHeadersData { get; }
    }
}
