/*
 * Abstract base for distribution lists that loads a list's id text and name from the
 * DistributionList table by internal id. The parameterless constructor leaves
 * DistributionListInternalId null for a list that is not yet stored, and the personal list
 * repository reads that null as the signal to insert rather than update. Subclasses decide through
 * the protected NameInternal whether Name can be written.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public abstract class DistributionList
    {
        private const string DistributionListStatement = @"
         select DistributionList.DISTL_RealID as RealId,
                DistributionList.DISTL_Name as Name
         from DistributionList
         where DistributionList.DISTL_ID = @distributionListInternalId";

        public abstract DistributionListType Type { get; }

        protected DistributionList()
        {
        }

        // for lazy loading on distribution list
        protected DistributionList(int distributionListInternalId)
        {
            var database = DatabaseContext.Current.Database;
            DistributionListInternalId = distributionListInternalId;

            using (var readerRow = database.ExecuteQueryTopOne(DistributionListStatement, true,
                                                               new DbIntParameter("distributionListInternalId",
                                                                                  DistributionListInternalId)))
            {
                if (readerRow == null)
                {
                    // A missing row throws, so no instance is returned for an id that has no row.
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(readerRow);
            }
        }

        /// <summary>
        /// The internal setter lets the repository assign a generated id on insert and clear it
        /// again if the transaction fails.
        /// </summary>
        public int? DistributionListInternalId { get; internal set; }
        public string Id { get; private set; }
        protected string NameInternal { get; set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            this.Id = readerRow.GetStringValue("RealId", true);
            this.NameInternal = readerRow.GetStringValue("Name", true);
        }
    }
}
