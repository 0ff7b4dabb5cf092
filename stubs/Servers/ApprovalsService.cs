// Stand-in for the customer change approvals count (webconsole/restapi/api/CustomerChangeManagement/UserPendingCount): counts the synchronised change requests awaiting approval in data/sync.db.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class ApprovalsService
    {
        private const string UserPendingCountPath = "/webconsole/restapi/api/CustomerChangeManagement/UserPendingCount";
        private const string Table = "CustomerModificationRequest";
        private const string AwaitingApproval = "Awaiting approval";

        private readonly string _dataFolder;
        private readonly string _databasePath;

        public ApprovalsService(string dataFolder)
        {
            _dataFolder = dataFolder;
            _databasePath = Path.Combine(dataFolder, "sync.db");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(UserPendingCountPath, UserPendingCountAsync);
        }

        /// <summary>
        /// A bare integer: the change requests (uploaded by synchronisation) awaiting approval that
        /// the session's user did not issue.
        /// </summary>
        private Task UserPendingCountAsync(HttpContext context)
        {
            var session = DataFiles.GetSession(_dataFolder, context);
            if (session == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return Task.CompletedTask;
            }
            long count = 0;
            if (File.Exists(_databasePath))
            {
                using (var database = new ServerDatabase(_databasePath))
                {
                    if (database.Tables().Exists(x => string.Equals(x, Table, StringComparison.OrdinalIgnoreCase)))
                    {
                        count = (long)database.Query("SELECT COUNT(*) FROM " + Table + " WHERE CMR_ApprovalStatus = @status COLLATE NOCASE"
                            + " AND (CMR_IssuedBy IS NULL OR CAST(CMR_IssuedBy AS TEXT) <> @user)",
                            new KeyValuePair<string, object>("@status", AwaitingApproval),
                            new KeyValuePair<string, object>("@user", session.UserInternalId))[0][0].Value;
                    }
                }
            }
            context.Response.ContentType = "text/plain";
            return context.Response.WriteAsync(count.ToString(CultureInfo.InvariantCulture));
        }
    }
}
