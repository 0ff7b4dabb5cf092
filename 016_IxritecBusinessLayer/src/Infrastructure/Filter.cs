/*
 * Carries a SQL where clause with its parameters and an integer Id. The Id is the hash of an
 * identifying string, which defaults to the clause text itself.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class Filter
    {
        internal Filter(string whereStatement, params DbParameter[] parameters) : this(whereStatement, whereStatement, parameters)
        {
        }

        internal Filter(string whereStatement, string id, params DbParameter[] parameters)
        {
            WhereStatement = whereStatement;
            Parameters = parameters;

            // Uses string GetHashCode, so equal id strings give equal Ids, but different strings
            // are not guaranteed different Ids.
            Id = id.GetHashCode();
        }

        internal string WhereStatement { get; set; }

        internal IEnumerable<DbParameter> Parameters { get; set; }

        internal int Id { get; private set; }
    }
}
