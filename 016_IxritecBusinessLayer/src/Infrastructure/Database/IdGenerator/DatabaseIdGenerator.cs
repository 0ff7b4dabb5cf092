/*
 * Hands out new primary-key values for the tables described by DatabaseTable, using the scheme
 * named by the table's IdGenerationType. For TabId tables it reads a per-device counter row from
 * TABID and returns its ActualId: the Generate methods then write ActualId + 1 back, while the
 * GetNext methods only read and do not advance it. TabIdWithPrefix tables use the same counter,
 * with the value appended to a prefix read from TabIDConfig. MaxPlusOne tables get the column's
 * current maximum plus one, limited to rows with the given parent key values when the key has
 * several columns. Every query goes through DatabaseContext.Current.Database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator
{
    internal class DatabaseIdGenerator
    {
        /// <summary>
        /// Lookups are keyed by the key column name (PrimaryKeys[0]), not the table name. Rows
        /// whose ActualId has reached TB_MAXID fail the range filter, so once one range is used up
        /// the next row in ActualId order takes over.
        /// </summary>
        private const string GetNewTabIdSqlStatement = @"
         select TABID.TB_ID as InternalId,
                TABID.TB_ACTUALID as ActualId
         from TABID 
         where TABID.DEV_ID = @dev_id
           and TABID.TB_NAME = @tb_name
           and TABID.TB_ACTUALID >= TABID.TB_MINID 
           and TABID.TB_ACTUALID < TABID.TB_MAXID
         order by TABID.TB_ACTUALID limit 1";

        /// <summary>
        /// Advances exactly one counter row, chosen by its TB_ID (InternalId), so other ranges for
        /// the same column are left untouched.
        /// </summary>
        private const string UpdateTabIdSqlStatement = @"
         update TABID
            set TB_ACTUALID = @new_id
         where TB_ID = @tb_id";

        /// <summary>
        /// Prefixes are keyed by key column name only, so all devices share them.
        /// </summary>
        private const string GetPrefixTabIdSqlStatement = @"
         select TabIDConfig.TBC_Prefix as Prefix
           from TabIDConfig 
          where TabIDConfig.TB_NAME = @tb_name";

        /// <summary>
        /// Device internal id captured at construction; it scopes every TABID lookup, so each
        /// device draws from its own counter rows.
        /// </summary>
        private readonly int _internalIdDevice;

        internal DatabaseIdGenerator(Device device)
        {
            _internalIdDevice = device.DeviceInternalId;
        }

        /// <summary>
        /// Reads the next value without using it up, so repeated calls return the same number until
        /// GenerateTabId runs. Returns -1 when the table is not a single-key TabId table or no
        /// counter row is in range.
        /// </summary>
        internal int GetNextTabId(DatabaseTable databaseTable)
        {
            int? result = null;

            if (databaseTable.IdGenerationType == IdGenerationType.TabId && databaseTable.PrimaryKeys.Count() == 1)
            {
                result = GetNextTabIdPrivate(databaseTable);
            }

            return result ?? -1;
        }

        /// <summary>
        /// Uses up the next value: a counter at 500 returns 500 and is left at 501. Throws
        /// InvalidDataException when the table is of the wrong kind; GenerateTabIdPrivate throws
        /// when no counter row is in range.
        /// </summary>
        internal int GenerateTabId(DatabaseTable databaseTable)
        {
            int? result = null;

            if (databaseTable.IdGenerationType == IdGenerationType.TabId && databaseTable.PrimaryKeys.Count() == 1)
            {
                result = GenerateTabIdPrivate(databaseTable);
            }

            if (result == null)
            {
                throw new InvalidDataException("Insert parameters are incorrect !");
            }

            return result ?? -1;
        }

        internal int GenerateMaxPlusOneId(DatabaseTable databaseTable, params int[] internalIdParent)
        {
            int? result = null;

            if (databaseTable.IdGenerationType == IdGenerationType.MaxPlusOne)
            {
                if (databaseTable.PrimaryKeys.Count() == 1)
                {
                    string sqlStatement = string.Format("select (COALESCE(max({0}), 0) + 1) ", databaseTable.PrimaryKeys[0]);
                    sqlStatement = sqlStatement + string.Format("from {0}", databaseTable.TableName);

                    result = DatabaseContext.Current.Database.ExecuteScalar<int>(sqlStatement, true);
                }
                else if (databaseTable.PrimaryKeys.Count() > 1 && databaseTable.PrimaryKeys.Count() - 1 == internalIdParent.Count())
                {
                    string sqlStatement = string.Format("select (COALESCE(max({0}), 0) + 1) ", databaseTable.PrimaryKeys[databaseTable.PrimaryKeys.Count() - 1]);
                    sqlStatement = sqlStatement + string.Format("from {0} ", databaseTable.TableName);

                    // A constant-true condition lets every parent filter be appended the same way,
                    // with a leading "and".
                    sqlStatement = sqlStatement + "where 1 = 1 ";

                    string parameterName = "@internalIdParent";

                    for (int i = 0; i < databaseTable.PrimaryKeys.Count() - 1; i++)
                    {
                        // The placeholder gets a position suffix (@internalIdParent0,
                        // @internalIdParent1, ...). The parameter loop below must produce the same
                        // names.
                        sqlStatement = sqlStatement + string.Format(" and {0} = {1}{2}", databaseTable.PrimaryKeys[i], parameterName, i.ToString());
                    }

                    List<DbParameter> sqlParameters = new List<DbParameter>();
                    for (int i = 0; i < databaseTable.PrimaryKeys.Count() - 1; i++)
                    {
                        // internalIdParent[i] binds to PrimaryKeys[i], so callers must pass the
                        // parent values in key-column order.
                        sqlParameters.Add(new DbIntParameter(string.Format("{0}{1}", parameterName, i), internalIdParent[i]));
                    }

                    result = DatabaseContext.Current.Database.ExecuteScalar<int>(sqlStatement, true, sqlParameters.ToArray());
                }
            }

            if (result == null)
            {
                throw new InvalidDataException("Insert parameters are incorrect !");
            }

            return result ?? -1;
        }

        /// <summary>
        /// Peek counterpart of GenerateTabIdWithPrefix that returns null instead of throwing. A
        /// prefix "A" with a counter of 17 gives "A17"; with no prefix row the result is just "17".
        /// </summary>
        internal string GetNextTabIdWithPrefix(DatabaseTable databaseTable)
        {
            string result = null;

            if (databaseTable.IdGenerationType == IdGenerationType.TabIdWithPrefix && databaseTable.PrimaryKeys.Count() == 1)
            {
                int? tabId = GetNextTabIdPrivate(databaseTable);
                if (tabId != null)
                {
                    result = GetPrefix(databaseTable) + tabId;
                }
            }

            return result;
        }

        /// <summary>
        /// Uses up the counter the same way GenerateTabId does, then adds the prefix. Throws when
        /// the table is not TabIdWithPrefix, has more than one key, or when no value comes back.
        /// </summary>
        internal string GenerateTabIdWithPrefix(DatabaseTable databaseTable)
        {
            string result = null;

            if (databaseTable.IdGenerationType == IdGenerationType.TabIdWithPrefix && databaseTable.PrimaryKeys.Count() == 1)
            {
                int? tabId = GenerateTabIdPrivate(databaseTable);
                if (tabId != null)
                {
                    result = GetPrefix(databaseTable) + tabId;
                }
            }

            if (result == null)
            {
                throw new InvalidDataException("Insert parameters are incorrect !");
            }

            return result;
        }

        /// <summary>
        /// Returns ActualId from the lowest in-range counter row, or null when there is none.
        /// Nothing is written.
        /// </summary>
        internal int? GetNextTabIdPrivate(DatabaseTable databaseTable)
        {
            int? result = null;

            using (DbDataReaderRow dataRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetNewTabIdSqlStatement, true,
                                                                                                                                                    new DbIntParameter("dev_id", _internalIdDevice),
                                                                                                                                                    new DbStringParameter("tb_name", databaseTable.PrimaryKeys[0], true)))
            {
                if (dataRow != null)
                {
                    result = dataRow.GetIntValue("ActualId");
                }
            }

            return result;
        }

        /// <summary>
        /// Read and write run as two separate statements. The returned value is the one read before
        /// the increment, so the stored ActualId always names the next value to hand out.
        /// </summary>
        private int? GenerateTabIdPrivate(DatabaseTable databaseTable)
        {
            int? result;
            int? internalId;

            using (DbDataReaderRow dataRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetNewTabIdSqlStatement, true,
                                                                                                                                                  new DbIntParameter("dev_id", _internalIdDevice),
                                                                                                                                                  new DbStringParameter("tb_name", databaseTable.PrimaryKeys[0], true)))
            {
                if (dataRow != null)
                {
                    // InternalId picks out the row to update, and ActualId is the value returned.
                    // Both must be non-null, or the method throws below.
                    internalId = dataRow.GetIntValue("InternalId");
                    result = dataRow.GetIntValue("ActualId");
                }
                else
                {
                    throw new InvalidDataException("TABID(" + databaseTable.TableName + ") is empty !");
                }
            }

            if (result != null && internalId != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTabIdSqlStatement, true,
                                                                                        new DbIntParameter("new_id", result + 1),
                                                                                        new DbIntParameter("tb_id", internalId));
            }
            else
            {
                throw new InvalidDataException("TABID(" + databaseTable.TableName + ") is empty !");
            }

            return result;
        }

        /// <summary>
        /// Looks up the prefix by key column name. A missing row or a null column yields an empty
        /// string, so concatenation never adds text it did not find.
        /// </summary>
        private string GetPrefix(DatabaseTable databaseTable)
        {
            string result = null;

            using (DbDataReaderRow dataRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetPrefixTabIdSqlStatement, true,
                                                                                                                             new DbStringParameter("tb_name", databaseTable.PrimaryKeys[0], true)))
            {
                if (dataRow != null)
                {
                    result = dataRow.GetStringValue("Prefix", true);
                }
            }

            return result ?? string.Empty;
        }
    }
}
