/*
 * Represents one product category, brand or assortment product category under a banner, together
 * with three typology values read for the customer and sales team. Each constructor records which
 * key identifies the category and then runs one query that resolves the current, initial and
 * default typology nodes. Setting AssortmentTypology stores the value and notifies the owning
 * banner, which may persist it. Loading writes the backing field directly, so it does not trigger
 * that save. The banner compares these values to decide whether typologies have changed.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Customers.Assortment
{
    public class AssortmentCategory
    {
        #region Statement

        /// <summary>
        /// Starts from the customer row, so a row comes back whenever the customer exists, with
        /// null typology columns when nothing matches. Each of the three assignment sources matches
        /// the category by product category id or by hierarchy and node pair, for this sales team
        /// and customer. The temporary source is also limited to the given answer id. Current
        /// prefers the temporary request, then the stored request, then the base assignment.
        /// Initial skips the temporary request, and default uses the base assignment alone. Each
        /// node must lie in the banner's typology hierarchy under the banner node.
        /// </summary>
        private const string AssortmentCategoryStatement = @"
         select TypologyHierarchyNode.HIE_ID as TypologyHierarchyId,
                TypologyHierarchyNode.HIN_ID as TypologyHierarchyNodeId,
                InitTypologyHierarchyNode.HIE_ID as InitTypologyHierarchyId,
                InitTypologyHierarchyNode.HIN_ID as InitTypologyHierarchyNodeId,
                DefaultTypologyHierarchyNode.HIE_ID as DefaultTypologyHierarchyId,
                DefaultTypologyHierarchyNode.HIN_ID as DefaultTypologyHierarchyNodeId
           from Customer 
                left outer join AssortmentToCustomer
                     on (   AssortmentToCustomer.PRC_ID = @prcId
                         or (    AssortmentToCustomer.HIE_ID_Category = @hierarchyId
                             and AssortmentToCustomer.HIN_ID_Category = @hierarchyNodeId)
                        )
                    and AssortmentToCustomer.ST_ID = @salesTeamId
                    and AssortmentToCustomer.CUS_ID = Customer.CUS_ID
                left outer join AssortmentToCustomerChangeRequest
                     on (   AssortmentToCustomerChangeRequest.PRC_ID = @prcId
                         or (    AssortmentToCustomerChangeRequest.HIE_ID_Category = @hierarchyId
                             and AssortmentToCustomerChangeRequest.HIN_ID_Category = @hierarchyNodeId)
                        )
                    and AssortmentToCustomerChangeRequest.ST_ID = @salesTeamId
                    and AssortmentToCustomerChangeRequest.CUS_ID = Customer.CUS_ID
                 left outer join TemporaryAssortmentToCustomerChangeRequest
                   on (   TemporaryAssortmentToCustomerChangeRequest.PRC_ID = @prcId
                       or (    TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Category = @hierarchyId
                           and TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Category = @hierarchyNodeId)
                      )
                  and TemporaryAssortmentToCustomerChangeRequest.GuID = @answerTemporaryId
                  and TemporaryAssortmentToCustomerChangeRequest.ST_ID = @salesTeamId
		            and TemporaryAssortmentToCustomerChangeRequest.CUS_ID = Customer.CUS_ID
                left outer join HierarchyNode as TypologyHierarchyNode
                  on TypologyHierarchyNode.HIE_ID = coalesce(TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology, AssortmentToCustomerChangeRequest.HIE_ID_Typology, AssortmentToCustomer.HIE_ID_Typology)
                 and TypologyHierarchyNode.HIN_ID = (case when TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                            then TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                          when AssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                            then AssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                          else AssortmentToCustomer.HIN_ID_Typology
                                                     end) 
                 and TypologyHierarchyNode.HIE_ID = @banerTypologyId
                 and TypologyHierarchyNode.HIN_SuperID = @bannerId
                left outer join HierarchyNode as InitTypologyHierarchyNode
                  on InitTypologyHierarchyNode.HIE_ID = coalesce(AssortmentToCustomerChangeRequest.HIE_ID_Typology, AssortmentToCustomer.HIE_ID_Typology)
                 and InitTypologyHierarchyNode.HIN_ID = (case when AssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                                then AssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                              else AssortmentToCustomer.HIN_ID_Typology
                                                         end) 
                 and InitTypologyHierarchyNode.HIE_ID = @banerTypologyId
                 and InitTypologyHierarchyNode.HIN_SuperID = @bannerId
                left outer join HierarchyNode as DefaultTypologyHierarchyNode
                  on DefaultTypologyHierarchyNode.HIE_ID = AssortmentToCustomer.HIE_ID_Typology
                 and DefaultTypologyHierarchyNode.HIN_ID = AssortmentToCustomer.HIN_ID_Typology
                 and DefaultTypologyHierarchyNode.HIE_ID = @banerTypologyId
                 and DefaultTypologyHierarchyNode.HIN_SuperID = @bannerId
          where Customer.CUS_ID = @customerId";
        #endregion

        #region Constructor

        /// <summary>
        /// Identified by product category id. The hierarchy pair stays null, so the query receives
        /// only a product category id as its category key.
        /// </summary>
        internal AssortmentCategory(AssortmentBanner assortmentBanner, ProductCategory productCategory, CustomerSTData customerStData)
        {
            _assortmentBanner = assortmentBanner;
            this.AssortmentCategoryInternalId = productCategory.ProductCategoryInternalId;
            this.Name = productCategory.Name;
            this.ProductCategoryInternalId = productCategory.ProductCategoryInternalId;

            InitAssortmentTypology(customerStData);
        }

        /// <summary>
        /// Identified by the brand's hierarchy and node ids, and ProductCategoryInternalId stays
        /// null. AssortmentCategoryInternalId takes the brand id itself.
        /// </summary>
        internal AssortmentCategory(AssortmentBanner assortmentBanner, ProductBrand productBrand, CustomerSTData customerStData)
        {
            _assortmentBanner = assortmentBanner;
            this.AssortmentCategoryInternalId = productBrand.ProductBrandInternalId;
            this.Name = productBrand.Name;
            this.HierarchyInternalId = productBrand.BrandHierarchyInternalId;
            this.HierarchyNodeInternalId = productBrand.ProductBrandInternalId;

            
            InitAssortmentTypology(customerStData);
        }

        /// <summary>
        /// Identified by the hierarchy and node of the assortment product category, and
        /// ProductCategoryInternalId stays null.
        /// </summary>
        internal AssortmentCategory(AssortmentBanner assortmentBanner, AssortmentProductCategory assortmentProductCategory, CustomerSTData customerStData)
        {
            _assortmentBanner = assortmentBanner;
            this.AssortmentCategoryInternalId = assortmentProductCategory.AssortmentProductCategoryInternalId;
            this.Name = assortmentProductCategory.Name;
            this.HierarchyInternalId = assortmentProductCategory.HierarchyInternalId;
            this.HierarchyNodeInternalId = assortmentProductCategory.AssortmentProductCategoryInternalId; ;


            InitAssortmentTypology(customerStData);
        }
        #endregion

        #region Properties

        public int  AssortmentCategoryInternalId { get; }
        public string Name { get; }
        /// <summary>
        /// Every assignment, even of the same value, calls back into the banner. The banner saves
        /// the category when an editable answer is set, so assign only when a user change is meant
        /// to be recorded.
        /// </summary>
        public AssortmentTypology AssortmentTypology
        {
            get { return _assortmentTypology; }
            set
            {
                _assortmentTypology = value;
                _assortmentBanner.TypologiesChanged(this);
            }
        }

        /// <summary>
        /// Typology before this session's temporary edits: the stored change request if one exists,
        /// otherwise the base assignment. Null when neither resolves to a child of the banner.
        /// </summary>
        public AssortmentTypology InitialAssortmentTypology { get; internal set; }
      
        /// <summary>
        /// Typology from the base assignment alone, ignoring both kinds of change request.
        /// </summary>
        internal AssortmentTypology DefaultAssortmentTypology { get; private set; }

        internal int? ProductCategoryInternalId { get; }

        internal int? HierarchyInternalId { get; }
        internal int? HierarchyNodeInternalId { get; }

        /// <summary>
        /// Set to the banner's hierarchy id at load, since typology nodes are looked up inside that
        /// hierarchy.
        /// </summary>
        internal int TypologyHierarchyInternalId { get; private set; }
        #endregion

        #region Helper methods

        /// <summary>
        /// Runs one query and fills the three typology values. Each value is built only when both
        /// its hierarchy id and node id are present, so a partial pair yields null. When the banner
        /// has no editable answer yet, Guid.Empty is sent in place of the answer's temporary id.
        /// </summary>
        private void InitAssortmentTypology(CustomerSTData customerStData)
        {
            TypologyHierarchyInternalId = _assortmentBanner.AssortmentBannerHierarchyInternalId;

            using (var assortmentCategoryReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentCategoryStatement, true,
                  new DbIntParameter("customerId", customerStData.Customer.CustomerInternalId),
                  new DbIntParameter("salesTeamId", customerStData.SalesTeam.SalesTeamInternalId),
                  new DbGuidParameter("@answerTemporaryId", _assortmentBanner.EditableMonitoringAnswer != null ? _assortmentBanner.EditableMonitoringAnswer.TemporaryAnswerInternalId : Guid.Empty),
                  new DbIntParameter("prcId", ProductCategoryInternalId),
                  new DbIntParameter("hierarchyId", HierarchyInternalId),
                  new DbIntParameter("hierarchyNodeId", HierarchyNodeInternalId),
                  new DbIntParameter("banerTypologyId", _assortmentBanner.AssortmentBannerHierarchyInternalId),
                  new DbIntParameter("bannerId", _assortmentBanner.AssortmentBannerInternalId)))
            {
                // No row means the customer was not found, and all three typologies then stay
                // null.
                if (assortmentCategoryReader != null)
                {
                    var typologyHierarchyInternalId = assortmentCategoryReader.GetIntValue("TypologyHierarchyId");
                    var typologyHierarchyNodeInternalId = assortmentCategoryReader.GetIntValue("TypologyHierarchyNodeId");
                    // Written to the field rather than the property, so loading does not call the
                    // banner's TypologiesChanged.
                    _assortmentTypology = typologyHierarchyInternalId.HasValue && typologyHierarchyNodeInternalId.HasValue ? new AssortmentTypology(typologyHierarchyInternalId.Value, typologyHierarchyNodeInternalId.Value) : null;

                    var initTypologyHierarchyInternalId = assortmentCategoryReader.GetIntValue("InitTypologyHierarchyId");
                    var initTypologyHierarchyNodeInternalId = assortmentCategoryReader.GetIntValue("InitTypologyHierarchyNodeId");
                    InitialAssortmentTypology = initTypologyHierarchyInternalId.HasValue && initTypologyHierarchyNodeInternalId.HasValue ? new AssortmentTypology(initTypologyHierarchyInternalId.Value, initTypologyHierarchyNodeInternalId.Value) : null;

                    var defaultTypologyHierarchyInternalId = assortmentCategoryReader.GetIntValue("DefaultTypologyHierarchyId");
                    var defaultTypologyHierarchyNodeInternalId = assortmentCategoryReader.GetIntValue("DefaultTypologyHierarchyNodeId");
                    DefaultAssortmentTypology = defaultTypologyHierarchyInternalId.HasValue && defaultTypologyHierarchyNodeInternalId.HasValue ? new AssortmentTypology(defaultTypologyHierarchyInternalId.Value, defaultTypologyHierarchyNodeInternalId.Value) : null;
                }
            }
        }

        #endregion

        #region Fields
        
        /// <summary>
        /// Owning banner. It supplies the hierarchy ids and the editable answer, and it receives
        /// change notifications.
        /// </summary>
        private readonly AssortmentBanner _assortmentBanner;

        private AssortmentTypology _assortmentTypology;
        #endregion
    }
}
