/*
 * Contract for filling a new T from the columns of one data record.
 */
using System.Data;

namespace Ixritec.Sync.CommonImplementations.Database
{
    public interface IAutoTransformer
    {
        T Transform<T> (IDataRecord dataRecord) where T : new ();
    }
}
