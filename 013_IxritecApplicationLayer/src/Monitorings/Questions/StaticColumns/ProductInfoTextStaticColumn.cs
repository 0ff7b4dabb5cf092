/*
 * Product-info column for text questions. It reads a product's text answer and its color on the
 * custom task scheduler, and it exposes the business column's IsWithColor flag. Subclasses can
 * change IsBarcodeStaticColumn, which the barcode column does.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    public class ProductInfoTextStaticColumn : StaticColumn
    {
        private readonly BusinessLayer.Monitorings.StaticColumns.TextStaticColumn _textStaticColumn;

        internal ProductInfoTextStaticColumn(BusinessLayer.Monitorings.StaticColumns.TextStaticColumn textStaticColumn) : base(textStaticColumn)
        {
            _textStaticColumn = textStaticColumn;
        }

        /// <summary>
        /// This gives other classes in the assembly access to the wrapped business column, which is
        /// otherwise held privately.
        /// </summary>
        internal BusinessLayer.Monitorings.StaticColumns.TextStaticColumn BlTextStaticColumn => _textStaticColumn;

        /// <summary>
        /// The default is false. Only the barcode subclass overrides it to true.
        /// </summary>
        public virtual bool IsBarcodeStaticColumn => false;


        /// <summary>
        /// The answer is assigned inside the scheduled action and read after the await. It stays
        /// null if nothing is assigned.
        /// </summary>
        public async Task<string> GetValueAsync(HistoricalMonitoringProduct product)
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = product.MonitoringProduct.GetAnswer(_textStaticColumn); });
            return result;
        }

        public bool IsWithColor  => _textStaticColumn.IsWithColor;



        /// <summary>
        /// The color is fetched the same way as the value, through GetColor on the product and the
        /// custom scheduler.
        /// </summary>
        public async Task<string> GetColorAsync(HistoricalMonitoringProduct product)
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = product.MonitoringProduct.GetColor(_textStaticColumn); });
            return result;
        }


        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;
    }
}
