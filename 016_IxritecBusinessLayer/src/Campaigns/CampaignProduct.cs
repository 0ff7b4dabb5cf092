using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Discounts;

namespace Ixritec.BusinessLayer.Campaigns
{
    /// <summary>
    /// Represents a product that is connected with a campaign.
    /// </summary>
    public class CampaignProduct : Product
    {

        /// <summary>
        /// Shared SQL fragment that expects the outer query to provide MarkAct, MarkActGroup and
        /// TemporaryOrderAvailableProducts under those names. For a non-scaled campaign, each
        /// maximum quantity that is set must have a unit that exists as a pack unit of the product.
        /// For a scaled campaign, the product must have the group's scale unit. The subquery that
        /// reads the scale unit must return at most one row.
        /// </summary>
        internal const string OnlyOrderableProductsStatement =
        @"
         and (    (      (   (    MarkAct.MA_CampaignProductsMaxQty is null 
                              and MarkAct.MA_CampaignProductsMaxQtyUnit is null)
                          or (exists (select 1
                                     from ProdPackU as ProdPackUMax
                                     where ProdPackUMax.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                      and ProdPackUMax.PPU_Name = MarkAct.MA_CampaignProductsMaxQtyUnit))
                          )
                      and (    (    MarkActGroup.MAG_MaxQty is null
                                and MarkActGroup.MAG_MaxQtyUnit is null)
                            or (exists (select 1
                                        from ProdPackU as ProdPackUMax
                                        where ProdPackUMax.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                          and ProdPackUMax.PPU_Name = MarkActGroup.MAG_MaxQtyUnit)) 
                               )
                            and MarkAct.MA_ScaledCampaign = 0
                  )
               or (    exists (select 1
                               from ProdPackU as ProdPackUMax
                               where ProdPackUMax.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                 and ProdPackUMax.PPU_Name = (select MAGS_ScaleUnit 
                                                              from MarkActGroupScale 
                                                              where MarkActGroupScale.MAG_ID = MarkActGroup.MAG_ID))
                    and MarkAct.MA_ScaledCampaign = 1
                   )
             )";

        #region Private constants

        /// <summary>
        /// Is orderable expression for campaign products.
        /// </summary>
        private const string IsOrderableStatement =
            @"exists (select 1
                          from TemporaryOrderAvailableProducts 
                         where TemporaryOrderAvailableProducts.OrderInternalId = @orderInternalId 
                           and TemporaryOrderAvailableProducts.ProductInternalId = MarkActRow.PRD_ID
                           " + OnlyOrderableProductsStatement + @"
                       )";

        /// <summary>
        /// Lazy loading statement for <see cref="CampaignProduct"/>
        /// </summary>
        private const string CampaignProductStatement =
            @"
         select MarkActRow.MAR_RecommendedPrice as RecommendedPrice,
                MarkActRow.MAR_TReserved as CampaignProductTextField1,
                MarkActRow.MAR_LReserved as CampaignProductIntegerField1,
                MarkActRow.MAR_NReserved as CampaignProductDecimalField1,
                MarkActRow.MAR_TReserved2 as CampaignProductTextField2,
                MarkActRow.MAR_LReserved2 as CampaignProductIntegerField2,
                MarkActRow.MAR_NReserved2 as CampaignProductDecimalField2,
                MarkActRow.MAR_Note as Note,
                " + IsOrderableStatement + @" as IsOrderable
         from MarkActRow
                left outer join MarkAct
                  on MarkAct.MA_ID = MarkActRow.MA_ID
                left outer join MarkActGroup
                  on MarkActGroup.MA_ID = MarkAct.MA_ID
                 and MarkActGroup.MAG_ID = MarkActRow.MAG_ID
         where MarkActRow.MA_ID = @ma_id
           and MarkActRow.PRD_ID = @prd_id";
        #endregion

        #region Private fields

        private readonly Lazy<DiscountDefinitionCollection> _discountDefinitionsCollection;
        #endregion

        #region Constructors

