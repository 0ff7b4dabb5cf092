/*
 * Text-typed general info definition; its internal constructor only passes the business layer
 * object to the base wrapper.
 */
namespace Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeTextDefinition: GenInfoDefinition
    {
        internal GenInfoOfTypeTextDefinition(BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoOfTypeTextDefinition genInfoDefinition) : base(genInfoDefinition)
        {
        }
    }
}
