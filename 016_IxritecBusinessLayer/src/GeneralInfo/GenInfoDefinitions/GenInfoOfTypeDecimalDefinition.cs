/*
 * Definition the factory builds for the NUM prefix. It adds only GenInfoType.Decimal to the base
 * fields.
 */
namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeDecimalDefinition : GenInfoDefinition
    {
        internal GenInfoOfTypeDecimalDefinition(int genInfoInternalId) : base(genInfoInternalId)
        {
        }

        public override GenInfoType Type
        {
            get { return GenInfoType.Decimal; }
        }
    }
}
