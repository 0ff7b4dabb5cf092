/*
 * Three strings for a custom base-price query: the statement and two field names. A default
 * instance leaves all three null.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    internal struct CompensationCustomBasePriceSqlParameters
    {
        internal string SqlStatement;
        internal string SqlProductField;
        internal string SqlBasePriceField;
    }
}
