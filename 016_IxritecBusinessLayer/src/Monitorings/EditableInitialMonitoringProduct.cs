/*
 * Monitoring product that reports its type as Initial and passes its product id and answer storage
 * proxy unchanged to the base class.
 */
using System;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class EditableInitialMonitoringProduct : EditableMonitoringProduct
    {
        /// <summary>
        /// Internal, so only code in this assembly can create instances.
        /// </summary>
        internal EditableInitialMonitoringProduct(int productId, EditableMonitoringAnswerStorageProxy editableMonitoringAnswerStorageProxy)
            : base(productId, editableMonitoringAnswerStorageProxy)
        {

        }

        public override MonitoringProductType Type => MonitoringProductType.Initial;
    }






}
