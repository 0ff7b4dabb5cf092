/*
 * Decimal-typed general info definition; its internal constructor only passes the business layer
 * object to the base wrapper.
 */
namespace Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeDecimalDefinition: GenInfoDefinition
    {
        internal GenInfoOfTypeDecimalDefinition(BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoOfTypeDecimalDefinition genInfoDefinition) : base(genInfoDefinition)
        {
        }
    }
}
