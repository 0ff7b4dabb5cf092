/*
 * Product-info column for image questions. It reads a product's stored file name on the custom
 * scheduler and then loads the existing blob for that name. Sorting is turned off for this column.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    using ImageMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.ImageMonitoringQuestion;

    public class ProductInfoImageStaticColumn : StaticColumn
    {
        private readonly ImageMonitoringQuestion _imageMonitoringQuestion;

        internal ProductInfoImageStaticColumn(ImageMonitoringQuestion imageMonitoringDateMonitoringQuestion) : base(imageMonitoringDateMonitoringQuestion)
        {


            _imageMonitoringQuestion = imageMonitoringDateMonitoringQuestion;
        }

        /// <summary>
        /// This works in two steps: it gets the file name from the answer, then awaits
        /// BlobFile.LoadExistingFileAsync with that name and true. A null name is passed on as it
        /// is.
        /// </summary>
        public async Task<BlobFile> GetValueAsync(HistoricalMonitoringProduct product)
        {
            string fileName = null;
            await CustomTaskScheduler.Schedule(() => { fileName = product.MonitoringProduct.GetAnswer(_imageMonitoringQuestion); });
            return await BlobFile.LoadExistingFileAsync(fileName, true);

        }
        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;
        public override bool IsSortable => false;
    }
}
