/*
 * Wraps a classification node assigned to a customer, given by its CHN_ID. The constructor only
 * reads the node's CH_ID and throws RecordNotFoundException if the node is missing. The full node
 * and its classification are each built on first access, with their own query.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class CustomerClassification
    {
        #region Statement

        private const string CustomerClassificationNodeStatement = @"
         select ClassificationNode.CH_ID as ClassificationInternalId
           from ClassificationNode
           where ClassificationNode.CHN_ID = @chnId";

        #endregion

        #region Constructor

        internal CustomerClassification(int classificationNodeInternalId)
        {
            using (var classificationReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CustomerClassificationNodeStatement, true,
                new DbIntParameter("chnId", classificationNodeInternalId)))
            {
                if (classificationReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(classificationReader);
            }

            // The same node id is queried again when ClassificationNode is first read.
            _classificationNode = new Lazy<ClassificationNode>(() => { return new ClassificationNode(classificationNodeInternalId); });
        }
        #endregion

        #region Properties

        public Classification Classification => _classification.Value;

        public ClassificationNode ClassificationNode => _classificationNode.Value;
        #endregion

        #region Helper methods

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // The lazy classification is created here rather than in the constructor body, which
            // is why its field is not readonly.
            var classificationInternalId = readerRow.GetIntValue("ClassificationInternalId").Value;
            _classification = new Lazy<Classification>(() => { return new Classification(classificationInternalId); });
        }

        #endregion

        #region Fields
        
        private readonly Lazy<ClassificationNode> _classificationNode;
        private Lazy<Classification> _classification;
        #endregion
    }
}
