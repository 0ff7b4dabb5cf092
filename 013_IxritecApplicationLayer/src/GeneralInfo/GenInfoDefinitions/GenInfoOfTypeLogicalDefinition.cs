/*
 * Logical-typed general info definition; its internal constructor only passes the business layer
 * object to the base wrapper.
 */
namespace Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeLogicalDefinition: GenInfoDefinition
    {
        internal GenInfoOfTypeLogicalDefinition(BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoOfTypeLogicalDefinition genInfoDefinition) : base(genInfoDefinition)
        {
        }


    }
}
