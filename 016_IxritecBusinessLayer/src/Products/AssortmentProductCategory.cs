/*
 * Loads one node of a product-category hierarchy from the HierarchyNode table. It exposes the
 * node's name and id path, plus a parent and children that are loaded lazily. The two constructors
 * pick the hierarchy in different ways: one takes a sales team and uses that team's first
 * hierarchy of type IntType, and the other takes an explicit hierarchy id. Each fills the macro in
 * the common select with its own condition and throws RecordNotFoundException when no row comes
 * back. Each also builds its parent and children in the same mode, so navigating up or down never
 * switches from sales-team lookup to hierarchy-id lookup.
 */
namespace Ixritec.BusinessLayer.Products {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ixritec.BusinessLayer.Infrastructure;
	using Ixritec.BusinessLayer.Infrastructure.Database;
	using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
	using Ixritec.BusinessLayer.SalesTeams;

	public class AssortmentProductCategory {
		internal const int IntType = 11;
		/// <summary>
		/// Chooses, among the sales team's hierarchies of type IntType, the one with the lowest
		/// HIE_ID; limit 1 keeps the subquery scalar when a team has several.
		/// </summary>
		internal const string AssortmentProductCategoryDefaultConditionStatement = " and\r\n         Hierarchy.HIE_ID = (select AssortmentProductCategoryHierarchy.HIE_ID\r\n                               from Hierarchy as AssortmentProductCategoryHierarchy\r\n                              where AssortmentProductCategoryHierarchy.HIE_INTTYPE = @hierarchyIntType \r\n                                and AssortmentProductCategoryHierarchy.ST_ID = @salesTeamId\r\n                                 order by AssortmentProductCategoryHierarchy.HIE_ID limit 1)";
		internal const string AssortmentProductCategoryConditionStatement = " and\r\n         Hierarchy.HIE_ID = @hierarchyId";

		private const string MacroAssortmentProductCategoryCondition = "%MACRO_ASSORTMENT_PRODUCT_CATEGORY_CONDITION%";
		/// <summary>
		/// The where 1 = 1 lets either condition, each beginning with " and", be spliced in at the
		/// macro without changing the query's shape.
		/// </summary>
		private const string AssortmentProductCategoryStatement = @"
         select HierarchyNode.HIE_ID as HierarchyId,
                HierarchyNode.HIN_Name as Name,
                HierarchyNode.HIN_IDPath as IdPath,
                HierarchyNode.HIN_SuperID as SuperId
           from Hierarchy
                join HierarchyNode
                  on HierarchyNode.HIE_ID = Hierarchy.HIE_ID
                 and HierarchyNode.HIN_ID = @hinId
          where 1 = 1 %MACRO_ASSORTMENT_PRODUCT_CATEGORY_CONDITION%";

		/// <summary>
		/// Lazy, so a parent is queried only on first access to Parent; walking up a chain loads
		/// one node per step.
		/// </summary>
		private readonly Lazy<AssortmentProductCategory> _parentAssortmentProductCategory;
		private readonly Lazy<AssortmentProductCategoryCollection> _childrenAssortmentProductCategoryCollection;

		/// <summary>
		/// Sales-team variant: the hierarchy is resolved by the default condition, and children and
		/// the parent are looked up the same way.
		/// </summary>
		internal AssortmentProductCategory(SalesTeam salesTeam, int assortmentProductCategoryInternalId) {
			this.AssortmentProductCategoryInternalId = assortmentProductCategoryInternalId;
			using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentProductCategoryStatement.Replace(MacroAssortmentProductCategoryCondition, AssortmentProductCategoryDefaultConditionStatement), true,
																	new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
																	new DbIntParameter("hierarchyIntType", IntType),
																	new DbIntParameter("hinId", assortmentProductCategoryInternalId))) {
				if (dataReaderRow == null) {
					throw new RecordNotFoundException();
				}

				this.FillFieldsFromDataReader(dataReaderRow);
			}

			// Children are the nodes whose parent is this id, within the hierarchy the sales team
			// resolves to.
			this._childrenAssortmentProductCategoryCollection = new Lazy<AssortmentProductCategoryCollection>(() => new AssortmentProductCategoryCollection(salesTeam, assortmentProductCategoryInternalId));
			// A null SuperId marks a top node, so Parent returns null instead of querying.
			this._parentAssortmentProductCategory = new Lazy<AssortmentProductCategory>(
				() => this.SuperId.HasValue ? new AssortmentProductCategory(salesTeam, this.SuperId.Value) : null);
		}

		internal AssortmentProductCategory(int hierarchyInternalId, int assortmentProductCategoryInternalId) {
			this.HierarchyInternalId = hierarchyInternalId;
			this.AssortmentProductCategoryInternalId = assortmentProductCategoryInternalId;
			// The node must belong to hierarchyId as well as match hinId; if it doesn't, no row
			// returns and the constructor throws.
			using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentProductCategoryStatement.Replace(MacroAssortmentProductCategoryCondition, AssortmentProductCategoryConditionStatement), true,
	                                                        new DbIntParameter("hierarchyId", this.HierarchyInternalId),
	                                                        new DbIntParameter("hinId", assortmentProductCategoryInternalId))) {
				if (dataReaderRow == null) {
					throw new RecordNotFoundException();
				}

				this.FillFieldsFromDataReader(dataReaderRow);

				this._parentAssortmentProductCategory = new Lazy<AssortmentProductCategory>(
					() => {
						if (!this.SuperId.HasValue) {
							return null;
						}

						return new AssortmentProductCategory(this.HierarchyInternalId, this.SuperId.Value);
					});
			}

			this._childrenAssortmentProductCategoryCollection = new Lazy<AssortmentProductCategoryCollection>(() => new AssortmentProductCategoryCollection(this.HierarchyInternalId, assortmentProductCategoryInternalId));
		}

		public int AssortmentProductCategoryInternalId { get; }
		public string Name { get; internal set; }
		/// <summary>
		/// Loaded on the first read and reused after that.
		/// </summary>
		public AssortmentProductCategoryCollection Childrend {
			get {
				return this._childrenAssortmentProductCategoryCollection.Value;
			}
		}

		public AssortmentProductCategory Parent {
			get {
				return this._parentAssortmentProductCategory.Value;
			}
		}

		public List<int> HierarchyPath { get; private set; }
		internal int HierarchyInternalId { get; private set; }
		internal string IdPath { get; set; }
		internal int? SuperId { get; set; }

		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow) {
			// A null HierarchyId becomes 0.
			this.HierarchyInternalId = dataReaderRow.GetIntValue("HierarchyId").GetValueOrDefault();
			this.Name = dataReaderRow.GetStringValue("Name", true);
			this.IdPath = dataReaderRow.GetStringValue("IdPath", true);
			this.SuperId = dataReaderRow.GetIntValue("SuperId");
			// Splits the dot-separated id path into ints and drops empty segments, so ".4.17."
			// gives [4, 17]; a non-numeric segment makes Convert.ToInt32 throw FormatException.
			this.HierarchyPath = this.IdPath.Split('.')
									.Where(x => !string.IsNullOrWhiteSpace(x))
									.Select(y => Convert.ToInt32(y))
									.ToList();
		}
	}
}
