/*
 * Definition the factory builds for the DAT prefix. It adds only GenInfoType.Date to the base
 * fields.
 */
namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeDateDefinition : GenInfoDefinition
    {
        internal GenInfoOfTypeDateDefinition(int genInfoInternalId) : base(genInfoInternalId)
        {
        }

        public override GenInfoType Type
        {
            get { return GenInfoType.Date; }
        }
    }
}
