/*
 * Base price algorithm choice: General (0, the default) or Custom.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal enum ProductBasePriceAlgorithm
    {
        General,
        Custom
    }
}
