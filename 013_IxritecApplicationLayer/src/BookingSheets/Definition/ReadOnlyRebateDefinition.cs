/*
 * Wraps a business-layer read-only rebate definition and a unit name as an application-layer
 * rebate definition.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class ReadOnlyRebateDefinition: RebateDefinition
    {
        /// <summary>
        /// Hands both arguments unchanged to the base constructor and adds nothing else.
        /// </summary>
        public ReadOnlyRebateDefinition(BusinessLayer.BookingSheets.Definition.ReadOnlyRebateDefinition rebateDefinition, string unitName) : base(rebateDefinition, unitName)
        {

         
        }

       
    }
}
