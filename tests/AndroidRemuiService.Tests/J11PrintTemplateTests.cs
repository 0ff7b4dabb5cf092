/*
 * Checks that a print template stored in the PrintTemplate and PrintTemplateVersion tables is
 * listed among the customer extended-summary templates, and that FlexCel turns it into a PDF
 * holding the customer's name. CreateTemplate builds an xlsx workbook in memory with NPOI. Its
 * Summary sheet carries a tag for the Cust source in its second row, a Config sheet binds Cust to
 * a query, and a named range marks that row as the band. InsertTemplate writes the metadata row
 * through the fixture and then the template bytes as version 1.0 over a keyed SQLite connection.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Core.FlexCelPrinting;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using NPOI.XSSF.UserModel;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// J11: a print template stored in the database, listed by the application layer and printed
    /// to PDF by its FlexCel engine over the program's database. (RemuiStartup starts the
    /// application layer without a print engine, so Customer.PrintAsync has none to hand on to.)
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J11PrintTemplateTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J11PrintTemplateTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ExtendedSummaryTemplatePrintsTheCustomerToPdf()
        {
            _fixture.Insert("Customer", ("CUS_ID", 11001), ("CUS_Name", "Jedenact Trade"));
            InsertTemplate(_fixture, 11001, "CustomerExtendedSummary", "xlsx", CreateTemplate("db.SELECT CUS_Name FROM Customer WHERE CUS_ID = 11001"));
            // The second template has the same type but the frx format and a one-byte body; the
            // Single assertion below expects only the xlsx template in the id window.
            InsertTemplate(_fixture, 11002, "CustomerExtendedSummary", "frx", new byte[] { 1 });

            var templates = (await CustomerPresenter.GetAvailableExtendedSummaryPrintTemplates()).ToList();
            // The id window limits the check to this file's rows, since the collection fixture's
            // database is shared with the other test classes and can hold their templates.
            var template = Assert.Single(templates, x => x.PrintTemplateInternalId >= 11000 && x.PrintTemplateInternalId < 12000);
            Assert.Equal(11001, template.PrintTemplateInternalId);

            // The engine gets the program's printing connection string, so the Config query runs
            // against the database the test seeded; no print parameters are passed.
            var pdf = new FlexCelPrintEngine(null).Print(_fixture.Context.BusinessLayerStateAlWrapper.PrintingConnectionString, template, PrintEngineExportType.Pdf, new PrintEngineParameter[0]);

            // Latin1 maps each byte to one character, so the raw PDF can be searched as text: the
            // name must appear as a literal string in parentheses, and no unfilled tag may remain.
            var text = Encoding.Latin1.GetString(pdf);
            Assert.StartsWith("%PDF", text);
            Assert.Contains("(Jedenact Trade)", text);
            Assert.DoesNotContain("<#", text);
        }

        internal static byte[] CreateTemplate(string customerSource)
        {
            using (var workbook = new XSSFWorkbook())
            {
                var sheet = workbook.CreateSheet("Summary");
                sheet.CreateRow(0).CreateCell(0).SetCellValue("Customer");
                // FlexCel replaces this tag with the CUS_Name column of each row of the Cust
                // source.
                sheet.CreateRow(1).CreateCell(0).SetCellValue("<#Cust.CUS_Name>");
                // The sheet named with the Config tag defines data sources: column A names the
                // source, column B gives its query.
                var config = workbook.CreateSheet("<#Config>").CreateRow(0);
                config.CreateCell(0).SetCellValue("Cust");
                config.CreateCell(1).SetCellValue(customerSource);
                // The name __Cust__ over row 2 marks that row as the band FlexCel repeats for each
                // Cust record.
                var band = workbook.CreateName();
                band.NameName = "__Cust__";
                band.RefersToFormula = "Summary!$2:$2";
                using (var stream = new MemoryStream())
                {
                    // Writing with leaveOpen true keeps the MemoryStream usable, so ToArray can
                    // read the bytes after the workbook is written.
                    workbook.Write(stream, true);
                    return stream.ToArray();
                }
            }
        }

        internal static void InsertTemplate(ApplicationLayerFixture fixture, int id, string type, string format, byte[] data)
        {
            // The metadata row goes through the fixture; the template body lives in the separate
            // version table and is written below.
            fixture.Insert("PrintTemplate", ("pt_id", id), ("pt_name", "J11-" + id), ("pt_type", type), ("pt_compatibility", "HAM"), ("PT_Format", format));
            var connection = new SQLiteConnection(fixture.DatabasePath);
            try
            {
                connection.Open();
                // The database file is keyed, so Key is applied after Open and before the first
                // command.
                connection.Key(ApplicationLayerFixture.Key);
                var command = connection.CreateCommand();
                command.CommandText = "insert into PrintTemplateVersion (PT_ID, PTV_MajorVersion, PTV_MinorVersion, PTV_Data) values (@id, 1, 0, @data)";
                // The id and the blob go in as parameters, so the template bytes are stored as
                // they are rather than spliced into the SQL text.
                command.Parameters.Add(command.Parameters.CreateIntParameter("id", id));
                command.Parameters.Add(command.Parameters.CreateBlobParameter("data", data));
                command.ExecuteNonQuery();
                command.Dispose();
            }
            finally
            {
                // Dispose runs in finally, so the connection is released even when Open, Key or
                // the insert throws.
                connection.Dispose();
            }
        }
    }
}
