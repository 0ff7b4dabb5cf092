/*
 * Database parameter value types, explicitly coded 0 to 9 from Bool to BigInt.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    public enum DbParameterType
    {
        Bool = 0,
        Integer = 1,
        Double = 2,
        Text = 3,
        Blob = 4,
        DateTime = 5,
        Guid = 6,
        Decimal = 7,
        Date = 8,
        BigInt = 9,
    }
}
