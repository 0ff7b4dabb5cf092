using System.IO;
using System.Linq;
using System.Threading;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.StorageManager.Contract.UrlLinkCreator;
using Ixritec.ApplicationLayer.Monitorings.Import;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J31PhotoImportTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J31PhotoImportTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The import's second half: an uploaded photo (here a shelf list as text, in the storage's
        /// OCR container) is read through the document intelligence service from its storage url,
        /// and the table rows become product answers (column 1 the product id, then answer positions).
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task AnUploadedPhotoIsAnalysedIntoProductAnswers()
        {
            using (var server = new JobServer(_fixture, prepare: dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "storage", "OCR"));
                File.WriteAllText(Path.Combine(dir, "storage", "OCR", "j31.jpg"), "Row;Product;Facings;Price\n1;P31001;4;1.20\n2;P31002;2;0.99\n");
            }))
            {
                var token = await server.SignInAsync();
                var ctx = _fixture.Context;
                var factory = ctx.NetworkClientFactory;
                var uploader = new ImportMonitoringBlobUploader(new BlobStorageUrlProvider(factory), new BlobStorageService(factory), ctx.ServerBasePath, new NetworkCommunicationParams());
                var container = await uploader.GetImportPhotoContainerDataAsync(token.SessionId, CancellationToken.None);
                var uri = new UrlLinkCreatorFactory().Create(container.Type, ctx.ServerBasePath).CreateDownloadUrl(container.Url, "j31.jpg");
                var client = new ImportPhotoAnalysisClient();

                var results = client.ToImportPhotoAnalysisResults(await client.AnalyzeDocumentFromUriAsync(uri, CancellationToken.None));

                Assert.Equal(new[] { "P31001", "P31002" }, results.Select(x => x.ProductRealId));
                Assert.Equal(new[] { "4", "1.20" }, results[0].Questions.OrderBy(x => x.Key).Select(x => x.Value.Value));
            }
        }
    }
}
