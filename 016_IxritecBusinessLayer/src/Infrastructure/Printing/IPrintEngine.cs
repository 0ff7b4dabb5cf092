/*
 * Declares the contract for rendering a print template into bytes in one of three export formats,
 * and names the macros a print file name can be built from.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.PrintTemplates;

namespace Ixritec.BusinessLayer.Infrastructure.Printing
{
    public interface IPrintEngine
    {
        /// <summary>
        /// Returns the rendered output as a byte array; params on an IEnumerable lets callers
        /// either list parameters inline or pass an existing sequence.
        /// </summary>
        byte[] Print(PrintTemplate printTemplate, PrintEngineExportType printEngineExportType, params IEnumerable<PrintEngineParameter> parameters);
    }

    public enum PrintEngineExportType
    {
        Jpeg,
        Pdf,
        Html
    }

    /// <summary>
    /// Placeholders naming the date, time, template and customer fields that can go into a print
    /// file name.
    /// </summary>
    public enum PrintFileNameMacro
    {
        Date,
        Time,
        PrintTemplateType,
        PrintTemplateName,
        PrintTemplateID,
        CustomerID,
        CustomerName1,
        CustomerName2,
        CustomerName3,
        CustomerName4,
        CustomerAddress1,
        CustomerAddress2,
        CustomerCity,
        CustomerZIP,
        CustomerState,
        CustomerDistrict,
        CustomerCountry,
        CustomerEmail
    }
}
