using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    /// <summary>
    /// Filters for GenInfoCollection and CompositeGenInfoCollection. The statements use the
    /// collection's own @ref, @ref2 and @allReadOnly parameters.
    /// </summary>
    public class GenInfoCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyGenInfoWithTypeStatement = " AND GenInfoT.GIT_TYP = @genInfoType";

        /// <summary>
        /// An editable collection counts the staged answers, a read-only one the stored answers.
        /// </summary>
        private const string OnlyAnsweredGenInfoStatement =
            @" AND GenInfoT.GIT_ID in (select TemporaryGenInfo.GenInfoId
                                        from TemporaryGenInfo
                                       where @allReadOnly = 0
                                         AND TemporaryGenInfo.ReferenceId = @ref
                                         AND (  TemporaryGenInfo.ReferenceId2 = @ref2
                                             OR (   TemporaryGenInfo.ReferenceId2 is null
                                                AND @ref2 is null))
                                         AND TemporaryGenInfo.Answer is not null
                                      union
                                      select GenInfo.GIT_ID
                                        from GenInfo
                                       where @allReadOnly = 1
                                         AND GenInfo.GI_Ref = @ref
                                         AND (  GenInfo.GI_Ref2 = @ref2
                                             OR (   GenInfo.GI_Ref2 is null
                                                AND @ref2 is null))
                                         AND GenInfo.GI_Info is not null)";

        /// <summary>
        /// Only for CompositeGenInfoCollection, whose rows carry the product id in GI_Ref2: keeps
        /// the products of the category and of its subcategories.
        /// </summary>
        private const string OnlyGenInfoProductCategoryStatement =
            @" AND cast(GenInfo.GI_Ref2 as int) in (select Product.PRD_ID
                                                     from Product
                                                          join ProdCat
                                                            on ProdCat.PRC_ID = Product.PRC_ID
                                                    where ProdCat.PRC_IDPath like (select CategoryProdCat.PRC_IDPath || '%'
                                                                                     from ProdCat as CategoryProdCat
                                                                                    where CategoryProdCat.PRC_ID = @genInfoProductCategoryId))";

        public GenInfoCollectionFilterBuilder()
        {
        }

        /// <summary>
        /// The type is the question's name (GIT_TYP), not its answer type.
        /// </summary>
        public void FilterOnlyGenInfoWithType(string genInfoType)
        {
            AddFilter(new Filter(OnlyGenInfoWithTypeStatement, new DbStringParameter("genInfoType", genInfoType)));
        }

        public void FilterOnlyAnsweredGenInfo()
        {
            AddFilter(new Filter(OnlyAnsweredGenInfoStatement));
        }

        internal void FilterOnlyGenInfoProductCategory(int productCategoryInternalId)
        {
            AddFilter(new Filter(OnlyGenInfoProductCategoryStatement, new DbIntParameter("genInfoProductCategoryId", productCategoryInternalId)));
        }
    }
}
