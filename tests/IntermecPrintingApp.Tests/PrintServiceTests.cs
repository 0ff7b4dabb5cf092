/*
 * Drives the print service through a test Android host. The constructor writes a SQLite database
 * with two customers and an xlsx template whose tags read one customer by @id and run a script.
 * Start sends an intent carrying those paths, id 2 and en-US, then waits for the service to
 * broadcast a state. The tests check the line-printer file written for a MAC address, the ZPL file
 * named by an environment variable and a PDF export. The last test checks the missing-parameter
 * state when no PDF path is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using DalleZo.Core.Implementations.SQLitePrinting;
using IntermecPrintingApp.Broadcast;
using NPOI.XSSF.UserModel;
using Xunit;

namespace IntermecPrintingApp.Tests
{
    /// <summary>
    /// Starts the print service the way the launcher does and waits for the state it broadcasts.
    /// </summary>
    public class PrintServiceTests
    {
        private const string Mac = "00:11:22:33:44:55";
        /// <summary>
        /// Root is static, so all tests in the class share it, while each constructor run gets its
        /// own subfolder for the database and template.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "print-service-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _database;
        private readonly string _template;

        public PrintServiceTests()
        {
            // Setting RootFolder places host output, such as the bluetooth sink file, under Root.
            Application.RootFolder = Root;
            var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            _database = Path.Combine(folder, "client.db");
            _template = Path.Combine(folder, "label.xlsx");
            using (var connection = new SqliteConnection("Data Source=" + _database + ";Version=3;"))
            {
                connection.Open();
                new SqliteCommand("CREATE TABLE Customer(Id INTEGER, Name TEXT, Amount REAL)", connection).ExecuteNonQuery();
                foreach (var (id, name, amount) in new[] { (1, "Alice", 10.5), (2, "Bob", 99.25) })
                {
                    var insert = new SqliteCommand("INSERT INTO Customer(Id, Name, Amount) VALUES(@id, @name, @amount)", connection);
                    insert.Parameters.Add(new SqliteParameter("@id", id));
                    insert.Parameters.Add(new SqliteParameter("@name", name));
                    insert.Parameters.Add(new SqliteParameter("@amount", amount));
                    insert.ExecuteNonQuery();
                }
            }
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Label");
            sheet.SetColumnWidth(0, 20 * 256);
            sheet.SetColumnWidth(1, 20 * 256);
            // <#c.Name> and <#c.Amount> refer to the dataset c defined on the <#Config> sheet.
            sheet.CreateRow(0).CreateCell(0).SetCellValue("Customer <#c.Name>");
            sheet.GetRow(0).CreateCell(1).SetCellValue("<#c.Amount>");
            // This cell runs a script through the template engine; the first test expects its
            // result, 42, in the printed text.
            sheet.CreateRow(1).CreateCell(0).SetCellValue("<#ExecuteJavaScript(\"return 6 * 7;\")>");
            var config = workbook.CreateSheet("<#Config>");
            config.CreateRow(0).CreateCell(0).SetCellValue("c");
            // The config row defines dataset c as a db. query whose @id is filled from the name
            // and value extras that Start sends.
            config.GetRow(0).CreateCell(1).SetCellValue("db.SELECT Name, Amount FROM Customer WHERE Id = @id");
            using var file = File.Create(_template);
            workbook.Write(file);
        }

        private async Task<Intent> Start(string action, Dictionary<string, string> extras)
        {
            var intent = new Intent(action);
            intent.PutExtra(PrintConstant.PARAMETER_PATH_TO_DATABASE_EXTRAS_KEY, _database);
            intent.PutExtra(PrintConstant.PARAMETER_PATH_TO_TEMPLATE_EXCEL_FILE, _template);
            intent.PutExtra(PrintConstant.PARAMETER_NAME_EXTRAS_KEY, "id");
            intent.PutExtra(PrintConstant.PARAMETER_VALUE_EXTRAS_KEY, "2");
            intent.PutExtra(PrintConstant.PARAMETER_CULTURE_EXTRAS_KEY, "en-US");
            foreach (var extra in extras)
            {
                intent.PutExtra(extra.Key, extra.Value);
            }
            var state = new TaskCompletionSource<Intent>();
            Action<Intent> listener = x =>
            {
                // Only broadcasts for the same action that carry a state extra complete the wait;
                // TrySetResult ignores any later ones.
                if (x.Action == action && x.GetStringExtra(PrintConstant.STATE_EXTRAS_KEY) != null)
                {
                    state.TrySetResult(x);
                }
            };
            // The listener is attached before StartService so an early broadcast is not missed,
            // and the finally block removes it even when the assertion fails.
            Application.BroadcastSent += listener;
            try
            {
                Application.Components.StartService(Application.Components.FindService("com.ixritec.printing.PrintService"), intent);
                // Waits at most 60 seconds, then fails with a message instead of hanging.
                var done = await Task.WhenAny(state.Task, Task.Delay(TimeSpan.FromSeconds(60)));
                Assert.True(done == state.Task, "no state was broadcast");
                return state.Task.Result;
            }
            finally
            {
                Application.BroadcastSent -= listener;
            }
        }

        [Fact]
        public async Task FilledTemplateGoesToThePrinterSink()
        {
            // The sink file is named after the MAC without colons, plus .prn, under
            // Root/bluetooth; deleting it first means only this run's output is read.
            var sink = Path.Combine(Root, "bluetooth", Mac.Replace(":", string.Empty) + ".prn");
            if (File.Exists(sink))
            {
                File.Delete(sink);
            }

            var state = await Start(PrintConstant.ACTION_PRINT_TO_PRINTER, new Dictionary<string, string> { [PrintConstant.PARAMETER_PRINTER_MAC_ADDRESS_EXTRAS_KEY] = Mac });

            Assert.Equal(nameof(ActionStates.state_success), state.GetStringExtra(PrintConstant.STATE_EXTRAS_KEY));
            var printed = Encoding.ASCII.GetString(File.ReadAllBytes(sink));
            Assert.StartsWith("\u001bEZ{LP}", printed);
            Assert.Contains("Customer Bob", printed);
            Assert.Contains("99.25", printed);
            Assert.Contains("42", printed);
            // Alice never appears because the query is filtered to id 2.
            Assert.DoesNotContain("Alice", printed);
        }

        [Fact]
        public async Task FilledTemplateGoesToZebraAsZpl()
        {
            var sink = Path.Combine(Root, "zebra.prn");
            // This environment variable sets where the host writes the ZPL output.
            Environment.SetEnvironmentVariable("ZEBRA_PRINTER_SINK", sink);

            var state = await Start(PrintConstant.ACTION_PRINT_TO_ZEBRA_PRINTER, new Dictionary<string, string> { [PrintConstant.PARAMETER_PRINTER_MAC_ADDRESS_EXTRAS_KEY] = Mac });

            Assert.Equal(nameof(ActionStates.state_success), state.GetStringExtra(PrintConstant.STATE_EXTRAS_KEY));
            var printed = Encoding.UTF8.GetString(File.ReadAllBytes(sink));
            // The output must contain the setvar command that selects the zpl language, as well as
            // the ^XA label.
            Assert.Contains("! U1 setvar \"device.languages\" \"zpl\"", printed);
            Assert.Contains("^XA", printed);
            Assert.Contains("^FDCustomer Bob^FS", printed);
        }

        [Fact]
        public async Task FilledTemplateIsExportedToPdf()
        {
            var pdf = Path.Combine(Root, Guid.NewGuid().ToString("N") + ".pdf");

            var state = await Start(PrintConstant.ACTION_PRINT_TO_PDF, new Dictionary<string, string> { [PrintConstant.PARAMETER_PATH_TO_PDF_FILE] = pdf });

            Assert.Equal(nameof(ActionStates.state_success), state.GetStringExtra(PrintConstant.STATE_EXTRAS_KEY));
            var text = Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-", text);
            Assert.Contains("(Customer Bob)", text);
        }

        [Fact]
        public async Task PdfWithoutItsPathIsRefused()
        {
            // No PDF path extra is sent, so the service must report state_error_missing_parameter
            // instead of exporting.
            var state = await Start(PrintConstant.ACTION_PRINT_TO_PDF, new Dictionary<string, string>());

            Assert.Equal(nameof(ActionStates.state_error_missing_parameter), state.GetStringExtra(PrintConstant.STATE_EXTRAS_KEY));
        }
    }
}
