/*
 * Pairs an editable monitoring product with its list index as computed by GetIndexPerProduct; an
 * index of -1 triggers the background-scan event.
 */
using Ixritec.ApplicationLayer.Monitorings.Data;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class EditableMonitoringProductArgs
    {
        public EditableMonitoringProductArgs(EditableMonitoringProduct product, int index)
        {
            Product = product;
            Index = index;
        }

        public EditableMonitoringProduct Product { get; private set; }

        public int Index { get; private set; }
    }
}
