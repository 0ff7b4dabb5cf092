/*
 * Runs as an exported Android foreground service that turns Excel templates into label prints or
 * PDFs when asked by start intents. Each intent is handled off the main thread and dispatched by
 * its action. A cold start renders a bundled template against an in-memory database. The report,
 * Intermec, Zebra and PDF actions build a FlexCel report from a SQLite database, or load a
 * pre-generated one, and pass it to an XlsPrinter or the PDF exporter. Results go back to the
 * caller through PrintBroadcastAction, not through return values. Zebra printing keeps one
 * Bluetooth connection open between jobs; a semaphore guards it, and an idle timer, a Bluetooth
 * state change or service destruction closes it.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Content.Res;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using ExcelToIntermecPrintEngine.Core.Print;
using ExcelToIntermecPrintEngine.Intermec;
using ExcelToIntermecPrintEngine.ZPL;
using FlexCel.Core;
using FlexCel.Pdf;
using FlexCel.Report;
using FlexCel.Render;
using FlexCel.XlsAdapter;
using IntermecPrintingApp.Utils;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.SQLitePrinting;
using DalleZo.Core.Implementations.Logging;
using Android.Bluetooth;
using IntermecPrintingApp.Broadcast;
using IntermecPrintingApp.Bluetooth;
using IntermecPrintingApp.Flexcel;
using ExcelMetrics = IntermecPrintingApp.Utils.ExcelMetrics;
using System.Threading.Tasks;
using System.Timers;

namespace IntermecPrintingApp
{

    [Service(ForegroundServiceType = ForegroundService.TypeDataSync, Exported = true, Name = "com.ixritec.printing.PrintService")]
    public class PrintService : Service
    {
        /// <summary>
        /// Name of the private shared-preferences file that carries the notification description
        /// from a cold start to later foreground starts.
        /// </summary>
        private const string PrintServiceForegroundData = "PrintServiceForegroundData";
        private const string ServiceName = "Printing";
        /// <summary>
        /// Passed into the report as a named value so the template can build file paths from the
        /// repository folder given in the intent.
        /// </summary>
        private const string FilesRepositoryParameterName = "FilesRepositoryPath";
        /// <summary>
        /// These names are the user functions the template can call; PrepareFile registers each one
        /// with its handler.
        /// </summary>
        private const string ImageFunctionName = "GetFile";
        private const string BarcodeFunctionName = "GetBarcode";
        private const string JavaScriptFunctionName = "ExecuteJavaScript";
        private const string TranslateNumberFunctionName = "NumberToText";
        private const string CanImageResizeFunctionName = "CanImageResize";
        /// <summary>
        /// Sends the state of each action back to the caller; it is created once in the constructor
        /// and used from every thread that handles work.
        /// </summary>
        private readonly PrintBroadcastAction _printBroadcastAction;
        private BluetoothAdapter bluetoothAdapter;
        private AndroidLogger logger;
        /// <summary>
        /// Holds only the most recent Intermec device; Print disposes the previous one before it
        /// creates a new one, and OnDestroy disposes the last one.
        /// </summary>
        private IntermecBluetoothDevice _intermecBluetoothDevice;
        private ZebraBluetoothDevice _zebraBluetoothDevice;
        /// <summary>
        /// Tracks the single Zebra connection as Closed, Opened or Closing. It is read and written
        /// only while _zebraLock is held, so a print and a close never interleave.
        /// </summary>
        private ZebraBluetoothConnectionStatus _zebraBluetoothConnectionStatus;
        /// <summary>
        /// One-shot idle timer for the Zebra connection. Each Zebra print restarts it, so the
        /// connection stays open until 120000 ms (two minutes) pass without a new job.
        /// </summary>
        private System.Timers.Timer _zebraBluetoothConectionLifeTimer;
        /// <summary>
        /// Holds at most one Zebra job that waits for a connection to a different printer to close.
        /// A newer waiting job overwrites an older one that has not run yet.
        /// </summary>
        private ZebraPrintingParameters _zebraPrintingParametersQueue;
        private BluetoothDiscoverBroadcastReceiver _bluetoothDiscoverBroadcastReceiver;
        /// <summary>
        /// Binary semaphore that serializes Zebra printing and closing. PrintZpl holds it across
        /// its awaits, so a close request waits until a running Zebra print has finished.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _zebraLock = new System.Threading.SemaphoreSlim(1, 1);

        public PrintService()
        {
            _printBroadcastAction = new PrintBroadcastAction(this);
        }
        /// <summary>
        /// Sets up state that lives for the whole service: the logger, the Zebra idle timer and a
        /// receiver that closes the Zebra connection whenever the Bluetooth adapter changes state.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            // Unhandled exceptions from any thread are only logged here; nothing is recovered.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            this.bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            AndroidServicesEnvironment androidServicesEnvironment = new AndroidServicesEnvironment(ServiceName, LogLevel.Debug);
            this.logger = androidServicesEnvironment.GetLogger(null);
            _zebraBluetoothConectionLifeTimer = new System.Timers.Timer(120000);
            // With AutoReset off, the Elapsed handler fires once per Start call and not
            // repeatedly.
            _zebraBluetoothConectionLifeTimer.AutoReset = false;
            _zebraBluetoothConectionLifeTimer.Elapsed += this.HandleOnIntervalElapsed;
            _zebraBluetoothConnectionStatus = ZebraBluetoothConnectionStatus.Closed;
            _bluetoothDiscoverBroadcastReceiver = new BluetoothDiscoverBroadcastReceiver(this.CloseZebraBluetoothConnectionAfterBluetoothStatusChanged);
            this.RegisterReceiver(_bluetoothDiscoverBroadcastReceiver, new IntentFilter(BluetoothAdapter.ActionStateChanged));
            logger.LogNotice("+OnCreate");
        }

        /// <summary>
        /// Returns at once and runs the real work on a thread-pool thread, so report generation and
        /// Bluetooth I/O never block the main thread that delivers service callbacks.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            LocalizationPreferences.PreventLinkerFromStrippingCommonLocalizationReferences();
            logger.LogNotice("+OnStartCommand");
            Task.Run(() =>
            {
                this.Start(intent);
            });
            logger.LogNotice("-OnStartCommand");
            // NotSticky means Android will not recreate the service with a null intent after
            // killing it, so Start can read intent.Action directly.
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Returns null, so the service cannot be bound; clients reach it only through start
        /// intents.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Releases both printer connections and the logger. The Zebra close runs under the lock
        /// with onDestroy set to true, so it waits for a running Zebra print and never starts a
        /// queued job.
        /// </summary>
        public override void OnDestroy()
        {
            logger.LogNotice("OnDestroy");

            if (_intermecBluetoothDevice != null)
            {
                _intermecBluetoothDevice.Dispose();
            }

            this.CloseZebraBluetoothConnectionLocked(true);
            _zebraBluetoothConectionLifeTimer.Stop();
            _zebraBluetoothConectionLifeTimer.Elapsed -= HandleOnIntervalElapsed;

            if (logger != null)
            {
                logger.Dispose();
            }
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            this.logger.LogNotice("Unhandled exception handled - Exception: " + unhandledExceptionEventArgs.ExceptionObject);
        }

        /// <summary>
        /// Dispatches one start intent by its action string. Any exception thrown synchronously is
        /// logged and broadcast as state_error_other for that action, and unknown actions are only
        /// logged.
        /// </summary>
        private void Start(Intent intent)
        {
            this.logger.LogNotice("+Start");

            try
            {
                switch (intent.Action)
                {
                    case "action_print_cold_start":
                        this.ColdStart(intent);
                        break;
                    case "action_stop_print_service":
                        this.StopForegroundService();
                        break;
                    case "action_generate_xls_report":
                    case "action_print_to_printer":
                    case "action_print_to_zebra_printer":
                    case "action_print_to_pdf":
                        this.logger.LogNotice("Intent action: {0}", intent.Action);
                        this.StartPrint(intent);
                        break;
                    default:
                        this.logger.LogNotice("Intent action: UNKNOWN - "+ intent.Action);
                        break;
                }
            }
            catch (Exception exception)
            {
                this.logger.LogNotice("Start command failed: " + exception);
                _printBroadcastAction.Send(intent.Action, ActionStates.state_error_other, null);
            }

            this.logger.LogNotice("-Start");
        }

        /// <summary>
        /// Goes foreground first, then validates the intent. It then produces the workbook:
        /// generate-only writes it to XlsReportPath; the other actions load XlsReportPath if it is
        /// given, or else generate next to the template. Finally it routes the workbook to PDF
        /// export, Intermec printing or Zebra printing. Nothing happens after validation fails.
        /// </summary>
        private void StartPrint(Intent intent)
        {
            this.StartForegroundService();
            var intentParameters = new IntentParameters(intent, logger, this);

            if (intentParameters.ValidateParameters())
            {
                // The culture applies only to the pool thread that handles this request, and later
                // formatting on this thread picks it up.
                System.Threading.Thread.CurrentThread.CurrentUICulture = intentParameters.Culture;

                XlsFile fileForPrinting = null;
                if (intent.Action == "action_generate_xls_report")
                {
                    this.logger.LogNotice("Generating XLS report at path: {0}", intentParameters.XlsReportPath);
                    fileForPrinting = this.PrepareFile(intentParameters, intentParameters.XlsReportPath);
                    // PrepareFile has already broadcast its own error when it returns null, so
                    // only success is sent here.
                    if (fileForPrinting != null)
                    {
                        this.logger.LogNotice("XLS report generated successfully at: {0}", intentParameters.XlsReportPath);
                        _printBroadcastAction.Send(intent.Action, ActionStates.state_success, null);
                    }
                }
                else
                {
                    try
                    {
                        // A non-empty XlsReportPath means the report was generated earlier, for
                        // example by action_generate_xls_report, and is loaded as it stands.
                        // Otherwise a template at /t/label.xlsx produces
                        // /t/label.xlsx.result.xlsx.
                        if (!string.IsNullOrEmpty(intentParameters.XlsReportPath))
                        {
                            this.logger.LogNotice("Attempting to load pre-generated report at path: {0}", intentParameters.XlsReportPath);
                            fileForPrinting = new XlsFile(intentParameters.XlsReportPath);
                        }
                        else
                        {
                            this.logger.LogNotice("Generating XLS report at default path: {0}", $"{intentParameters.PrintTemplatePath}.result.xlsx");
                            fileForPrinting = this.PrepareFile(intentParameters, $"{intentParameters.PrintTemplatePath}.result.xlsx");
                        }

                        if (fileForPrinting != null)
                        {
                            if (intent.Action == "action_print_to_pdf")
                            {
                                this.logger.LogNotice("Printing excel report to PDF");
                                this.MakePdf(fileForPrinting, intentParameters.ResultPdfPath);
                            }
                            else
                            {
                                // Reads back the settings that PrepareFile stored in the generated
                                // workbook. The result may be null for a workbook that holds none,
                                // and the null is passed on to the printer settings types.
                                var xlsPrinterSettings = SingleFontPrinterSettings.GetPrinterSettingsFromGeneratedReport(fileForPrinting);
                                if (xlsPrinterSettings != null)
                                {
                                    this.logger.LogNotice($"Got printer settings from generated report - Character set: {xlsPrinterSettings.CharacterSet}, CodePage: {xlsPrinterSettings.EncodingCodepage}, FontChar: {xlsPrinterSettings.FontChar}, CharsPerDotLine: {xlsPrinterSettings.CharsPerDotLine}");
                                }
                                else 
                                {
                                    this.logger.LogNotice("No printer settings saved in report");
                                }

                                switch (intent.Action)
                                {
                                    case "action_print_to_printer":
                                        {
                                            this.logger.LogNotice("Printing report to printer");
                                            var intermecPrinterSettings = new IntermecPrinterSettings(xlsPrinterSettings);
                                            // Print and PrintZpl are async void, so this call
                                            // returns at their first await. Failures after that
                                            // are caught and broadcast inside those methods, not
                                            // by the catch below.
                                            Print(intentParameters, fileForPrinting, intermecPrinterSettings);
                                            break;
                                        }
                                    case "action_print_to_zebra_printer":
                                        {
                                            this.logger.LogNotice("Printing excel report to Zebra");
                                            var intermecPrinterSettings = new ZebraPrinterSettings(xlsPrinterSettings);
                                            this.PrintZpl(intentParameters, fileForPrinting, intermecPrinterSettings);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        this.logger.LogNotice($"StartPrint - Exception: {exception}");
                        _printBroadcastAction.Send(intent.Action, ActionStates.state_error_other, $"Unknown error while printing: {exception}");
                    }
                }
            }
        }

        /// <summary>
        /// Runs the FlexCel template against the intent's SQLite database into resultFilePath,
        /// reopens the result and stores the template's single-font printer settings in it. A
        /// failure in the template or report run broadcasts state_error_flexcel and returns null.
        /// Other failures broadcast state_error_other.
        /// </summary>
        private XlsFile PrepareFile(IntentParameters parameters, string resultFilePath)
        {
            this.logger.LogNotice("PrepareFile - start printTemplatePath: {0}, paramName: {1}, paramValue: {2}, databasePath: {3}, filesRepositoryPath: {4}",
                parameters.PrintTemplatePath,
                parameters.ParameterName,
                parameters.ParameterValue,
                parameters.DatabasePath,
                parameters.FilesRepositoryPath);

            XlsFile fileForPrinting = null;

            try
            {
                // Deletes any earlier result file so that report.Run writes into a fresh file.
                if (File.Exists(resultFilePath))
                {
                    File.Delete(resultFilePath);
                }

                XlsPrinterSettings xlsPrinterSettings = null;

                try
                {
                    xlsPrinterSettings = SingleFontPrinterSettings.GetPrinterSettingsFromTemplate(parameters.PrintTemplatePath);
                    this.logger.LogNotice($"Extracted Printer Settings from template - Character set: {xlsPrinterSettings.CharacterSet}, CodePage: {xlsPrinterSettings.EncodingCodepage}, FontChar: {xlsPrinterSettings.FontChar}");

                    // With SQL validation disabled, the template can run SQL that FlexCel's
                    // validation would otherwise reject.
                    using (var report = new FlexCelReport(true) { DisableSQLValidation = true })
                    {
                        // The adapter has an empty command because the template supplies its own
                        // queries through the "db" connection. NumberToText gets the same adapter
                        // and connection string so it can query the database itself.
                        var dataAdapter = new SqliteDataAdapter(string.Empty, GetDatabaseConnectionString(parameters));
                        report.AddConnection("db", dataAdapter, CultureInfo.InvariantCulture);
                        // At most one SQL parameter is bound, and only when the intent names it.
                        if (!string.IsNullOrEmpty(parameters.ParameterName))
                        {
                            report.AddSqlParameter(parameters.ParameterName, new SqliteParameter(parameters.ParameterName, parameters.ParameterValue));
                        }

                        report.SetValue(FilesRepositoryParameterName, parameters.FilesRepositoryPath);
                        report.SetUserFunction(ImageFunctionName, new FlexcelFileUserFunction(this.logger));
                        report.SetUserFunction(BarcodeFunctionName, new FlexcelBarcodeUserFunction(this.logger));
                        report.SetUserFunction(JavaScriptFunctionName, new FlexcelExecuteJavaScriptUserFunction(this.logger));
                        report.SetUserFunction(TranslateNumberFunctionName, new FlexcelTranslateNumberUserFunction(dataAdapter, GetDatabaseConnectionString(parameters), parameters.PrintTemplatesJavaScripts, this.logger));
                        report.SetUserFunction(CanImageResizeFunctionName, new FlexcelCanImageResizeUserFunction());
                        report.Run(parameters.PrintTemplatePath, resultFilePath);
                    }
                }
                catch (Exception exception)
                {
                    this.logger.LogNotice("PrepareFile - FlexCelReport error: " + exception);
                    _printBroadcastAction.Send(parameters.IntentAction, ActionStates.state_error_flexcel, $"Error while preparing Flexcel report: {exception}");
                    return null;
                }

 
                // Printer settings can only be saved into the finished workbook, so the file
                // written by report.Run is reopened here and written to.
                fileForPrinting = new XlsFile(true);

                fileForPrinting.Open(resultFilePath);
                this.logger.LogNotice($"Saving printer settings to generated report - Character set: {xlsPrinterSettings.CharacterSet}, CodePage: {xlsPrinterSettings.EncodingCodepage}, FontChar: {xlsPrinterSettings.FontChar}");
                SingleFontPrinterSettings.SavePrinterSettingsToReport(xlsPrinterSettings, fileForPrinting);

            }
            catch (Exception exception)
            {
                this.logger.LogNotice("PrepareFile - error: " + exception);
                _printBroadcastAction.Send(parameters.IntentAction, ActionStates.state_error_other, $"Error while preparing Flexcel report: {exception}");
            }

            return fileForPrinting;
        }

        /// <summary>
        /// Prints the workbook to an Intermec printer over Bluetooth at the intent's MAC address.
        /// It builds an IntermecConfig from the workbook, the printer settings and a fresh device
        /// connection, and awaits XlsPrinter. It broadcasts state_success when printing completes
        /// and state_error_printer when anything throws.
        /// </summary>
        private async void Print(IntentParameters parameters, XlsFile xls, IPrinterSettings printerSettings)
        {
            this.logger.LogNotice("Print start");

            try
            {
                var device = this.bluetoothAdapter.GetRemoteDevice(parameters.MacAddress);

                if (device == null)
                {
                    this.logger.LogNotice("Print error - Bluetooth device was not found");
                    _printBroadcastAction.Send(parameters.IntentAction, ActionStates.state_error_printer, $"Could not find bluetooth device with MAC address '{parameters.MacAddress}'");
                    return;
                }

                if (_intermecBluetoothDevice != null)
                {
                    _intermecBluetoothDevice.Dispose();
                }

                _intermecBluetoothDevice = new IntermecBluetoothDevice(device, this.logger);
                this.logger.LogNotice("Print - XlsFile sheetCount: {0}", xls.SheetCount);
                this.logger.LogNotice("Print - Device: {0}", device.Address);

                await new XlsPrinter(new IntermecConfig(parameters.Culture, new FlexcelPrintingFile(xls), new FlexcelDateProvider(), _intermecBluetoothDevice, new FlexcelBitmapFactory(), new ExcelMetrics(xls), printerSettings)).PrintAsync();

                this.logger.LogNotice("Print - Printing");
                _printBroadcastAction.Send(parameters.IntentAction, ActionStates.state_success, null);
            }
            catch (Exception exception)
            {
                this.logger.LogNotice("Print - Print error: " + exception);
                _printBroadcastAction.Send(parameters.IntentAction, ActionStates.state_error_printer, $"Error while printing: {exception}");
            }
        }


        /// <summary>
        /// Prints to a Zebra printer over one connection that is reused between jobs. The
        /// connection is reused if it is open to the same MAC address or opened if none exists. A
        /// request for another printer is parked, and the open connection is closed so the parked
        /// job can run. For example, with MAC A open, a job for A prints at once, while a job for B
        /// is queued; after the close, PrintZpl runs again for B and opens a new connection.
        /// </summary>
        private async void PrintZpl(IntentParameters parameters, XlsFile fileForPrinting, IPrinterSettings printerSettings)
        {
            this.logger.LogNotice("PrintZpl start");

            // The lock is held across the awaited print, so concurrent Zebra requests run one at a
            // time.
            await _zebraLock.WaitAsync();
            try
            {

            if (_zebraBluetoothConnectionStatus == ZebraBluetoothConnectionStatus.Closed || (_zebraBluetoothConnectionStatus == ZebraBluetoothConnectionStatus.Opened && _zebraBluetoothDevice.MacAddress == parameters.MacAddress))
            {
                // Any parked job is dropped once this job is allowed to use the connection.
                _zebraPrintingParametersQueue = null;

                try 
                {

                    if (_zebraBluetoothConnectionStatus == ZebraBluetoothConnectionStatus.Closed)
                    {
                        this.logger.LogNotice("PrintZpl creating new bluetooth connection");
                        _zebraBluetoothDevice = new ZebraBluetoothDevice(parameters.MacAddress);
                        _zebraBluetoothConnectionStatus = ZebraBluetoothConnectionStatus.Opened;
                    }

                    // Stop followed by Start restarts the full two-minute idle countdown from now.
                    _zebraBluetoothConectionLifeTimer.Stop(); 
                    _zebraBluetoothConectionLifeTimer.Start();

                    // The specification read from the connected printer gives ZplConfig the
                    // printer's resolution and print width, which the log line below records.
                    var printerSpecification = _zebraBluetoothDevice.GetPrinterSpecification();

                    this.logger.LogNotice($"PrintZpl - Retrieved printer specs: DPI = {printerSpecification.Dpi}, dots per mm = {printerSpecification.DotsPerMilimeter}, width in mm = {printerSpecification.PrintWidthInMilimeters}, chars per dot line = {printerSpecification.CharsPerDotLine}");

                    await new XlsPrinter(
                        new ZplConfig(
                            parameters.Culture,
                            new FlexcelPrintingFile(fileForPrinting),
                            new FlexcelDateProvider(),
                            _zebraBluetoothDevice,
                            new FlexcelBitmapFactory(),
                            new ExcelMetrics(fileForPrinting),
                            printerSettings,
                            printerSpecification
                        )
                    ).PrintAsync();

                    this.logger.LogNotice("PrintZpl - Printing succeeded");

                    _printBroadcastAction.Send(parameters.IntentAction, ActionStates.state_success, null);
                }
                catch (Exception exception)
                {
                    this.logger.LogNotice($"PrintZpl - Error while printing: {exception}");
                    _printBroadcastAction.Send(parameters.IntentAction, ActionStates.state_error_printer, $"Error while printing : {exception}");
                }
            }
            else 
            {
                this.logger.LogNotice("PrintZpl adding intent into queue");
                _zebraPrintingParametersQueue = new ZebraPrintingParameters(){IntentParameters=parameters, FileForPrinting=fileForPrinting, PrinterSettings=printerSettings};
                // Here the lock is already held, so this calls the unlocked close. Its re-entrant
                // PrintZpl for the parked job suspends at WaitAsync and continues after the
                // finally below releases the lock.
                CloseZebraBluetoothConnection(false);
            }
            }
            finally
            {
                _zebraLock.Release();
            }
        }

        /// <summary>
        /// Exports every sheet to a PDF file. Fonts are embedded and not replaced, and the fallback
        /// list covers glyphs the workbook fonts lack in many scripts. The result is always
        /// broadcast under action_print_to_pdf.
        /// </summary>
        private void MakePdf(XlsFile xls, string resultPdfPath)
        {
            try
            {
                using (var parameterPdfExport = new FlexCelPdfExport(xls, true))
                {
                    parameterPdfExport.FontMapping = TFontMapping.DontReplaceFonts;
                    parameterPdfExport.FontEmbed = TFontEmbed.Embed;
                    parameterPdfExport.FallbackFonts = "Noto Sans;Noto Sans Arabic UI;Noto Sans Armenian;Noto Sans Bengali UI;Noto Sans Coptic;Noto Sans Devanagari UI;Noto Sans Georgian;Noto Sans Gujarati UI;Noto Sans Gurmukhi UI;Noto Sans Hebrew;Noto Sans Kannada UI;Noto Sans Khmer UI;Noto Sans Lao UI;Noto Sans Malayalam UI;Noto Sans Mongolian;Noto Sans Myanmar UI;Noto Sans Oriya UI;Noto Sans Tamil UI;Noto Sans Telugu UI;Noto Sans Thai UI;Droid Sans Fallback;Noto Sans Korean Regular";
                    parameterPdfExport.Export(resultPdfPath);

                    this.logger.LogNotice("MakePDF - PDF file was created");
                    _printBroadcastAction.Send("action_print_to_pdf", ActionStates.state_success, null);
                }
            }
            catch (Exception exception)
            {
                this.logger.LogNotice("MakePDF - PDF export error: " + exception);
                _printBroadcastAction.Send("action_print_to_pdf", ActionStates.state_error_other, $"Error during export to PDF : {exception}");
            }
        }

        /// <summary>
        /// Handles the cold-start action. It saves the notification text, renders the bundled
        /// template against a throwaway in-memory SQLite database and renders that result to an
        /// in-memory PDF. Only if both steps succeed does it broadcast success and go foreground.
        /// Each failure broadcasts state_error_flexcel and leaves the service in the background.
        /// </summary>
        private void ColdStart(Intent intent)
        {
            logger.LogNotice("Intent action: ACTION COLD START");

            this.SaveIntentInformationToSettings(intent);

            var assembly = Assembly.GetExecutingAssembly();
            bool restart = true;

            using (var of1 = assembly.GetManifestResourceStream("IntermecPrintingApp.Resources.coldstarttemplate.xlsx"))
            using (var stream = new MemoryStream())
            {
                XlsFile file = null;

                try
                {
                    using (var report = new FlexCelReport(true))
                    using (var connection = new SqliteConnection("URI=file::memory:,version=3"))
                    {
                        report.DisableSQLValidation = true;

                        connection.Open();
                        var dataAdapter = this.PrepareColdStartDatabase(connection);
                        report.AddConnection("db", dataAdapter, CultureInfo.InvariantCulture);
                        report.AddSqlParameter("test", new SqliteParameter("test", "test"));
                        report.Run(of1, stream);
                        connection.Close();
                    }

                    // Rewinds the stream that report.Run just filled, so the workbook is read from
                    // its start.
                    stream.Position = 0;
                    file = new XlsFile(true);
                    file.Open(stream);
                }
                catch (Exception exception)
                {
                    restart = false;

                    this.logger.LogNotice("FlexCelReport error: " + exception);
                    _printBroadcastAction.Send(intent.Action, ActionStates.state_error_flexcel, $"Error during cold start: {exception}");
                }


                if(file != null && restart)
                {
                    restart = this.MakeInMemoryPdf(file);
                }
            }

            if (restart)
            {
                _printBroadcastAction.Send(intent.Action, ActionStates.state_success, null);
                StartForegroundService();
            }
        }

        /// <summary>
        /// Persists the notification description from the intent. A missing extra is stored as
        /// null, which later gives a notification with no description.
        /// </summary>
        private void SaveIntentInformationToSettings(Intent intent)
        {
            var pref = Android.App.Application.Context.GetSharedPreferences(PrintServiceForegroundData, Android.Content.FileCreationMode.Private);
            var sharedPrefEditor = pref.Edit();

            var notificationDescription = intent.GetStringExtra("parameter_notification_description");
            sharedPrefEditor.PutString("parameter_notification_description", notificationDescription);

            sharedPrefEditor.Commit();
        }

        /// <summary>
        /// Renders the workbook to a PDF stream that is then thrown away; only success or failure
        /// matters to the caller. On failure it broadcasts state_error_flexcel under
        /// action_print_cold_start and returns false.
        /// </summary>
        private bool MakeInMemoryPdf(XlsFile file)
        {
            bool restart = true;

            using (var streamOut = new MemoryStream())
            using (var parameterPdfExport = new FlexCelPdfExport(file, true))
            {
                try
                {
                    // Unlike MakePdf, standard fonts may be replaced here, and no fallback list is
                    // set.
                    parameterPdfExport.FontMapping = TFontMapping.ReplaceStandardFonts;
                    parameterPdfExport.Export(streamOut);
                }
                catch (Exception exception)
                {
                    restart = false;
                    this.logger.LogNotice("FlexCelPdfExport error: " + exception);
                    _printBroadcastAction.Send("action_print_cold_start", ActionStates.state_error_flexcel, $"Error when creating in-memory PDF: {exception}");
                }
            }

            return restart;
        }

        /// <summary>
        /// Reads the description stored by the last cold start, or null if none was saved, so every
        /// print action shows the same foreground notification text.
        /// </summary>
        private void StartForegroundService()
        {
            string notificationDescription = null;
            var pref = Android.App.Application.Context.GetSharedPreferences(PrintServiceForegroundData, Android.Content.FileCreationMode.Private);
            notificationDescription = pref.GetString("parameter_notification_description", null);

            this.StartForegroundService(notificationDescription);
        }

        private void StartForegroundService(string notificationDescription)
        {
            var notificationManager = (NotificationManager)this.GetSystemService(NotificationService);
            var notification = AndroidServicesNotificationsManager.Instance.GetUpdatedNotification(this, notificationManager, AndroidServiceType.Location, true, notificationDescription, this.logger);
            this.StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification);
        }

        /// <summary>
        /// Leaves foreground mode only when the notifications manager says the notification need
        /// not stay visible. Otherwise it refreshes the notification and stays foreground. Either
        /// way the service itself keeps running.
        /// </summary>
        private void StopForegroundService()
        {
            var notificationManager = (NotificationManager)this.GetSystemService(NotificationService);
            var notification = AndroidServicesNotificationsManager.Instance.GetUpdatedNotification(this, notificationManager, AndroidServiceType.Location, false, null, this.logger);

            if (AndroidServicesNotificationsManager.Instance.MustNotificationRemainVisible())
            {
                this.StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification);
            }
            else
            {
                this.StopForeground(true);
            }
        }

        /// <summary>
        /// Creates the single-row _dbinfo table that the cold-start template reads, with
        /// SYNC_LAST_TIME left null. It returns an adapter on the open in-memory connection, so the
        /// table lives only while that connection stays open.
        /// </summary>
        private SqliteDataAdapter PrepareColdStartDatabase(SqliteConnection connection)
        {
            new SqliteCommand("CREATE TABLE _dbinfo(DB_VERSION TEXT, SYNC_LAST_TIME DATETIME);", connection).ExecuteNonQuery();
            new SqliteCommand("INSERT INTO _dbinfo(DB_VERSION) VALUES('cold start test');", connection).ExecuteNonQuery();

            return new SqliteDataAdapter(string.Empty, connection);
        }

        /// <summary>
        /// Closes the connection while holding the lock that a running Zebra print holds.
        /// </summary>
        private void CloseZebraBluetoothConnectionLocked(Boolean onDestroy)
        {
            // Blocks its caller: the timer thread, the Bluetooth receiver or OnDestroy. It waits
            // until any Zebra print that holds the lock has finished.
            _zebraLock.Wait();
            try { this.CloseZebraBluetoothConnection(onDestroy); } finally { _zebraLock.Release(); }
        }

        /// <summary>
        /// Must run with _zebraLock held. It disposes an open Zebra device and marks the connection
        /// Closed. When a job is parked and the service is not being destroyed, it then starts that
        /// job.
        /// </summary>
        private void CloseZebraBluetoothConnection(Boolean onDestroy)
        {
            this.logger.LogNotice($"CloseZebraBluetoothConnection");

            if(_zebraBluetoothConnectionStatus == ZebraBluetoothConnectionStatus.Opened)
            {
                if(_zebraBluetoothDevice != null)
                {
                    this.logger.LogNotice($"CloseZebraBluetoothConnection closing");
                    _zebraBluetoothConnectionStatus = ZebraBluetoothConnectionStatus.Closing;
                    _zebraBluetoothDevice.Dispose();                                       
                }

                this.logger.LogNotice($"CloseZebraBluetoothConnection closed");
                _zebraBluetoothConnectionStatus = ZebraBluetoothConnectionStatus.Closed;
            }

            // The parked job is started only after a confirmed close. On destroy it is left
            // unprinted.
            if(onDestroy == false && _zebraPrintingParametersQueue != null && _zebraBluetoothConnectionStatus == ZebraBluetoothConnectionStatus.Closed)
            {
                this.logger.LogNotice($"CloseZebraBluetoothConnection printing from queue");
                PrintZpl(_zebraPrintingParametersQueue.IntentParameters, _zebraPrintingParametersQueue.FileForPrinting, _zebraPrintingParametersQueue.PrinterSettings);
            }
        }

        /// <summary>
        /// Callback for the receiver registered in OnCreate. Every Bluetooth adapter state change
        /// closes the Zebra connection and starts any parked job.
        /// </summary>
        private void CloseZebraBluetoothConnectionAfterBluetoothStatusChanged()
        {
            this.logger.LogNotice($"CloseZebraBluetoothConnectionAfterBluetoothStatusChanged");
            this.CloseZebraBluetoothConnectionLocked(false);
        }

        /// <summary>
        /// Fires once, two minutes after the last Zebra print restarted the timer, to close the
        /// idle connection.
        /// </summary>
        private void HandleOnIntervalElapsed(Object sender, ElapsedEventArgs e)
        {
            this.logger.LogNotice($"HandleOnIntervalElapsed");
            this.CloseZebraBluetoothConnectionLocked(false);
        }

        /// <summary>
        /// For example, DatabasePath /data/app.db with a blank or whitespace AccessKey gives "Data
        /// Source=/data/app.db;Version=3;". A non-blank key adds a TextPassword entry followed by
        /// its own semicolon.
        /// </summary>
        private string GetDatabaseConnectionString(IntentParameters parameters) 
        {
            return "Data Source=" + parameters.DatabasePath + ";Version=3;" + (string.IsNullOrWhiteSpace(parameters.AccessKey) ? "" : ("TextPassword=" + parameters.AccessKey + ";"));
        }
    }
}
