/*
 * Kinds of customer field, where the last two members take the implicit values 4 and 5.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerFieldType
    {
        Codelist = 0,
        Text = 1,
        Integer = 2,
        Decimal = 3,
        SalesTeamAssignment,
        ClassificationNode,
    }
}
