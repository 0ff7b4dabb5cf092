using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Codelists.Vat
{
    /// <summary>
    /// Zaobalovací třída pro typy DPH.
    /// </summary>
    public class VatRate
    {
        /// <summary>
        /// Every property reads through to this wrapped instance on each access, so values are
        /// never copied or cached here.
        /// </summary>
        private readonly BusinessLayer.Documents.VatRate _vatRate;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="vatRate">Instance z business vrstvy, kterou tato instance zaobaluje.</param>
        internal VatRate(BusinessLayer.Documents.VatRate vatRate)
        {
            _vatRate = vatRate;
        }

        /// <summary>
        /// Procentuální sazba DPH.
        /// </summary>
        [MaxCountOfDigits(6)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal PercentualVatRate
        {
            get { return _vatRate.PercentualVatRate; }
        }

        /// <summary>
        /// Výše DPH v dané výši / úrovni.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalVatPerLevel
        {
            get
            {
                return _vatRate.TotalVatPerLevel;
            }
        }

        /// <summary>
        /// Daňový základ u DPH v dané výši.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal VatAssessmentBase
        {
            get { return _vatRate.VatAssessmentBase; }
        }

        /// <summary>
        /// Název typu DPH u dané výše.
        /// </summary>
        public string VatTypeLabel
        {
            get { return _vatRate.VatTypeLabel; }
        }
    }
}
