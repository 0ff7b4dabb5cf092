/*
 * Maps ContractStatus values to the text stored in the database and back, using one dictionary for
 * both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.BusinessLayer.Contracts
{
    internal class ContractStatusToDbValueConverter
    {
        private const string Draft = "Draft";
        private const string Submitted = "Submitted";
        private const string Rejected = "Rejected";
        private const string Signed = "Signed";
        private const string Active = "Active";
        private const string Inactive = "Inactive";

        /// <summary>
        /// Each status has one text, and the reverse lookup relies on these texts being distinct.
        /// </summary>
        private static readonly Dictionary<ContractStatus, string> Items = new Dictionary<ContractStatus, string>
        {
            { ContractStatus.Draft,     Draft },
            { ContractStatus.Submitted, Submitted },
            { ContractStatus.Rejected,  Rejected },
            { ContractStatus.Signed,    Signed },
            { ContractStatus.Active,    Active },
            { ContractStatus.Inactive,  Inactive },
        };

        /// <summary>
        /// Throws KeyNotFoundException for a status not listed in Items.
        /// </summary>
        internal string Convert(ContractStatus status)
        {
            return Items[status];
        }

        internal ContractStatus Convert(string status)
        {
            // Compares ignoring case, so "draft" and "DRAFT" both give ContractStatus.Draft.
            // Unknown or null text finds no match, and First throws InvalidOperationException.
            return Items.First(x => string.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
