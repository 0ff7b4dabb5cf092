namespace Ixritec.BusinessLayer.Groups
{
    /// <summary>
    /// A group definition (GroupDefinition.GRP_ID) that customers, products or users belong to.
    /// </summary>
    public abstract class Group
    {
        protected Group(int groupId)
        {
            GroupInternalId = groupId;
        }

        public int GroupInternalId { get; private set; }
    }
}
