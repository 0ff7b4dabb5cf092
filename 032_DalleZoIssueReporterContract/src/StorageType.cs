/*
 * Kinds of storage a connection can target; Azure is the default, 0.
 */
namespace DalleZo.IssueReporter.Contract
{
    public enum StorageType
    {
        Azure,
        Amazon,
        OnPremise
    }
}
