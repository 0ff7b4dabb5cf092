using System.Collections.Generic;
using Ixritec.ApplicationLayer.PrintTemplates;

namespace Ixritec.ApplicationLayer.Infrastructure.Printing
{
    /// <summary>
    /// Interface for building up prints for customer-to-order relation from a standard template file, customer attributes (customer source data) and order attributes (order source data)
    /// </summary>
    public interface IPrintEngine
    {
        /// <summary>
        /// Builds header and footer texts according to the template, fills table region rows accroding to the print template file table, customer source data and order source data
        /// </summary>
        /// <param name="connectionString">Print connection string to mobile database</param>
        /// <param name="printTemplate">Required print template to process</param>
        /// <param name="printEngineExportType">Print export type to generate</param> 
        /// <param name="parameters">General parameters, all fields of print templates</param>
        /// <returns>Print as byte array</returns>
        byte[] Print(string connectionString, PrintTemplate printTemplate, PrintEngineExportType printEngineExportType, IEnumerable<PrintEngineParameter> parameters);
    }
}
