/*
 * Renders a stored print template to PDF bytes. Print accepts only the Pdf export type.
 * PrepareFile runs the template bytes as a FlexCel report against a SQLite connection. That report
 * receives the caller's SQL parameters, a folder-path value and the custom user functions, and
 * PrepareFile then reopens the generated workbook as an XlsFile. MakePDF exports that workbook.
 * The CanImageResize function comes in through the constructor. The other functions and the folder
 * path are taken from ApplicationSessionContext.Instance on every run.
 */
using FlexCel.Core;
using FlexCel.Report;
using FlexCel.Render;
using FlexCel.XlsAdapter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using DalleZo.Core.Implementations.SQLitePrinting;

namespace Ixritec.ApplicationLayer.Core.FlexCelPrinting
{
    public class FlexCelPrintEngine : IPrintEngine
    {
        /// <summary>
        /// Injected once and registered under CanImageResize for every report this engine runs, so
        /// the same instance serves all Print calls.
        /// </summary>
        private readonly TFlexCelUserFunction _flexcelCanImageResizeUserFunctionn;
        private const string FilesRepositoryPath = "FilesRepositoryPath";
        /// <summary>
        /// Templates call the user functions by these exact strings, so renaming a constant breaks
        /// templates that use the old name.
        /// </summary>
        private const string CanImageResizeFunctionName = "CanImageResize";
        private const string ImageFunctionName = "GetFile";
        private const string GetBarcodeFunctionName = "GetBarcode";
        private const string ExecuteJavaScriptFunctionName = "ExecuteJavaScript";
        private const string NumberToTextFunctionName = "NumberToText";

        public FlexCelPrintEngine(TFlexCelUserFunction flexcelCanImageResizeUserFunction)
        {
            _flexcelCanImageResizeUserFunctionn = flexcelCanImageResizeUserFunction;
        }

        public byte[] Print(
            string connectionString,
            PrintTemplates.PrintTemplate printTemplate,
            PrintEngineExportType printEngineExportType,
            IEnumerable<PrintEngineParameter> parameters)
        {
            byte[] result;
            // Pdf is the only handled export type; any other value throws NotSupportedException
            // before the template is touched.
            if (printEngineExportType == PrintEngineExportType.Pdf)
            {
                var xls = PrepareFile(connectionString, printTemplate, parameters);
                result = MakePDF(xls);
            }
            else
            {
                throw new NotSupportedException();
            }

            return result;
        }

        private XlsFile PrepareFile(
            string connectionString, 
            PrintTemplates.PrintTemplate printTemplate,
            IEnumerable<PrintEngineParameter> parameters)
        {
            // The template workbook is read straight from the PrintTemplate's Content bytes.
            Stream fileStream = new MemoryStream(printTemplate.Content);

            // The report writes its generated workbook into this stream, which is read back after
            // the report is disposed.
            Stream tempMemoryStream = new MemoryStream();
            try
            {
                using (FlexCelReport report = new FlexCelReport(true))
                {
                    // Turns off FlexCel's checking of the SQL written in the template, so template
                    // queries are not validated by FlexCel before running.
                    report.DisableSQLValidation = true;
                    IDbDataAdapter adapter = new SqliteDataAdapter(string.Empty, connectionString);
                    // Template data sources refer to this connection by the name db. The invariant
                    // culture is used for values read through it.
                    report.AddConnection("db", adapter, CultureInfo.InvariantCulture);

                    foreach (var param in parameters)
                    {
                        // Each caller parameter is registered under the same name both as the
                        // report parameter and as the SqliteParameter.
                        report.AddSqlParameter(param.Name, new SqliteParameter(param.Name, param.Value));
                    }

                    // Values and functions must be registered before Run, because Run evaluates
                    // the template's expressions.
                    SetDefaultParameters(report);
                    SetDefaultUserFunctions(report);
                    report.Run(fileStream, tempMemoryStream);
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }

            var xls = new XlsFile(true);
            // Run leaves the stream positioned at its end, so it is rewound here or Open would
            // find nothing to read.
            tempMemoryStream.Position = 0;
            xls.Open(tempMemoryStream);

            return xls;
        }

        private byte[] MakePDF(XlsFile xls)
        {
            // A null workbook yields an empty array rather than null.
            var pdfContent = new byte[0];
            if (xls != null)
            {
                try
                {
                    using (FlexCelPdfExport pdf = new FlexCelPdfExport(xls, true))
                    {
                        pdf.FontMapping = FlexCel.Pdf.TFontMapping.ReplaceAllFonts;
                        var memoryStream = new MemoryStream();
                        pdf.Export(memoryStream);

                        pdfContent = memoryStream.ToArray();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return pdfContent;
        }

        private byte[] MakeImage(XlsFile xls)
        {
            var pdfContent = new byte[0];
            if (xls != null)
            {
                try
                {
                    using (FlexCelImgExport imgExport = new FlexCelImgExport(xls, true))
                    {
                        var memoryStream = new MemoryStream();

                        pdfContent = memoryStream.ToArray();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return pdfContent;
        }


        private void SetDefaultParameters(FlexCelReport report)
        {
            // Exposes the images-and-documents folder path to templates under the
            // FilesRepositoryPath name, for use in expressions such as arguments to GetFile.
            report.SetValue(FilesRepositoryPath, ApplicationSessionContext.Instance.ImagesAndDocumentsFolder.Path);
        }

        private void SetDefaultUserFunctions(FlexCelReport report)
        {
            // The file and barcode functions get fresh instances per report, bound to the session
            // logger. CanImageResize reuses the injected instance.
            report.SetUserFunction(ImageFunctionName, new FlexcelFileUserFunction(ApplicationSessionContext.Instance.Logger));
            report.SetUserFunction(CanImageResizeFunctionName, _flexcelCanImageResizeUserFunctionn);
            report.SetUserFunction(GetBarcodeFunctionName, new FlexcelBarcodeUserFunction(ApplicationSessionContext.Instance.Logger));
            report.SetUserFunction(ExecuteJavaScriptFunctionName, new FlexcelExecuteJavaScriptUserFunction());
            report.SetUserFunction(NumberToTextFunctionName, new FlexcelTranslateNumberUserFunction());
        }
    }
}