        /// <summary>
        /// The temporary document identifier can be omitted. When it is, the orderable check
        /// compares against a null order identifier, matches no available-product row, and
        /// IsOrderable ends up false.
        /// </summary>
        internal CampaignProduct(int productId, int campaignId, string temporaryDocumentId = null)
            : base(productId)
        {
            Database dbase = DatabaseContext.Current.Database;
            CampaignInternalId = campaignId;

            // A single query reads the campaign row fields and, through a subquery, evaluates
            // orderability against the given draft order.
            using (DbDataReaderRow dataReaderRow = dbase.ExecuteQueryTopOne(CampaignProductStatement, true,
                new DbIntParameter("ma_id", campaignId),
                new DbIntParameter("prd_id", productId),
                new DbStringParameter("orderInternalId", temporaryDocumentId ?? null)))
            {
                // Throws when the product is not part of the campaign, even though the base
                // product itself has loaded.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }

            // Discount definitions are built on first access, and each time that happens a new
            // Campaign object is created from the stored identifier.
            _discountDefinitionsCollection = new Lazy<DiscountDefinitionCollection>(() =>
            {
                return new DiscountDefinitionCollection(this, new Campaign(campaignId));
            });
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Information whether the product is orderable.
        /// </summary>
        public bool IsOrderable { get; private set; }

        /// <summary>
        /// The product recommended price.
        /// </summary>
        public decimal? RecommendedPrice { get; internal set; }

        /// <summary>
        /// The campaign product condition text 1
        /// </summary>
        public string CampaignProductTextField1 { get; internal set; }
        
        /// <summary>
        /// Gets the text field 1 label.
        /// </summary>
        /// <value>
        /// The text field1 label.
        /// </value>
        public static string CampaignProductTextField1Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignProductCustomText);

        /// <summary>
        /// The campaign product condition text 2
        /// </summary>
        public string CampaignProductTextField2 { get; internal set; }
        /// <summary>
        /// Gets the text field 2 label.
        /// </summary>
        /// <value>
        /// The text field2 label.
        /// </value>
        public static string CampaignProductTextField2Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignProductCustomText2);
        /// <summary>
        /// The campaign product condition decimal 1
        /// </summary>
        public decimal? CampaignProductDecimalField1 { get; internal set; }
        /// <summary>
        /// Gets the decimal field 1 label.
        /// </summary>
        /// <value>
        /// The decimal field1 label.
        /// </value>
        public static string CampaignProductDecimalField1Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignProductCustomDecimal);
        /// <summary>
        /// The campaign product condition decimal 2
        /// </summary>
        public decimal? CampaignProductDecimalField2 { get; internal set; }
        /// <summary>
        /// Gets the decimal field 2 label.
        /// </summary>
        /// <value>
        /// The decimal field2 label.
        /// </value>
        public static string CampaignProductDecimalField2Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignProductCustomDecimal2);
        /// <summary>
        /// The campaign product condition integer 1
        /// </summary>
        public int? CampaignProductIntegerField1 { get; internal set; }
        /// <summary>
        /// Gets the integer field 1 label.
        /// </summary>
        /// <value>
        /// The integer field1 label.
        /// </value>
        public static string CampaignProductIntegerField1Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignProductCustomInteger);
        /// <summary>
        /// The campaign product condition integer 2
        /// </summary>
        public int? CampaignProductIntegerField2 { get; internal set; }
        /// <summary>
        /// Gets the integer field 2 label.
        /// </summary>
        public static string CampaignProductIntegerField2Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignProductCustomInteger2);
        /// <summary>
        /// Gives the campaign product note.
        /// </summary>
        public string CampaignProductNote { get; internal set; }

        /// <summary>
        /// Disount definitions of the campaign product
        /// </summary>
        public DiscountDefinitionCollection DiscountDefinitions => _discountDefinitionsCollection.Value;

        #endregion


        #region Internal properties

        /// <summary>
        /// The campaign internal identifier
        /// </summary>
        internal int CampaignInternalId { get; }

        #endregion 
        #region Private methods

        /// <summary>
        /// Fills the fields from <see cref="DbDataReaderRow"/> object.
        /// </summary>
        /// <param name="dataReaderRow">The <see cref="DbDataReaderRow"/> object</param>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            RecommendedPrice = dataReaderRow.GetDecimalValue("RecommendedPrice");
            CampaignProductTextField1 = dataReaderRow.GetStringValue("CampaignProductTextField1");
            CampaignProductDecimalField1 = dataReaderRow.GetDecimalValue("CampaignProductDecimalField1");
            CampaignProductIntegerField1 = dataReaderRow.GetIntValue("CampaignProductIntegerField1");
            CampaignProductTextField2 = dataReaderRow.GetStringValue("CampaignProductTextField2");
            CampaignProductDecimalField2 = dataReaderRow.GetDecimalValue("CampaignProductDecimalField2");
            CampaignProductIntegerField2 = dataReaderRow.GetIntValue("CampaignProductIntegerField2");
            CampaignProductNote = dataReaderRow.GetStringValue("Note");
            // A missing or null orderable value is treated as not orderable.
            IsOrderable = dataReaderRow.GetBoolValue("IsOrderable").GetValueOrDefault(false);
        }
        #endregion
    }
}
