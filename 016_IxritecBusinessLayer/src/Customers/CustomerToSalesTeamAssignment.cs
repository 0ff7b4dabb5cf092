/*
 * Represents one entry of a customer modification request that assigns the customer to a sales
 * team or removes it from one. The loading constructor reads the Unassign and ApprovalRequired
 * flags from CustomerModificationRequestSTAssignment for a request id and sales team id pair. The
 * other constructor builds an unsaved entry from a SalesTeam object. The change is carried by
 * Assigned and SalesTeam rather than by string values, so OldDbValue and NewDbValue are null and
 * InitValues refuses to run.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using System;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerToSalesTeamAssignment : CustomerModification
    {
        private const string CustomerToSalesTeamAssignmentStatement =
        @"
         select CustomerModificationRequestSTAssignment.CMRSTA_Unassign as Unassign,
                CustomerModificationRequestSTAssignment.CMRSTA_ApprovalRequired as ApprovalRequired
         from CustomerModificationRequestSTAssignment 
         where CustomerModificationRequestSTAssignment.CMR_ID = @cmrId
           and CustomerModificationRequestSTAssignment.ST_ID = @stId";

        /// <summary>
        /// salesTeamId.Value is read for the query, so a null id throws before any database access.
        /// The base receives requiresApproval false, which the stored flag then overwrites.
        /// </summary>
        internal CustomerToSalesTeamAssignment(int customerModificationRequestInternalId, int? salesTeamId)
            : base (CustomerField.SalesTeamAssignment, false)
        {
            var db = DatabaseContext.Current.Database;
            this.ModifiedField = CustomerField.SalesTeamAssignment;
            this.SalesTeamId = salesTeamId;
            using (DbDataReaderRow readerRow = db.ExecuteQueryTopOne(
                                                CustomerToSalesTeamAssignment.CustomerToSalesTeamAssignmentStatement,
                                                true,
                                                new DbIntParameter("cmrId", customerModificationRequestInternalId),
                                                new DbIntParameter("stId", salesTeamId.Value)))
            {
                if (readerRow == null)
                {
                    // Thrown when the request has no row for this sales team.
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(readerRow);
            }
        }

        internal CustomerToSalesTeamAssignment(CustomerField customerField, bool requiresApproval, SalesTeam salesTeam, bool assigned)
            : base(customerField, requiresApproval)
        {
            this.ModifiedField = CustomerField.SalesTeamAssignment;
            this.SalesTeam = salesTeam;
            this.Assigned = assigned;
            // salesTeam must be non-null; its id is copied into SalesTeamId.
            this.SalesTeamId = salesTeam.SalesTeamInternalId;
        }

        public override CustomerFieldType Type
        {
            get
            {
                return CustomerFieldType.SalesTeamAssignment;
            }
        }

        public bool Assigned { get; internal set; }

        internal override string OldDbValue
        {
            get
            {
                return null;
            }
        }

        internal override string NewDbValue
        {
            get
            {
                return null;
            }
        }
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Assigned is the inverse of the stored flag: a row with Unassign true loads as
            // Assigned false.
            this.Assigned = !dataReaderRow.GetBoolValue("Unassign").Value;
            this.RequiresApproval = dataReaderRow.GetBoolValue("ApprovalRequired").Value;
            // SalesTeam is constructed only when an id was supplied.
            if(this.SalesTeamId.HasValue)
            {
                this.SalesTeam = new SalesTeam(this.SalesTeamId.Value);
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, because this modification has no old or new string
        /// value to initialise.
        /// </summary>
        internal override void InitValues(string oldValue, string newValue)
        {
            throw new NotSupportedException();
        }
    }
}
