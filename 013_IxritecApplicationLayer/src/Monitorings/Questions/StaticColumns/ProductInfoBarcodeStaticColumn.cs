/*
 * Text product-info column used for product code columns. It reads the product's code answer and
 * turns it into an image through the session's barcode generator. Sorting is turned off for this
 * column even though static columns are sortable by default.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    public class ProductInfoBarcodeStaticColumn : ProductInfoTextStaticColumn
    {
        /// <summary>
        /// This holds the same business column passed to the base, because the base class keeps its
        /// own copy private.
        /// </summary>
        private readonly BusinessLayer.Monitorings.StaticColumns.TextStaticColumn _textStaticColumn;

        internal ProductInfoBarcodeStaticColumn(BusinessLayer.Monitorings.StaticColumns.TextStaticColumn textStaticColumn) : base(textStaticColumn)
        {
            _textStaticColumn = textStaticColumn;
        }

        public override bool IsBarcodeStaticColumn => true;

        /// <summary>
        /// The code is read first on the custom scheduler, then passed to the generator with width
        /// 300, height 300 and margin 30 unless the caller overrides them. If no answer is
        /// assigned, null is handed to the generator as it is.
        /// </summary>
        public async Task<byte[]> GetBarcodeImageAsync(HistoricalMonitoringProduct product, int width = 300,
            int height = 300, int margin = 30)
        {
            string barcode = null;
            await CustomTaskScheduler.Schedule(() => { barcode = product.MonitoringProduct.GetAnswer(_textStaticColumn); });


            return await ApplicationSessionContext.Instance.BarcodeGenerator.GetBarcodeAsync(barcode, width,
                height, margin);
        }

        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;
        public override bool IsSortable => false;
    }
}
