/*
 * Pairs a POS material with the barcode that located it, so callers can later ask which of the
 * material's fields matched that barcode. GetMatchingFieldsAsync runs the business-layer matching
 * on CustomTaskScheduler, then converts each returned field into the application-layer type of the
 * same name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.PosMaterials.PosAudits;
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialFoundByBarcode
    {
        /// <summary>
        /// Stored at construction and reused on every GetMatchingFieldsAsync call.
        /// </summary>
        private readonly string _barcode;

        internal PosMaterialFoundByBarcode(PosMaterial posMaterial, string barcode)
        {
            _barcode = barcode;
            PosMaterial = posMaterial;
        }
        
        public PosMaterial PosMaterial { get; private set; }

        public async Task<IEnumerable<Ixritec.ApplicationLayer.PosMaterials.PosAudits.PosMaterialBarcodeMatchingField>> GetMatchingFieldsAsync()
        {
            IEnumerable<Ixritec.BusinessLayer.PosMaterials.PosMaterialBarcodeMatchingField> fields = null;
            List<Ixritec.ApplicationLayer.PosMaterials.PosAudits.PosMaterialBarcodeMatchingField> result = new List<Ixritec.ApplicationLayer.PosMaterials.PosAudits.PosMaterialBarcodeMatchingField>();

            // The business-layer query runs inside the scheduled delegate, and its result is read
            // only after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                fields = PosMaterial.BlPosMaterial.GetBarcodeMatchingFields(_barcode);
            });

            // Each business field is converted with an explicit cast into a new list, so callers
            // receive only application-layer field objects.
            foreach (var field in fields)
            {
                result.Add((Ixritec.ApplicationLayer.PosMaterials.PosAudits.PosMaterialBarcodeMatchingField)field);
            }

            return result;
        }
    }
}
