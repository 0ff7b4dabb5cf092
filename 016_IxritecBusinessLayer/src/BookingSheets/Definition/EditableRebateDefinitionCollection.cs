/*
 * Holds the editable rebate definitions of one product group within a booking sheet order.
 * LoadItems must be called first: it builds the list once, taking the keys from a
 * BookingSheetRebateCollection and wrapping each in an EditableRebateDefinition bound to the
 * order, then marks the collection loaded. The properties and index access throw
 * InvalidOperationException until then. The internal lists let order code pick out definitions
 * changed against either baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class EditableRebateDefinitionCollection : RebateDefinitionCollection
    {
        private List<EditableRebateDefinition> _allEditableRebateDefinitions = null;
        private readonly BookingSheetOrder _bookingSheetOrder;
        private readonly BookingSheetProductGroup _bookingSheetProductGroup;
        private bool _isLoaded = false;

        public override bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }
        }

        /// <summary>
        /// Definitions whose value differs from DbInitValue; the returned list is a fresh copy, so
        /// altering it does not alter the collection, though its items are shared.
        /// </summary>
        internal List<EditableRebateDefinition> ChangedEditableRebateDefinitions
        {
            get
            {
                if (!IsLoaded)
                {
                    throw new InvalidOperationException();
                }
                return _allEditableRebateDefinitions.Where(x => x.WasDbValueChanged).ToList();
            }
        }

        /// <summary>
        /// Definitions whose value differs from ObjectInitValue, that is, changed since the last
        /// object checkpoint.
        /// </summary>
        internal List<EditableRebateDefinition> UpdatedObjectEditableRebateDefinitions
        {
            get
            {
                if (!IsLoaded)
                {
                    throw new InvalidOperationException();
                }
                return _allEditableRebateDefinitions.Where(x => x.WasChanged).ToList();
            }
        }

        internal List<EditableRebateDefinition> AllEditableRebateDefinitions
        {
            get
            {
                if (!IsLoaded)
                {
                    throw new InvalidOperationException();
                }
                return _allEditableRebateDefinitions.ToList();
            }
        }

        internal EditableRebateDefinitionCollection(BookingSheetProductGroup bookingSheetProductGroup, BookingSheetOrder bookingSheetOrder)
        {
            _bookingSheetProductGroup = bookingSheetProductGroup;
            _bookingSheetOrder = bookingSheetOrder;
        }

        /// <summary>
        /// Calling this again reuses the list built the first time, so edits already made to its
        /// items are kept.
        /// </summary>
        public override IEnumerable<int> LoadItems()
        {
            InitProductGroup();
            _isLoaded = true;
            return _allEditableRebateDefinitions.Select(x => x.RebateInternalId);
        }

        public override int Count
        {
            get 
            {
                if (!IsLoaded)
                {
                    throw new InvalidOperationException();
                }
                return _allEditableRebateDefinitions.Count;  
            }
        }

        public override RebateDefinition GetRebateDefinitionAtIntex(int index)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }
            return _allEditableRebateDefinitions[index];
        }

        public override IEnumerator<RebateDefinition> GetEnumerator()
        {
            return _allEditableRebateDefinitions.GetEnumerator();
        }

        /// <summary>
        /// Needs a non-null order, whose id is passed both to the key query and to each new
        /// definition.
        /// </summary>
        private void InitProductGroup()
        {
            if (_allEditableRebateDefinitions == null)
            {
                BookingSheetRebateCollection bookingSheetProducts = new BookingSheetRebateCollection(_bookingSheetProductGroup, this._bookingSheetOrder.BookingSheetOrderInternalId);
                this._allEditableRebateDefinitions = bookingSheetProducts.LoadItems().Select(pk => new EditableRebateDefinition(_bookingSheetProductGroup, pk, _bookingSheetOrder.BookingSheetOrderInternalId)).ToList();
            }
        }
    }
}
