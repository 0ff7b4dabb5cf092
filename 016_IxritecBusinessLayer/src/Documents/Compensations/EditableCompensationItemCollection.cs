/*
 * Manages a draft's compensation items in the temporary item table, limited to the Compensation
 * item type. The base collection builds its query from the joined FROM clause plus the extra
 * conditions, keyed on CompensationItemInternalId, and Load creates one item per key. Adding
 * checks the product against a lazily loaded list of products usable for compensation, inserts the
 * row, then builds, initializes and stores the item. Removal runs the repository, database and
 * list steps in order. Both operations clear the item's validation results and need the collection
 * to be loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class EditableCompensationItemCollection : BusinessObjectCollection<int, EditableCompensationItem>
    {
        #region Instance Fields

        private readonly CompensationDraft _compensationDraft;
        /// <summary>
        /// Created on first access, so the product and reason lists are read only when
        /// AddCompensationItem or ReasonTypePossibleValues needs them.
        /// </summary>
        private readonly Lazy<ProductCollection> _availableCompensationProducts;
        private readonly Lazy<CodelistItemCollection> _reasonCollection;

        /// <summary>
        /// A second collection for the same draft. It is created on the first use of
        /// NotEmptyCompensationItems and reused after that.
        /// </summary>
        private EditableCompensationItemCollection _editableCompensationItemCollection;

        #endregion

        #region Statements

        private const string Statement =
            @"
         TemporaryCompensationItem
            left outer join Product 
              on Product.PRD_ID = TemporaryCompensationItem.ProductInternalId
            left outer join ProductST
              on ProductST.PRD_ID = TemporaryCompensationItem.ProductInternalId
             and ProductST.ST_ID = @stId";

        private const string Statement2 =
            @"
         and TemporaryCompensationItem.CompensationInternalId = @guId
         and TemporaryCompensationItem.CompensationItemType = @IntItemType";


        #endregion
       
        #region Constructors

        /// <summary>
        /// The key column is qualified with its table because Statement joins Product and
        /// ProductST.
        /// </summary>
        internal EditableCompensationItemCollection(
            CompensationDraft compensationDraft)
            : base(
                "TemporaryCompensationItem.CompensationItemInternalId",
                Statement,
                Statement2,
                new DbIntParameter("stId", compensationDraft.SalesTeam.SalesTeamInternalId),
                new DbStringParameter("guId", compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("IntItemType", (int)CompensationItemType.Compensation))
        {
            _compensationDraft = compensationDraft;

            _availableCompensationProducts = new Lazy<ProductCollection>(() => new ProductCollection(
                _compensationDraft,
                ProductSTData.FlagUsableForCompensation));

            _reasonCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensationRowType, compensationDraft.SalesTeam));
        }

        #endregion

        #region Properties

        public CodelistItemCollection ReasonTypePossibleValues
        {
            get { return _reasonCollection.Value; }
        }

        /// <summary>
        /// True when the draft has at least one Compensated order row whose type is set but matches
        /// no CompensationRowType codelist key enabled for the sales team. For such rows the left
        /// join leaves CL_KEY null. A null reader counts as false.
        /// </summary>
        public bool ItemsRemovedDueToInvalidReason
        {
            get
            {
                bool result = false;
                // Reads OrderRow, not the temporary item table, and uses the Compensated item type
                // rather than Compensation.
                using (DbDataReader reader = _compensationDraft.CompensationConfigurationRepository.GetDataReaderCustomSqlStatement(
                    @"select 1 from OrderRow
           left outer join Codelist as CodelistType
                  on CodelistType.CL_ID = @CodelistId
                  and CodelistType.CL_KEY = OrderRow.ORDR_Type
                  and CodelistType.CL_KEY in (select CL_Key from Codelist 
                                        where Codelist.CL_ID = @CodelistId AND Exists (
                                                select 1 from CodelistST 
                                                where CodelistST.CL_ID = Codelist.CL_ID 
                                                      and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                      and CodelistST.ST_ID = @SalesTeamInternalId)
                                        order by 
                                            coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                            CL_TParam COLLATE NOCASE ASC)
            where
                 OrderRow.ORD_TID = @CompensationInternalId 
                 and OrderRow.ORDR_IntType = @CompensatedEnumValue
                 and OrderRow.ORDR_Type is not null
                 and CodeListType.CL_KEY is null",
                    new DbIntParameter("CompensatedEnumValue", (int)CompensationItemType.Compensated),
                    new DbIntParameter("CodelistId", (int)CodelistItemId.CompensationRowType)))
                {

                    result = reader != null && reader.Any();
                }
                return result;
            }
        }

        #endregion

        #region Methods

        public EditableCompensationItem GetCompensationItem(int compensationItemInternalId)
        {
            return GetObjectByInternalId(compensationItemInternalId);
        }

        public EditableCompensationItem GetCompensationItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Exposes the base filtered load with this collection's own builder type, so callers can
        /// narrow the items, for example to one product.
        /// </summary>
        public IEnumerable<int> LoadItems(EditableCompensationItemCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Throws InvalidOperationException when the collection is not loaded or the product is not
        /// usable for compensation; a null product throws when its id is read. The row is inserted
        /// before the item is built, and InitializationItem runs before the item joins the list.
        /// </summary>
        public EditableCompensationItem AddCompensationItem(Product product, CodelistItem reason, ProductPackage package)
        {
            // Check whether object has been loaded
            if (!IsLoaded)
                throw new System.InvalidOperationException();

            // Load products usable for compensation if not loaded yet
            if (!_availableCompensationProducts.Value.IsLoaded)
                _availableCompensationProducts.Value.LoadItems();

            // Check whether product is useable for compensation
            if (_availableCompensationProducts.Value.GetProductByInternalId(product.ProductInternalId) == null)
                throw new System.InvalidOperationException();

            // Get the next item id
            int itemId = _compensationDraft.CompensationTemporaryRepository.GetNextItemId(_compensationDraft);

            // Create new compensation item
            _compensationDraft.CompensationTemporaryRepository.InsertNewCompensationItem(
                _compensationDraft,
                itemId,
                product,
                _compensationDraft.Customer,
                reason,
                package);

            // Instantiate editable compensation item
            EditableCompensationItem compensationItem = new EditableCompensationItem(_compensationDraft, itemId);
            compensationItem.InitializationItem();

            // Add it into internal list
            InsertItem(compensationItem);

            // Clear additional custom validation results
            _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(compensationItem.CompensationItemInternalId);

            // Return newly added compensationItem object
            return compensationItem;
        }

        /// <summary>
        /// The warehouse repository and the Quantity reset act on the item before its row is
        /// deleted. The item's id is still read for the final validation clear after it has left
        /// the list.
        /// </summary>
        public void RemoveCompensationItem(EditableCompensationItem compensationItem)
        {
            // Check whether object has been loaded
            if (!IsLoaded)
                throw new System.InvalidOperationException();
            
            //remove item from collections
            _compensationDraft.CompensationWarehouseRepository.RemoveEditableUnloadItem(compensationItem);
            compensationItem.Quantity = 0;

            // Remove item from database
            _compensationDraft.CompensationTemporaryRepository.DeleteCompensationItem(
                _compensationDraft.TemporaryCompensationInternalId,
                compensationItem.CompensationItemInternalId);

            // Remove compensationItem from saved list of compensationItems
            DeleteItem(compensationItem);
            
            // Clear additional custom validation results
            _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(compensationItem.CompensationItemInternalId);
            
        }

        /// <summary>
        /// Reloads the second collection on each access and keeps only items with a positive
        /// quantity and a unit set. For example, an item with Quantity 2 and no unit is left out.
        /// </summary>
        internal List<EditableCompensationItem> NotEmptyCompensationItems
        {
            get
            {
                this._editableCompensationItemCollection = this._editableCompensationItemCollection ?? new EditableCompensationItemCollection(this._compensationDraft);
                this._editableCompensationItemCollection.LoadItems();
                return this._editableCompensationItemCollection.Where(x => x.Quantity > 0 && x.Unit != null).ToList();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called by the base collection for each loaded key.
        /// </summary>
        protected override EditableCompensationItem Load(int primaryKey)
        {
            return new EditableCompensationItem(_compensationDraft, primaryKey);
        }

        #endregion
    }
}
