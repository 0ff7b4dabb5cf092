/*
 * Shows an order item's unit as a read-only ProductPackage pick-list field. Each GetField overload
 * does the same work on its own kind of item, and a null unit gives no field. GetFieldAsync throws
 * NotSupportedException, so this type has no async field.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Order item field type for the ordered unit (product package), shown read-only.
    /// </summary>
    internal class PackageOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        internal PackageOrderItemFieldType()
            : base("Package")
        {
        }

        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            OneFromManyField<ProductPackage> field = null;
            var unit = orderItem.BlIReadOnlyOrderItem.Unit;

            if (unit != null)
            {
                field = new OneFromManyField<ProductPackage>(new ProductPackage(unit), OneFromManyFieldName.ProductPackage);
            }

            return field;
        }

        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            OneFromManyField<ProductPackage> field = null;
            // readOnly is not checked, so even an editable item gets a field the user cannot
            // change.
            var unit = orderItem.BlEditableOrderItem.Unit;

            if (unit != null)
            {
                field = new OneFromManyField<ProductPackage>(new ProductPackage(unit), OneFromManyFieldName.ProductPackage);
            }

            return field;
        }

        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            throw new NotSupportedException();
        }
    }
}
