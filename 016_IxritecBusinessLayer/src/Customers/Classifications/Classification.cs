/*
 * Loads one classification's internal id, id and name by its internal id, and throws
 * RecordNotFoundException when no row exists. Its nodes are exposed through a collection that is
 * created on first access.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Classifications
{
    public class Classification
    {
        #region Statement

        private const string ClassificationStatement = @"
         select Classification.CH_ID as ClassificationInternalId,
                Classification.CH_RealId as Id,
                Classification.CH_Name as Name
           from Classification
          where Classification.CH_ID = @classificationInternalId";

        #endregion

        #region Constructor

        /// <summary>
        /// Throws instead of returning an empty object, so every constructed Classification has
        /// read its row.
        /// </summary>
        internal Classification(int classificationInternalId)
        {
            using (var classificationReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ClassificationStatement, true,
                new DbIntParameter("classificationInternalId", classificationInternalId)))
            {
                if (classificationReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(classificationReader);
            }

            // Uses the id read from the row. The node collection and its query are not created
            // until Nodes is read.
            _classificationNodeCollection = new Lazy<ClassificationNodeCollection>(() => { return new ClassificationNodeCollection(ClassificationInternalId); });
        }

        #endregion

        #region Properties

        public int ClassificationInternalId { get; private set; }

        public string Id { get; private set; }
        public string Name { get; private set; }

        public ClassificationNodeCollection Nodes => _classificationNodeCollection.Value;

        #endregion

        #region Helper 

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null column is read as 0.
            ClassificationInternalId = dataReaderRow.GetIntValue("ClassificationInternalId").GetValueOrDefault();
            Id = dataReaderRow.GetStringValue("Id", true);
            Name = dataReaderRow.GetStringValue("Name", true);
        }

        #endregion

        #region Fields

        private readonly Lazy<ClassificationNodeCollection> _classificationNodeCollection;

        #endregion
    }
}
