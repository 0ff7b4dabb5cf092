/*
 * Builds extra SQL conditions for loading operation logs. One condition limits the operation code
 * to a given set, and another matches a single referenced resource id. Each call registers its
 * condition with the base builder through AddFilter, so several calls can be combined.
 */
using System;
using System.Linq;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.OperationLogs
{
    public class OperationLogCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OperationLogCodeMacro = "%OperationLogCode%";

        const string OnlyOperationLogsWithCodesStatement = @"
         and OperationLog.OC_ID in (%OperationLogCode%)";

        const string OnlyOperationLogsWithRefIdStatement = @"
         and OperationLog.OC_RefID = @refId";

        public void FilterOperationLogsWithCodes(params OperationCode[] operation)
        {
            // Each code is cast to its integer value, and the values are joined with ", " in place
            // of the macro, so codes 3 and 7 give "in (3, 7)".
            AddFilter(new Filter(OnlyOperationLogsWithCodesStatement.Replace(OperationLogCodeMacro,
                                                                             String.Join(", ", operation.Select(x => (int)x)))));
        }

        public void FilterOperationLogsWithRefId(int refInternalId)
        {
            // The reference id is passed as a bound parameter rather than written into the SQL
            // text.
            AddFilter(new Filter(OnlyOperationLogsWithRefIdStatement,
                                 new DbIntParameter("refId", refInternalId)));
        }
    }
}
