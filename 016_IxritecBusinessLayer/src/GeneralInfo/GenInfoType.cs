/*
 * General info value kinds, numbered 0 to 8 in declaration order.
 */
using System;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public enum GenInfoType
    {
        Customer,
        Product,
        Decimal,
        Date,
        ManyFromMany,
        OneFromMany,
        Text,
        Logical,
        Contact,
    }
}
