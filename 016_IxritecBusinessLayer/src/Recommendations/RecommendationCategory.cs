/*
 * Reads one recommendation category's id and name by its id, and throws RecordNotFoundException
 * when the query returns no row. The constructor runs the query and hands the row to
 * FillFieldsFromDataReader. Recommendation creates this object only when its category is first
 * read, so each such read through a new Recommendation costs one query.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;


namespace Ixritec.BusinessLayer.Recommendations
{
    public class RecommendationCategory
    {
        private const string RecommendationCategoryStatement = @"
         select RecommendationCategory.RECC_ID as InternalId,
                RecommendationCategory.RECC_Name as CategoryName
           from RecommendationCategory
          where RecommendationCategory.RECC_ID = @recommendationCategoryId";

        internal RecommendationCategory(int recommendationCategoryId)
        {
            using (var recommendationCategoryDataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                RecommendationCategoryStatement,
                cacheCommand: true,
                new DbIntParameter("recommendationCategoryId", recommendationCategoryId)))
            {
                // ExecuteQueryTopOne gives null for an id with no matching row.
                if (recommendationCategoryDataReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(recommendationCategoryDataReader);
            }
        }

        public string Name { get; private set; }

        public int RecommendationCategoryInternalId { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id column falls back to 0.
            RecommendationCategoryInternalId = dataReaderRow.GetIntValue("InternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("CategoryName", true);
        }
    }
}
