/*
 * Change kinds a row can belong to when written to a package.
 */
namespace Ixritec.Sync.DataWriting.XmlWriting
{
    public enum DataType
    {
        Insert,
        
        Update,
        
        InsertUpdate,
        
        Delete
    }
}
