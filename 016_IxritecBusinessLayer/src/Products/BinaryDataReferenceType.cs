/*
 * Single internal reference kind; Product has the fixed value 3.
 */
namespace Ixritec.BusinessLayer.Products
{
    internal enum BinaryDataReferenceType
    {
        Product = 3
    }
}
