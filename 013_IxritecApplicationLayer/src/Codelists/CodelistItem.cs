/*
 * Wraps one codelist item for the application layer and serves its value, integer, decimal,
 * sequence number and internal id through an external-item interface. An instance is built either
 * from a business-layer item, which is wrapped in BlWrapperCodelistItem and also kept directly, or
 * from an external item, in which case no business-layer item is kept. The members that need the
 * business-layer item react differently when it is absent: BlCodelistItem throws, Flags returns a
 * fresh Flags built from 0, and Color leaves its own color null. Equality combines the internal id
 * with the business-layer item's type.
 */
using System;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using BlCodelists = Ixritec.BusinessLayer.Codelists;
using Ixritec.ApplicationLayer.Core.ColorPalettes;

namespace Ixritec.ApplicationLayer.Codelists
{
    public class CodelistItem : Activities.DefaultActivityTypeSelector.ICodelistItem
    {
        #region fields
        /// <summary>
        /// Every value read (Value, IntegerValue, DecimalValue, SequenceNumber,
        /// CodelistItemInternalId) goes through this field, which both constructors set.
        /// </summary>
        private readonly Activities.ExternalActivitySupport.ICodelistItem _codelistItem;
        /// <summary>
        /// Stays null when the instance comes from the external-item constructor. Every member
        /// below that reads it has to handle that case.
        /// </summary>
        private readonly BlCodelists.CodelistItem _blCodelistItem;
        #endregion
        #region Constructors

        /// <summary>
        /// Keeps the business-layer item twice: wrapped, for the shared value reads, and raw, for
        /// BlCodelistItem, Flags, Color and Equals.
        /// </summary>
        internal CodelistItem(BlCodelists.CodelistItem codelistItem)
        {
            _codelistItem = new BlWrapperCodelistItem(codelistItem);
            _blCodelistItem = codelistItem;
        }

        /// <summary>
        /// Leaves _blCodelistItem null, so BlCodelistItem throws for this instance and Flags and
        /// Color fall back.
        /// </summary>
        internal CodelistItem(Activities.ExternalActivitySupport.ICodelistItem codelistItem)
        {
            _codelistItem = codelistItem;
        }

        #endregion

        #region Methods

        public string Value => _codelistItem.Value;


        public int? IntegerValue => _codelistItem.IntegerValue;

        public int? SequenceNumber => _codelistItem.SequenceNumber;

        public int CodelistItemInternalId => _codelistItem.CodelistItemInternalId;

        /// <summary>
        /// The explicit interface members forward to the public properties, so both access paths
        /// return the same value.
        /// </summary>
        int Activities.DefaultActivityTypeSelector.ICodelistItem.CodelistItemInternalId => this.CodelistItemInternalId;

        int? Activities.DefaultActivityTypeSelector.ICodelistItem.SequenceNumber => this.SequenceNumber;

        internal BlCodelists.CodelistItem BlCodelistItem
        {
            get 
            {
                // Only instances built from a business-layer item pass this check. Callers must
                // not read it on externally built items.
                if (_blCodelistItem == null)
                {
                    throw new InvalidOperationException();
                }
                return _blCodelistItem; 
            }
        }

        internal BusinessLayer.Infrastructure.Flags Flags
        {
            get
            {
                // Unlike BlCodelistItem, a missing business-layer item does not throw here. The
                // caller gets a new Flags built from 0 each time.
                if (_blCodelistItem == null)
                {
                    return new BusinessLayer.Infrastructure.Flags(0);
                }
                return _blCodelistItem.Flags;
            }
        }

        /// <summary>
        /// The getter passes the wrapped value through unchanged. The digit and decimal-place
        /// limits are only declared by these attributes.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalValue => _codelistItem.DecimalValue;

        /// <summary>
        /// A new CodelistColor is built on every read. Color is null for externally built items,
        /// and DefaultColor always comes from the palette manager.
        /// </summary>
        public CodelistColor Color => new CodelistColor()
        {
            Color = _blCodelistItem?.Color,
            DefaultColor = GetCodelistColorType(),
        };

        /// <summary>
        /// Passes this instance to the CodelistColorManager singleton, which chooses the palette.
        /// </summary>
        public ColorPalette? GetCodelistColorType() => CodelistColorManager.Instance.GetCodelistColor(this);

        public override bool Equals(object obj)
        {
            // Anything that is not a CodelistItem, null included, compares unequal.
            bool flag = false;
            var objCodelistItem = obj as CodelistItem;
            if(objCodelistItem != null)
            {
                // Reads the business-layer item on both sides. An item built from an external
                // item has no type, so it only matches another item that also has none.
                flag = this.CodelistItemInternalId == objCodelistItem.CodelistItemInternalId
                    && this._blCodelistItem?.Type == objCodelistItem._blCodelistItem?.Type;
            }
            return flag;
        }


        #endregion
    }
}
