/*
 * Single internal data kind; Image has the fixed value 2.
 */
namespace Ixritec.BusinessLayer.Products
{
    internal enum BinaryDataType
    {
        Image = 2
    }
}
