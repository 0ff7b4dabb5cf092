/*
 * Kinds of customer field, from codelist and scalar types to team and classification.
 */
namespace Ixritec.ApplicationLayer.Customers
{
    public enum CustomerFieldType
    {
        Codelist,
        Text,
        Integer,
        Decimal,
        SalesTeamAssignment,
        ClassificationNode
    }
}
