/*
 * Decides whether a database can be upgraded and what upgrade level it is at, handling two
 * schemas: a DatabaseInfo table, and an older _dbinfo table with a textual and a numeric version
 * column. Both methods first call ExistTableDatabaseInfo, which checks once and caches the answer
 * in a field, so that answer comes from the connection of the first call on this instance. Each
 * query opens its own Database on a new connection, sets the session busy timeout, and runs inside
 * Task.Run so the synchronous work happens on a pool thread; results leave the lambda through a
 * captured local.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Database = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers.Database;
using System.IO;
using Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Infrastructure
{
    class DbInfo
    {
        /// <summary>
        /// Compared through ToVersion, so it stands for 70003.
        /// </summary>
        internal const string FirstDbVersionWhichSupportUpgrade = "7.3";
        internal const string TestSitePrefix = "IntegrationTests_";

        private const string GetDbVersionStatement = @"
      select DB_VERSION from _dbinfo";

        private const string GetDbUpgradeVersionStatement = @"
      select UPGRADE_VERSION from _dbinfo";

        private const string ExistsDatabaseInfoStatement = @"
      SELECT 1 
      FROM sqlite_master 
      WHERE type='table' 
        AND name='DatabaseInfo'";

        private const string GetDbUpgradeAndBugFixVersionStatement = @"
      select DI_Version, DI_BugfixVersion from DatabaseInfo";

        /// <summary>
        /// Null until the first check; afterwards fixed for the lifetime of this instance.
        /// </summary>
        private bool? _existDatabaseInfoTable;

        internal async Task<bool> IsDbVersionValidAsync(IDbConnectionFactory connectionFactory, string connectionString,
            string key)
        {
            bool result = false;
            await Task.Run(() =>
            {
                // A DatabaseInfo table alone counts as valid; only databases without it are
                // checked against the 7.3 minimum, e.g. DB_VERSION 7.10 gives 70010 >= 70003 and
                // passes, while 7.2 gives 70002 and fails.
                if (ExistTableDatabaseInfo(connectionFactory, connectionString, key))
                {
                    result = true;
                    return;
                }

                using (Database database = new Database(connectionFactory.Create(connectionString), key))
                {
                    ApplicationSessionContext.Instance.SetBusyTimeout(database);
                    string version = database.ExecuteScalar<string>(GetDbVersionStatement);
                    result = ToVersion(version) >= ToVersion(FirstDbVersionWhichSupportUpgrade);
                    return;
                }
            });
            return result;
        }

        internal async Task<DbUpgradeVersion> GetUpgradeVersion(IDbConnectionFactory connectionFactory,
            string connectionString, string key)
        {
            DbUpgradeVersion result = new DbUpgradeVersion{Version = 0, BugFixVersion = 0};

            await Task.Run(() =>
            {
                if (ExistTableDatabaseInfo(connectionFactory, connectionString, key))
                {
                    using (Database database = new Database(connectionFactory.Create(connectionString), key))
                    {
                        ApplicationSessionContext.Instance.SetBusyTimeout(database);
                        using (var row =
                            database.ExecuteQueryTopOne(GetDbUpgradeAndBugFixVersionStatement))
                        {
                            // Value throws when a column is NULL, and that exception propagates
                            // out of this branch, unlike the old-table branch below, which catches
                            // everything.
                            int upgradeVersion = row.GetIntValue("DI_Version").Value;
                            int bugFixUpgradeVersion = row.GetIntValue("DI_BugfixVersion").Value;
                            result = new DbUpgradeVersion {Version = upgradeVersion, BugFixVersion = bugFixUpgradeVersion};
                            return;
                        }
                    }
                }

                try
                {
                    using (Database database = new Database(connectionFactory.Create(connectionString), key))
                    {
                        ApplicationSessionContext.Instance.SetBusyTimeout(database);
                        int upgradeVersion = database.ExecuteScalar<int>(GetDbUpgradeVersionStatement);
                        result = new DbUpgradeVersion {Version = upgradeVersion, BugFixVersion = 0};
                    }
                }
                catch
                {
                    // Any failure while reading the old table reports version 0 with bug fix 0.
                    result = new DbUpgradeVersion { Version = 0, BugFixVersion = 0 };
                }
            });
            return result;
        }

        private int ToVersion(string version)
        {
            int result;
            string[] versionParts = version.Split('.');

            if (versionParts.Length == 2)
            {
                // Major times 10000 plus minor, e.g. 7.3 gives 70003; the ordering holds while the
                // minor part stays below 10000, and non-numeric parts make int.Parse throw
                // FormatException.
                result = int.Parse(versionParts[0]) * 10000 + int.Parse(versionParts[1]);
            }
            else
            {
                throw new InvalidDataException("Invalid version.");
            }

            return result;
        }

        private bool ExistTableDatabaseInfo(IDbConnectionFactory connectionFactory, string connectionString,
            string key)
        {
            if (!_existDatabaseInfoTable.HasValue)
            {
                using (Database database = new Database(connectionFactory.Create(connectionString), key))
                {
                    ApplicationSessionContext.Instance.SetBusyTimeout(database);
                    // A returned row yields a non-null value, so HasValue is taken to mean the
                    // table exists.
                    _existDatabaseInfoTable =
                        database.ExecuteScalar<int?>(ExistsDatabaseInfoStatement).HasValue;
                }
            }

            return _existDatabaseInfoTable.Value;
        }
    }
}
