using System;
using System.ComponentModel.DataAnnotations;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// The editable compensation item batch.
    /// </summary>
    public class EditableCompensationItemBatch
    {
        /// <summary>
        /// Copies the batch number, quantity and best before date from the business layer batch, so
        /// later edits here do not touch that object.
        /// </summary>
        internal EditableCompensationItemBatch(BusinessLayer.Documents.Compensations.EditableCompensationItemBatch editableCompensationItemBatch)
        {
            BatchNumber = editableCompensationItemBatch.BatchNumber;
            Quantity = editableCompensationItemBatch.Quantity;
            BestBeforeDate = editableCompensationItemBatch.BestBeforeDate;
        }

        internal EditableCompensationItemBatch()
        {
        }

        /// <summary>
        /// Gets or sets the batch number.
        /// </summary>
        [StringLength(40)]
        public string BatchNumber { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Gets or sets the best before date.
        /// </summary>
        public DateTime? BestBeforeDate { get; set; }

        /// <summary>
        /// Returns a new instance with the same values, so a change to the copy leaves this batch
        /// unchanged.
        /// </summary>
        internal EditableCompensationItemBatch Copy()
        {
            return new EditableCompensationItemBatch
            {
                BatchNumber = BatchNumber,
                Quantity = Quantity,
                BestBeforeDate = BestBeforeDate
            };
        }
    }
}
