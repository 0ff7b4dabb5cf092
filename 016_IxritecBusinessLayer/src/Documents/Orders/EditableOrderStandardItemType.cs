/*
 * Order item type whose setter stores the new type and reports it through the callback given at
 * construction; the getter just returns the stored ItemValue.
 */
using System;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class EditableOrderStandardItemType : OrderStandardItemType
    {
        private readonly Action<CodelistItem> _setType;

        public EditableOrderStandardItemType(CodelistItem itemValue, Action<CodelistItem> setType) : base(itemValue, false)
        {
            _setType = setType;
        }

        /// <summary>
        ///     Tip artikla
        /// </summary>
        public CodelistItem Value
        {
            get
            {
                return ItemValue;
            }

            set
            {
                ItemValue = value;
                // A null callback is skipped, so the setter then only stores the value.
                _setType?.Invoke(value);
            }
        }
    }
}
