/*
 * Sort orders for form definitions, mostly in descending and ascending pairs.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public enum FormDefinitionSorting
    {
        FormDefinitionNameDescending,
        FormDefinitionNameAscending,
        FormDefinitionActivityMandatoryDescending,
        FormDefinitionActivityMandatoryAscending,
        FormDefinitionDayMandatoryDescending,
        FormDefinitionDayMandatoryAscending,
        FormDefinitionCustomerGroupAscending,
        /// <summary>
        /// Name and FormName are aliases with value 1, the same as FormDefinitionNameAscending.
        /// Priority 7 and FormInternalId 8 follow CustomerGroupAscending, which is 6.
        /// </summary>
        Name = FormDefinitionNameAscending,
        FormName = FormDefinitionNameAscending,
        Priority = 7,
        FormInternalId = 8,
    }
}
