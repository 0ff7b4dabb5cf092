/*
 * Presents the compensated-type rows of a compensation draft's temporary item table as an
 * editable, keyed collection, joined to product data and to the sales team's product data. Items
 * load through the base collection from the SQL fragments below, with the draft's sales team,
 * temporary id and the compensated item type bound as parameters. Adding and removing items first
 * writes to the draft's temporary repository, then updates the in-memory collection, then clears
 * that item's custom and batch validation results. Adding needs a loaded collection and a product
 * found in the draft's available products, which are built and loaded on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class EditableCompensatedItemCollection : BusinessObjectCollection<int, EditableCompensatedItem>
    {
        #region SQL Statements
        private const string PrimaryKeyStatement = "TemporaryCompensationItem.CompensationItemInternalId";

        private const string FromStatement =
           @"
         TemporaryCompensationItem
            left outer join Product 
              on Product.PRD_ID = TemporaryCompensationItem.ProductInternalId
            left outer join ProductST
              on ProductST.PRD_ID = TemporaryCompensationItem.ProductInternalId
             and ProductST.ST_ID = @stId";

        /// <summary>
        /// The fragment starts with "and", so it must follow an existing condition rather than
        /// stand alone.
        /// </summary>
        private const string WhereStatement =
           @"
         and TemporaryCompensationItem.CompensationInternalId = @guId
         and TemporaryCompensationItem.CompensationItemType = @IntItemType";

        /// <summary>
        /// Yields a row for each compensated order row of the compensation whose type is set but is
        /// not a compensated-row-type codelist key enabled for the sales team, because the left
        /// join leaves CodelistType.CL_KEY null exactly then.
        /// </summary>
        private const string ItemsWithInvalidReasonStatement =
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
                 and CodeListType.CL_KEY is null";

        #endregion

        #region Fields
        private readonly CompensationDraft _compensationDraft;
        /// <summary>
        /// Lazy, so the product list and the reason codelist are built only when first read.
        /// </summary>
        private readonly Lazy<ProductCollection> _availableCompensatedProducts;
        private readonly Lazy<CodelistItemCollection> _reasonCollection;
        /// <summary>
        /// Separate instance, created on the first read of NotEmptyCompensatedItems and reused, so
        /// reloading it leaves this collection's items as they are.
        /// </summary>
        private EditableCompensatedItemCollection _editableCompensatedItemCollection;
        #endregion

        #region Constructors
        internal EditableCompensatedItemCollection(CompensationDraft compensationDraft)
            : base(PrimaryKeyStatement, FromStatement, WhereStatement,
                new DbIntParameter("stId", compensationDraft.SalesTeam.SalesTeamInternalId),
                new DbStringParameter("guId", compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("IntItemType", (int)CompensationItemType.Compensated))
        {
            _compensationDraft = compensationDraft;
            _availableCompensatedProducts = new Lazy<ProductCollection>(() => new ProductCollection(_compensationDraft, null));
            _reasonCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensatedRowType, compensationDraft.SalesTeam));
        }
        #endregion

        #region Public properties
        public CodelistItemCollection ReasonTypePossibleValues
        {
            get { return _reasonCollection.Value; }
        }

        /// <summary>
        /// True when the query returns at least one row, and a null reader counts as no rows.
        /// </summary>
        public bool ItemsRemovedDueToInvalidReason
        {
            get
            {
                bool itemsRemoved = false;
                using (DbDataReader reader = _compensationDraft.CompensationConfigurationRepository.GetDataReaderCustomSqlStatement(
                    ItemsWithInvalidReasonStatement,
                    new DbIntParameter("CompensatedEnumValue", (int)CompensationItemType.Compensated),
                    new DbIntParameter("CodelistId", (int)CodelistItemId.CompensatedRowType)))
                {
                    itemsRemoved = reader != null && reader.Any();
                }
                return itemsRemoved;
            }
        }
        #endregion

        #region Public methods
        public EditableCompensatedItem GetCompensatedItem(int compensatedItemInternalId)
        {
            return GetObjectByInternalId(compensatedItemInternalId);
        }

        public EditableCompensatedItem GetCompensatedItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Hands the builder's filters to the base load, for example to keep only one product's
        /// items.
        /// </summary>
        public IEnumerable<int> LoadItems(EditableCompensatedItemCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Throws InvalidOperationException when the collection is not loaded or the product is not
        /// among the available compensated products.
        /// </summary>
        public EditableCompensatedItem AddCompensatedItem(Product product, CodelistItem reason)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            if (!_availableCompensatedProducts.Value.IsLoaded)
                _availableCompensatedProducts.Value.LoadItems();

            if (_availableCompensatedProducts.Value.GetProductByInternalId(product.ProductInternalId) == null)
                throw new InvalidOperationException();

            // The id comes from the repository and is used both for the stored row and for the new
            // in-memory item, so the two stay matched.
            int itemId = _compensationDraft.CompensationTemporaryRepository.GetNextItemId(_compensationDraft);
            _compensationDraft.CompensationTemporaryRepository.InsertNewCompensatedItem(_compensationDraft, itemId, product, _compensationDraft.Customer, reason);

            EditableCompensatedItem compensatedItem = new EditableCompensatedItem(_compensationDraft, itemId);
            compensatedItem.InitializationItem();
            InsertItem(compensatedItem);
            _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(compensatedItem.CompensatedItemInternalId);
            return compensatedItem;
        }

        /// <summary>
        /// Order of steps: the quantity is set to zero, the stored row is deleted, the draft drops
        /// its manual percentage-reason entry for this id, and then the item leaves the collection.
        /// </summary>
        public void RemoveCompensatedItem(EditableCompensatedItem compensatedItem)
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            compensatedItem.Quantity = decimal.Zero;
            _compensationDraft.CompensationTemporaryRepository.DeleteCompensationItem(_compensationDraft.TemporaryCompensationInternalId, compensatedItem.CompensatedItemInternalId);
            _compensationDraft.RemovePercentageReasonManualyItem(compensatedItem.CompensatedItemInternalId);
            DeleteItem(compensatedItem);
            _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(compensatedItem.CompensatedItemInternalId);
        }
        #endregion

        #region Internal properties
        /// <summary>
        /// Each read reloads the separate collection and keeps only items with a positive quantity
        /// and a unit, so an item with quantity 0 or with no unit is left out.
        /// </summary>
        internal List<EditableCompensatedItem> NotEmptyCompensatedItems
        {
            get
            {
                _editableCompensatedItemCollection = _editableCompensatedItemCollection ?? new EditableCompensatedItemCollection(_compensationDraft);
                _editableCompensatedItemCollection.LoadItems();
                return _editableCompensatedItemCollection.Where(x => x.Quantity > decimal.Zero && x.Unit != null).ToList();
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// The item is built from the draft and its key alone.
        /// </summary>
        protected override EditableCompensatedItem Load(int primaryKey)
        {
            return new EditableCompensatedItem(_compensationDraft, primaryKey);
        }
        #endregion
    }
}
