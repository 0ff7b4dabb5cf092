/*
 * Lists the stored GenInfo rows of one record that have a second reference, keyed by question ID
 * and RefId2. Each item is built through GenInfoFactory for the fixed RefId and that row's RefId2.
 * The question type and sales team filters are the same ones GenInfoCollection uses, so both
 * collections agree on which questions exist.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    /// <summary>
    /// The stored answers of one record (RefId) for every second reference at once, e.g. the
    /// product at customer answers of one customer for all products. Each item is the question
    /// answered for its own RefId2.
    /// </summary>
    public class CompositeGenInfoCollection : BusinessObjectCollection<GenInfoPrimaryKey, GenInfo>
    {
        /// <summary>
        /// The join drops answer rows whose question has no GenInfoT row.
        /// </summary>
        private const string DataSourceStatement = @"GenInfo join GenInfoT on GenInfoT.GIT_ID = GenInfo.GIT_ID";

        /// <summary>
        /// Rows with a null GI_Ref2 belong to the record itself, not to a second reference, so they
        /// are left out.
        /// </summary>
        private const string OnlyRecordCondition = @" AND GenInfo.GI_Ref = @ref AND GenInfo.GI_Ref2 is not null";

        private readonly GenInfoFactory _genInfoFactory;
        private readonly bool _allReadOnly;

        internal CompositeGenInfoCollection(GenInfoReference reference, string refId, int salesTeamId, bool allReadOnly)
            : base("GenInfo.GIT_ID as GenInfoInternalId, GenInfo.GI_Ref2 as RefId2", DataSourceStatement,
                GenInfoCollection.SupportedTypesCondition + GenInfoCollection.OnlyReferenceAndSalesTeamCondition + OnlyRecordCondition,
                new DbIntParameter("refTab", (int)reference),
                new DbIntParameter("stId", salesTeamId),
                new DbStringParameter("ref", refId),
                new DbStringParameter("ref2", null),
                new DbBoolParamter("allReadOnly", true))
        {
            RefId = refId;
            _allReadOnly = allReadOnly;
            _genInfoFactory = new GenInfoFactory();
        }

        internal string RefId { get; private set; }

        public IEnumerable<GenInfoPrimaryKey> LoadItems(GenInfoCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override GenInfo Load(GenInfoPrimaryKey primaryKey)
        {
            // No callback is passed, so answer changes made through these items trigger no
            // after-save action. _allReadOnly decides whether each item reads its answer from
            // GenInfo or from TemporaryGenInfo.
            return _genInfoFactory.CreateGenInfo(primaryKey.GenInfoInternalId, RefId, primaryKey.RefId2, null, _allReadOnly);
        }

        internal override GenInfoPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            // A null GIT_ID would give the key 0.
            return new GenInfoPrimaryKey(dataReaderData.GetIntValue("GenInfoInternalId").GetValueOrDefault(), dataReaderData.GetStringValue("RefId2"));
        }
    }
}
