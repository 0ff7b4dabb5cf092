/*
 * Registers the POS materials product filter under the name "POSMaterialsOnly"; GetFilter builds a
 * new POSMaterialsOnlyProductFilter instance on every call.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Filters;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    /// <summary>
    /// Filter in order product search page - Filter only POS materials
    /// </summary>
    internal class PosMaterialsProductFilterType : ConfigurationProductFilterType
    {
        #region ctor

        /// <summary>
        /// Name holds exactly this string, which is spelled differently from the class name.
        /// </summary>
        internal PosMaterialsProductFilterType() : base("POSMaterialsOnly")
        {
        }

        #endregion

        #region Methods

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new POSMaterialsOnlyProductFilter();
        }

        #endregion
    }
}
