/*
 * Holds a sort field and its direction as plain strings, settable only within the assembly.
 */
namespace Ixritec.BusinessLayer.Products
{
    internal class ProductSortingInternal
    {
        internal ProductSortingInternal(string field, string direction)
        {
            Field = field;
            Direction = direction;
        }

        public string Field { get; internal set; }
        public string Direction { get; internal set; }
    }
}
