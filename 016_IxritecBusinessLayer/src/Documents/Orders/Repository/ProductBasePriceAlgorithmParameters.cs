/*
 * Pairs a base price algorithm with a custom id; a default instance means General with a null id.
 */
namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal struct ProductBasePriceAlgorithmParameters
    {
        internal ProductBasePriceAlgorithm ProductBasePriceAlgorithm;
        internal string CustomId;
    }
}
