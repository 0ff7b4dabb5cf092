/*
 * Field kinds: text and choice kinds first, then Date, Decimal, Integer and Logical.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum FieldType
    {
        Text,
        OneFromMany,
        OneFromManySearch,
        ManyFromMany,
        Wholesaler,

        Date,
        Decimal,
        Integer,
        Logical
    }
}
