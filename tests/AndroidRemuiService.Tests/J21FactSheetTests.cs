/*
 * Configures a fact-sheet lifetime of one day and serves a fact sheet for customer 21001 from a
 * job server's data folder. The test then checks that the service finds its configuration valid,
 * and that it downloads the file under its stored name with the content intact.
 */
using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.FactSheet;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J21FactSheetTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J21FactSheetTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task TheCustomersFactSheetIsDownloadedUnderItsPrintoutName()
        {
            _fixture.Insert("Config", ("cfg_id", 21000), ("cfg_name", "Factsheet"), ("cfg_datasd", "<Configuration><FactSheetLifeTimeInDays>1</FactSheetLifeTimeInDays></Configuration>"));
            using (var server = new JobServer(_fixture, prepare: folder =>
            {
                // The file sits in a folder named after the customer id passed below, and its file
                // name is the name the result must report.
                Directory.CreateDirectory(Path.Combine(folder, "factsheets", "21001"));
                File.WriteAllText(Path.Combine(folder, "factsheets", "21001", "Alpha facts.pdf"), "J21 fact sheet");
            }))
            {
                await server.SignInAsync();
                var service = new FactSheetService();
                Assert.True(await service.GetIsFactSheetConfigurationValidAsync());

                var result = await service.GetFactSheetForCustomerAsync("21001");

                Assert.Null(result.NetworkError);
                Assert.Equal("Alpha facts.pdf", result.FactSheet.Name);
                // Reading the stream to the end checks that the downloaded body equals the text
                // written in the prepare callback.
                using (var reader = new StreamReader(await result.FactSheet.OpenStreamForReadAsync()))
                {
                    Assert.Equal("J21 fact sheet", reader.ReadToEnd());
                }
            }
        }
    }
}
