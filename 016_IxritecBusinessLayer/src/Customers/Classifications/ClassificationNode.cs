/*
 * Loads one node of a classification tree by its internal id and exposes its name, id, path,
 * parent id and owning classification. A missing node raises RecordNotFoundException. The owning
 * Classification is built on first access from the CH_ID read with the node. IsSubBrandOf tests
 * ancestry from the stored id paths without further queries.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class ClassificationNode 
    {
        #region Statement

        private const string ClassificationNodeStatement = @"
         select ClassificationNode.CHN_ID as ClassificationNodeInternalId,
                ClassificationNode.CHN_RealID as Id,
                ClassificationNode.CHN_Name as Name,
                ClassificationNode.CHN_IDPath as IdPath,
                ClassificationNode.CHN_Super_Id as SuperId,
                ClassificationNode.CH_ID as ClassificationInternalId
           from ClassificationNode
          where ClassificationNode.CHN_ID = @chnId";

        #endregion

        #region Constuctor

        internal ClassificationNode(int classificationNodeInternalId)
        {
            using (var productClassificationnodeReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ClassificationNodeStatement, true,
                new DbIntParameter("chnId", classificationNodeInternalId)))
            {
                if (productClassificationnodeReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(productClassificationnodeReader);
            }

            _classification = new Lazy<Classification>(() => { return new Classification(ClassificationInternalId); });
        }

        #endregion

        #region Properties

        public int ClassificationNodeInternalId { get; private set; }

        public Classification Classification => _classification.Value;

        public string Name { get; internal set; }

        public string Id { get; internal set; }

        internal string IdPath { get; set; }

        /// <summary>
        /// Parent node id, which is null for a root node. This matches the root filter in
        /// ClassificationNodeCollectionFilterBuilder.
        /// </summary>
        internal int? SuperId { get; set; }

        internal int ClassificationInternalId { get; private set; }
        #endregion

        #region Helper methods

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Null ids are read as 0.
            ClassificationNodeInternalId = dataReaderRow.GetIntValue("ClassificationNodeInternalId").GetValueOrDefault() ;
            Name = dataReaderRow.GetStringValue("Name", true);
            Id = dataReaderRow.GetStringValue("Id", true);
            IdPath = dataReaderRow.GetStringValue("IdPath", true);
            SuperId = dataReaderRow.GetIntValue("SuperId");
            ClassificationInternalId = dataReaderRow.GetIntValue("ClassificationInternalId").GetValueOrDefault();
        }

        /// <summary>
        /// Ancestry is decided by path prefix: with paths such as "1/4/" and "1/4/9/", the node
        /// with the longer path counts as the sub-node. The id check keeps a node from counting as
        /// its own descendant, since every path starts with itself.
        /// </summary>
        internal bool IsSubBrandOf(ClassificationNode ancestor)
        {
            return this.IdPath.StartsWith(ancestor.IdPath) && ancestor.ClassificationNodeInternalId != ClassificationNodeInternalId;
        }
        #endregion

        #region Field

        private readonly Lazy<Classification> _classification;

        #endregion
    }
}
