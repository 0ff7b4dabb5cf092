/*
 * Copies a business-layer printout's bytes and export type into an application-layer object whose
 * properties callers can read but not set.
 */
namespace Ixritec.ApplicationLayer.Infrastructure.Printing
{
    /// <summary>
    /// Generated document (printout) of the business layer.
    /// </summary>
    public class PrintFile
    {
        internal PrintFile(BusinessLayer.Infrastructure.Printing.PrintFile printFile)
        {
            Data = printFile.Data;
            // The cast carries over the numeric value of the business-layer export type.
            PrintEngineExportType = (PrintEngineExportType)printFile.PrintEngineExportType;
        }

        public byte[] Data { get; private set; }

        public PrintEngineExportType PrintEngineExportType { get; private set; }
    }
}
