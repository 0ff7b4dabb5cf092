/*
 * Definition the factory builds for the LOG prefix. It adds only GenInfoType.Logical to the base
 * fields.
 */
namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeLogicalDefinition : GenInfoDefinition
    {
        internal GenInfoOfTypeLogicalDefinition(int genInfoInternalId) : base(genInfoInternalId)
        {
        }

        public override GenInfoType Type
        {
            get { return GenInfoType.Logical; }
        }
    }
}
