/*
 * Wraps one business-layer manual discount value option, passing its value and description
 * through. Equality is identity by internal ids rather than by value, so two options showing the
 * same number can still differ.
 */
namespace Ixritec.ApplicationLayer.Discounts
{
    public class ManualDiscountValueOption
    {
        private readonly BusinessLayer.Discounts.ManualDiscountValueOption _manualDiscountValueOption;

        internal ManualDiscountValueOption(BusinessLayer.Discounts.ManualDiscountValueOption manualDiscountValueOption)
        {
            _manualDiscountValueOption = manualDiscountValueOption;
        }

        internal BusinessLayer.Discounts.ManualDiscountValueOption BlManualDiscountValueOption => _manualDiscountValueOption;

        public decimal? Value => _manualDiscountValueOption.Value;

        public string Description => _manualDiscountValueOption.Description;

        /// <summary>
        /// Equal only when both the discount internal id and the option internal id match. Null or
        /// any other type compares unequal, for example two options of the same discount whose
        /// option ids differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            ManualDiscountValueOption other = obj as ManualDiscountValueOption;
            if (other != null)
            {
                isEqual = _manualDiscountValueOption.DiscountInternalId == other.BlManualDiscountValueOption.DiscountInternalId &&
                          _manualDiscountValueOption.ManualDiscountValueOptionInternalId == other.BlManualDiscountValueOption.ManualDiscountValueOptionInternalId;
            }
            return isEqual;
        }
    }
}
