/*
 * Wraps a business-layer sales team for the application layer, forwarding its internal id, id and
 * name, and exposing the wrapped object itself. Equality and hashing both rest on the internal id
 * alone, so two wrappers around different business objects that share an internal id count as
 * equal.
 */
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.SalesTeams
{
    public class SalesTeam: Activities.DefaultActivityTypeSelector.ISalesTeam
    {
        private readonly BusinessLayer.SalesTeams.SalesTeam _salesTeam;

        internal SalesTeam(BusinessLayer.SalesTeams.SalesTeam salesTeam)
        {
            _salesTeam = salesTeam;
        }

        public int SalesTeamInternalId
        {
            get { return _salesTeam.SalesTeamInternalId; }
        }

        public string Id
        {
            get { return _salesTeam.Id; }
        }

        public string Name
        {
            get { return _salesTeam.Name; }
        }

        public BusinessLayer.SalesTeams.SalesTeam BlSalesTeam
        {
            get { return _salesTeam; }
        }

        /// <summary>
        /// The explicit interface member reads through BlSalesTeam, so it gives the same value as
        /// the public SalesTeamInternalId property.
        /// </summary>
        int Activities.DefaultActivityTypeSelector.ISalesTeam.SalesTeamInternalId
        {
            get { return BlSalesTeam.SalesTeamInternalId; }
        }

        /// <summary>
        /// Only another SalesTeam can be equal; an object of any other type, or null, yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equals = false;
            var other = obj as SalesTeam;

            if (other!=null)
            {
                equals = other.BlSalesTeam.SalesTeamInternalId == _salesTeam.SalesTeamInternalId;
            }

            return equals;
        }

        public override int GetHashCode()
        {
            // A null wrapped team hashes to 0.
            return _salesTeam?.SalesTeamInternalId.GetHashCode() ?? 0;
        }
    }
}
