/*
 * Maps customer approval processing statuses to the text stored in the database and back, using
 * one static table for both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Customers
{
    internal class CustomerApprovalProcessingStatusToDbValueConverter
    {
        internal string Convert(CustomerApprovalProcessingStatus approvalStatus)
        {
            // The indexer throws KeyNotFoundException for a status value that has no entry in
            // Items.
            return Items[approvalStatus];
        }

        internal CustomerApprovalProcessingStatus Convert(string approvalStatus)
        {
            // Matching ignores case, so "partly PROCESSED" yields PartlyProcessed; unknown or null
            // text matches nothing and First throws InvalidOperationException.
            return Items.First(x => string.Compare(approvalStatus, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }

        private static readonly Dictionary<CustomerApprovalProcessingStatus, string> Items = new Dictionary<CustomerApprovalProcessingStatus, string>
        {
            { CustomerApprovalProcessingStatus.Created, Created },
            { CustomerApprovalProcessingStatus.PartlyProcessed, PartlyProcessed },
            { CustomerApprovalProcessingStatus.Processed, Processed }
        };

        private const string Created = "Created";
        private const string PartlyProcessed = "Partly processed";
        private const string Processed = "Processed";
    }
}
