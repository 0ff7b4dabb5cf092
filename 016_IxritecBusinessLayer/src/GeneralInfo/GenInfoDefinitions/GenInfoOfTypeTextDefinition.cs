/*
 * Definition the factory builds for the TXT prefix. It adds only GenInfoType.Text to the base
 * fields.
 */
namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeTextDefinition : GenInfoDefinition
    {
        internal GenInfoOfTypeTextDefinition(int genInfoInternalId) : base(genInfoInternalId)
        {
        }

        public override GenInfoType Type
        {
            get { return GenInfoType.Text; }
        }
    }
}
