namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    /// <summary>
    /// Composite key of a stored general information answer: the question together with the
    /// second reference (RefId2) it answers.
    /// </summary>
    public struct GenInfoPrimaryKey
    {
        internal GenInfoPrimaryKey(int genInfoInternalId, string refId2) : this() { GenInfoInternalId = genInfoInternalId; RefId2 = refId2; }

        public int GenInfoInternalId { get; set; }

        public string RefId2 { get; set; }
    }
}
