/*
 * Represents one banner node of an assortment hierarchy for a customer and sales team, and
 * coordinates edits to the typologies of the categories under it. The constructor reads the
 * banner's node row and sets up the typology and category collections, which are built on first
 * access. Each AssortmentCategory calls back into TypologiesChanged when its typology is set.
 * ReInitialize must be called with an editable monitoring answer before those changes reach the
 * repository, because TypologiesChanged does nothing while no answer is set. SaveRequest hands the
 * banner, with its customer and sales team, to the repository as a change request.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Customers.Assortment
{
    public class AssortmentBanner
    {
        #region "Statement"

        /// <summary>
        /// Returns at most one row. A row comes back only when the node belongs to the given
        /// hierarchy and that hierarchy has the assortment typology type and belongs to the sales
        /// team. Otherwise no row comes back.
        /// </summary>
        private const string AssortmentBannerStatement = @"
         select HierarchyNode.HIE_ID as HierarchyId,
                HierarchyNode.HIN_ID as HierarchyNodeId,
                HierarchyNode.HIN_Name as Name,
                HierarchyNode.HIN_IDPath as IdPath,
                HierarchyNode.HIN_SuperID as SuperId
           from Hierarchy
                join HierarchyNode
                  on HierarchyNode.HIE_ID = Hierarchy.HIE_ID
                 and HierarchyNode.HIN_ID = @hierarchyNodeId
          where Hierarchy.ST_ID = @salesTeamId
            and Hierarchy.HIE_INTTYPE = @intType
            and Hierarchy.HIE_ID = @hierarchyId";

        #endregion

        /// <summary>
        /// Node id of the banner inside its hierarchy. AssortmentCategory passes it as the parent
        /// that typology nodes must hang under.
        /// </summary>
        public int AssortmentBannerInternalId;

        #region Constructor

        internal AssortmentBanner(int assortmentBannerHierarchyInternalId, int assortmentBannerInternalId, CustomerSTData customerStData)
        {
            this.AssortmentBannerHierarchyInternalId = assortmentBannerHierarchyInternalId;
            this.AssortmentBannerInternalId = assortmentBannerInternalId;
            this._customerStData = customerStData;

            // ExecuteQueryTopOne yields null when no row matches. The banner is still built in
            // that case, with Name, IdPath and SuperId left null.
            using (var bannerNodeReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentBannerStatement, true,
                new DbIntParameter("intType", AssortmentTypology.IntType),
                new DbIntParameter("hierarchyId", assortmentBannerHierarchyInternalId),
                new DbIntParameter("hierarchyNodeId", assortmentBannerInternalId),
                new DbIntParameter("salesTeamId", this._customerStData.SalesTeam.SalesTeamInternalId)
                ))
            {
                if (bannerNodeReader != null)
                    FillFieldsFromDataReader(bannerNodeReader);
            }

            // Both collections are created on first access, so building a banner costs one query.
            // The category lambda captures this, which lets each category reach back to the
            // banner.
            _typologies = new Lazy<AssortmentTypologyCollection>(() => { return new AssortmentTypologyCollection(assortmentBannerHierarchyInternalId, AssortmentBannerInternalId); });
            _assortmentCategories = new Lazy<AssortmentCategoryCollection>(() => { return new AssortmentCategoryCollection(this, this._customerStData); });
            this._assortmentRepository = new AssortmentRepository();
        }

        #endregion

        #region Properties

        public string Name { get; internal set; }

        /// <summary>
        /// Compares each category's current typology with the one it had before this session's
        /// temporary edits. Returns false without querying when the categories have not been
        /// loaded, since nothing can have been edited yet. Example: a category with no initial
        /// typology that has since been given one counts as changed.
        /// </summary>
        public bool IsTypologiesChanged()
        {
            var result = false;
            if (AssortmentCategories.IsLoaded)
            {
                result = AssortmentCategories.Any(x => (x.InitialAssortmentTypology == null && x.AssortmentTypology != null) || (x.InitialAssortmentTypology != null && !x.InitialAssortmentTypology.CompareAssortmentTypology(x.AssortmentTypology)));
            }
            return result;
        }
        /// <summary>
        /// PRODUCTS or BRANDS or Assortment Product Category
        /// </summary>
        public AssortmentCategoryCollection AssortmentCategories => _assortmentCategories.Value;
        public AssortmentTypologyCollection AvailableTypologies => _typologies.Value;

        internal string IdPath { get; set; }

        internal int? SuperId { get; set; }

        internal int AssortmentBannerHierarchyInternalId { get; }

        /// <summary>
        /// Stays null until ReInitialize is called. AssortmentCategory reads it to choose which
        /// temporary change rows to include.
        /// </summary>
        internal EditableMonitoringAnswer EditableMonitoringAnswer => _editableMonitoringAnswer;
        #endregion

        #region Helper methods
        public void SaveRequest(User user, string note)
        {
            _assortmentRepository.CreateRequestChange(user.Device, user, _customerStData.Customer, _customerStData.SalesTeam, this, note);
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            Name = dataReaderRow.GetStringValue("Name", true);
            IdPath = dataReaderRow.GetStringValue("IdPath", true);
            SuperId = dataReaderRow.GetIntValue("SuperId");
        }

        #endregion

        #region Fields

        private readonly CustomerSTData _customerStData;
        private readonly Lazy<AssortmentTypologyCollection> _typologies;
        private readonly Lazy<AssortmentCategoryCollection> _assortmentCategories;
        private readonly AssortmentRepository _assortmentRepository;

        private EditableMonitoringAnswer _editableMonitoringAnswer;

        #endregion

        /// <summary>
        /// Must run before any typology edits that should be persisted. It passes the answer's
        /// temporary id and the customer data to the repository.
        /// </summary>
        internal void ReInitialize(EditableMonitoringAnswer editableMonitoringAnswer)
        {
            _editableMonitoringAnswer = editableMonitoringAnswer;
            _assortmentRepository.ReInitialize(_editableMonitoringAnswer.TemporaryAnswerInternalId, _customerStData);
        }

        /// <summary>
        /// Called from the AssortmentCategory.AssortmentTypology setter. Without an editable
        /// answer, the new value lives only in memory. With one, the category is saved first and
        /// the answer's temporary table is reinitialised after that.
        /// </summary>
        internal void TypologiesChanged(AssortmentCategory assortmentCategory)
        {
            if (_editableMonitoringAnswer != null)
            {
                _assortmentRepository.SaveAssortmentCategory(_editableMonitoringAnswer, assortmentCategory);
                _editableMonitoringAnswer.ReInitTemporaryTable();
            }
        }

        /// <summary>
        /// Unlike IsTypologiesChanged, this loads the categories when needed. It also compares
        /// against the customer's base assignment instead of the initial typology, so a stored
        /// change request can make it return true before any edit in this session.
        /// </summary>
        internal  bool IsTypologiesChangedOppositeDefaultAssortmentTypology()
        {
            if (!AssortmentCategories.IsLoaded)
            {
                AssortmentCategories.LoadItems();
            }
            return  AssortmentCategories.Any(x => (x.DefaultAssortmentTypology == null && x.AssortmentTypology != null) || (x.DefaultAssortmentTypology != null && !x.DefaultAssortmentTypology.CompareAssortmentTypology(x.AssortmentTypology)));
        }
    }
}
