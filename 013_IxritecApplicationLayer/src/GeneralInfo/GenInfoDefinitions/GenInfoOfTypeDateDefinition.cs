/*
 * Date-typed general info definition; its internal constructor only passes the business layer
 * object to the base wrapper.
 */
namespace Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeDateDefinition: GenInfoDefinition
    {
        internal GenInfoOfTypeDateDefinition(BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoOfTypeDateDefinition genInfoDefinition) : base(genInfoDefinition)
        {
        }
    }
}
