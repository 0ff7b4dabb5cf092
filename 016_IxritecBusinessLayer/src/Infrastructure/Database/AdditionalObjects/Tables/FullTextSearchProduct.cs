/*
 * Builds SQL filter fragments with parameters for product text search, for use through one lazily
 * created shared instance. GetFilterCondition starts from the base class's full-text statement for
 * the chosen plain columns. It then joins further subqueries with "union": a name-contains match,
 * customer product codes and barcodes. It wraps the result as "key in (...)". The POS-material
 * variants OR that product condition with a second subquery, and both halves add their parameters
 * to one shared list, so parameter names must stay distinct. UpdateSearchFields changes which
 * branches later calls take.
 */
using Ixritec.BusinessLayer.Codelists;
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Documents.Orders;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Products;
    using Ixritec.BusinessLayer.SalesTeams;

    /// <summary>
    /// Full text search product
    /// </summary>
    internal class FullTextSearchProduct : FullTextSearchTable
    {
        /// <summary>
        /// Finds products by the customer's own codes, matched by prefix, for the requested
        /// customer and every ancestor customer whose CST_IDPATH starts the requested path and lies
        /// between a prefix of the requested path and the path itself. The prefix keeps the leading
        /// digits plus one character: for "12/34/" the leading digits are "12" (6 - 4 = 2), so
        /// 2 + 1 = 3 characters give "12/", and ancestor customers from "12/" to "12/34/" are included.
        /// </summary>
        private const string ProductIdMappingStatement = @"
         select Map.PRD_ID
           from CustomerST as ReuestedCustomerST
                left outer join CustomerST as ParentCustomerST
                  on  ParentCustomerST.CST_IDPATH between substr(ReuestedCustomerST.CST_IDPATH,1,length(ReuestedCustomerST.CST_IDPATH) - length(ltrim(ReuestedCustomerST.CST_IDPATH, '0123456789')) + 1) and ReuestedCustomerST.CST_IDPATH
                 and ReuestedCustomerST.CST_IDPATH like ParentCustomerST.CST_IDPATH || '%'
                join CustomerProductCode as Map
                  on Map.CUS_ID = ParentCustomerST.CUS_ID            
                 and Map.CPC_VALUE like @searchTextProductIdMapping ESCAPE '^'
          where ReuestedCustomerST.CUS_ID = @customerIdProductIdMapping
            and ReuestedCustomerST.ST_ID = @salesTeamIdProductIdMapping";
        /// <summary>
        /// Matches barcodes that start or end with the search text. This is why two parameters are
        /// bound, for example "123%" and "%123".
        /// </summary>
        private const string ProdBarCodeStatement = @"
         select ProdBarCode.PRD_ID 
           from ProdBarCode 
	       where 
            ProdBarCode.PRDBC_ID like @searchTextProdBarCodeStart ESCAPE '^' or
            ProdBarCode.PRDBC_ID like @searchTextProdBarCodeEnd ESCAPE '^'";

        /// <summary>
        /// Returns POSDetail ids, not product ids, limited to one customer's POS rows. A row
        /// matches by serial number, tag number or the codelist text of its product's trade asset
        /// type, each by prefix or suffix. The left join lets rows whose product has no codelist
        /// entry still match on serial or tag number.
        /// </summary>
        private const string PosMaterialsBySerialNumberAndTagNumberAndTradeAssetType = @"
         select POSDetail.PD_ID
           from POSDetail
           join Product
             on Product.PRD_ID = POSDetail.PRD_ID
left outer join Codelist
             on Codelist.CL_ID = @fulltextTradeAssetType
            and Codelist.CL_KEY = Product.PRD_TradeAssetType
          where POSDetail.CUS_ID = @customerIdPosMaterial 
            and (   POSDetail.PD_SerialNumber like @fulltextPosMaterialEnd ESCAPE '^'
                 or POSDetail.PD_SerialNumber like @fulltextPosMaterialStart ESCAPE '^'
                 or POSDetail.PD_TagNumber like @fulltextPosMaterialEnd ESCAPE '^'
                 or POSDetail.PD_TagNumber like @fulltextPosMaterialStart ESCAPE '^'
                 or Codelist.CL_TParam like @fulltextPosMaterialEnd ESCAPE '^'
                 or Codelist.CL_TParam like @fulltextPosMaterialStart ESCAPE '^')";

        /// <summary>
        /// Although the join is outer, the where clause tests only Codelist.CL_TParam. A product
        /// without a matching codelist row gives NULL there and fails both "like" tests.
        /// </summary>
        private const string ProductsByTradeAssetTypeName = @"
         select Product.PRD_ID
           from Product
left outer join Codelist
             on Codelist.CL_ID = @fulltextTradeAssetType
            and Codelist.CL_KEY = Product.PRD_TradeAssetType
          where (   Codelist.CL_TParam like @fulltextPosMaterialEnd ESCAPE '^'
                 or Codelist.CL_TParam like @fulltextPosMaterialStart ESCAPE '^')";

        /// <summary>
        /// Matches the text anywhere in the product name. The parameter is bound as "%text%".
        /// </summary>
        private const string FullTextInTheMiddleStatement = @"
         select Product.PRD_ID
           from Product
          where Product.PRD_Name like @fulltextInTheMiddle ESCAPE '^' ";

        /// <summary>
        /// Maps the plain-column search fields to their column names. CustomerProductCode and
        /// Barcode have no entry because each is searched by its own subquery instead.
        /// </summary>
        private readonly Dictionary<ProductSearchField, FullTextSearchTableField> _fields;

        private static FullTextSearchProduct _instance;
        /// <summary>
        /// Chooses which search branches GetFilterCondition builds. LINQ re-reads it on every
        /// Contains or Except call.
        /// </summary>
        private IEnumerable<ProductSearchField> _productSearchFields;

        private FullTextSearchProduct() : base("FullTextSearchProduct")
        {
            // By default, all nine search fields are enabled.
            _productSearchFields = new[]
            {
                ProductSearchField.Id,
                ProductSearchField.Name,
                ProductSearchField.LongName,
                ProductSearchField.PLUNumber,
                ProductSearchField.Barcode,
                ProductSearchField.CustomerProductCode,
                ProductSearchField.Note,
                ProductSearchField.ReservedText1,
                ProductSearchField.ReservedText2
            };

            _fields = new Dictionary<ProductSearchField, FullTextSearchTableField>
            {
                {ProductSearchField.Id, new FullTextSearchTableField("PRD_REALID", "PRD_REALID")},
                {ProductSearchField.Name, new FullTextSearchTableField("PRD_NAME", "PRD_NAME")},
                {ProductSearchField.LongName, new FullTextSearchTableField("PRD_LONGNAME", "PRD_LONGNAME")},
                {ProductSearchField.PLUNumber, new FullTextSearchTableField("PRD_PLU", "PRD_PLU")},
                {ProductSearchField.Note, new FullTextSearchTableField("PRD_NOTE", "PRD_NOTE")},
                {ProductSearchField.ReservedText1, new FullTextSearchTableField("PRD_TRESERVED", "PRD_TRESERVED")},
                {ProductSearchField.ReservedText2, new FullTextSearchTableField("PRD_TRESERVED2", "PRD_TRESERVED2")}
            };
        }

        /// <summary>
        /// The instance is created on first access and then shared. Search-field changes made
        /// through UpdateSearchFields therefore affect every later caller.
        /// </summary>
        public static FullTextSearchProduct Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FullTextSearchProduct();
                }

                return _instance;
            }
        }

        internal void UpdateSearchFields(IEnumerable<ProductSearchField> productSearchFields)
        {
            // The sequence is stored as it is passed in, not copied.
            _productSearchFields = productSearchFields;
        }

        public Filter GetFilter(string searchText, string primaryKeyField, Customer customer, SalesTeam salesTeam)
        {
            var parameters = new List<DbParameter>();

            // The condition is prefixed with " and ", so it has to be appended to an existing
            // where clause.
            return new Filter($" and {GetFilterCondition(searchText, primaryKeyField, customer, salesTeam, parameters)}", parameters.ToArray());
        }

        public Filter GetFilterForPosMaterial(string searchText, string productPrimaryKeyField, string posMaterialPrimaryKeyField, Customer customer)
        {
            var parameters = new List<DbParameter>();

            // The product condition and the POS condition are ORed inside parentheses. Because
            // salesTeam is passed as null, the customer-product-code subquery is never added here.
            // customer is dereferenced by the POS half, so it must not be null.
            return new Filter($" and ({GetFilterCondition(searchText, productPrimaryKeyField, customer, null, parameters)}" + $" or {GetFilterConditionForPosMaterial(searchText, posMaterialPrimaryKeyField, customer, parameters)})", parameters.ToArray());
        }

        public Filter GetFilterForProductsForNewPosMaterialItem(string searchText, string primaryKeyField, Customer customer, SalesTeam salesTeam)
        {
            var parameters = new List<DbParameter>();

            // Both halves use the same primaryKeyField, because ProductsByTradeAssetTypeName
            // returns product ids. The salesTeam argument is not passed on, so the
            // customer-product-code branch is skipped.
            return new Filter($" and ({GetFilterCondition(searchText, primaryKeyField, customer, null, parameters)}" + $" or {GetFilterConditionForNewPosMaterialItem(searchText, primaryKeyField, parameters)})", parameters.ToArray());
        }

        internal FullTextSearchTableField[] GetProductExcludedFieldsInOrder()
        {
            // Builds the product field list from the order search settings. PLU, Note and both
            // reserved texts are always in it. Id, Name and LongName are added only when the order
            // search lacks OrderedProductId, OrderProductName or OrderedProductLongName
            // respectively.
            IEnumerable<OrderSearchField> orderSearchFields = FullTextSearchOrder.GetFinalOrderSearchFields();

            var fields = new List<FullTextSearchTableField>
            {
                _fields[ProductSearchField.PLUNumber],
                _fields[ProductSearchField.Note],
                _fields[ProductSearchField.ReservedText1],
                _fields[ProductSearchField.ReservedText2]
            };

            if (!orderSearchFields.Contains(OrderSearchField.OrderedProductId))
            {
                fields.Add(_fields[ProductSearchField.Id]);
            }

            if (!orderSearchFields.Contains(OrderSearchField.OrderProductName))
            {
                fields.Add(_fields[ProductSearchField.Name]);
            }

            if (!orderSearchFields.Contains(OrderSearchField.OrderedProductLongName))
            {
                fields.Add(_fields[ProductSearchField.LongName]);
            }

            return fields.ToArray();
        }

        private string GetFilterCondition(string searchText, string primaryKeyField, Customer customer, SalesTeam salesTeam, List<DbParameter> parameters)
        {
            // The escaped text is used for the "like" subqueries. The base full-text statement
            // gets the raw searchText.
            var transformedSearchText = TransformSeachTestForLike(searchText);

            var whereStatement = string.Empty;

            // the list of generally available full text search fields, but it can be reduced because of the "like" search fields below
            var productFullTextSearchTableFields = GetProductFullTextSearchTableFields();

            // When no plain columns are selected, nothing is taken from the base class, and the
            // first added subquery becomes the head of the union.
            if (productFullTextSearchTableFields.Any())
            {
                var unusedSearchTableFields = GetUnusedSearchTableFields(productFullTextSearchTableFields);

                if (unusedSearchTableFields.Any())
                {
                    // The _fields entries that were not selected are passed to the base statement.
                    // When every mapped field is selected, the overload without a field list is
                    // used instead.
                    whereStatement = GetFilterFullTextSearchStatement(searchText, unusedSearchTableFields);
                }
                else
                {
                    whereStatement = GetFilterFullTextSearchStatement(searchText);
                }
            }

            // The name-contains subquery is skipped for blank text, since "%%" would match every
            // name. It also needs Name among the selected fields.
            if (!string.IsNullOrWhiteSpace(transformedSearchText) && productFullTextSearchTableFields.Contains(ProductSearchField.Name))
            {
                whereStatement = AddUnion(whereStatement);

                whereStatement += FullTextInTheMiddleStatement;

                parameters.Add(new DbStringParameter("@fulltextInTheMiddle", $"%{transformedSearchText}%", true));
            }

            // This branch needs both customer and salesTeam. The mapping query filters on their
            // internal ids.
            if (_productSearchFields.Contains(ProductSearchField.CustomerProductCode) && customer != null && salesTeam != null)
            {
                whereStatement = AddUnion(whereStatement);

                whereStatement += ProductIdMappingStatement;

                parameters.Add(new DbIntParameter("@customerIdProductIdMapping", customer.CustomerInternalId));
                parameters.Add(new DbIntParameter("@salesTeamIdProductIdMapping", salesTeam.SalesTeamInternalId));
                parameters.Add(new DbStringParameter("@searchTextProductIdMapping", $"{transformedSearchText}%", true));
            }

            // Barcode matching does not depend on customer or text length. An empty search text
            // gives "%" for both parameters.
            if (_productSearchFields.Contains(ProductSearchField.Barcode))
            {
                whereStatement = AddUnion(whereStatement);

                whereStatement += ProdBarCodeStatement;
                
                parameters.Add(new DbStringParameter("@searchTextProdBarCodeStart", $"{transformedSearchText}%", true));
                parameters.Add(new DbStringParameter("@searchTextProdBarCodeEnd", $"%{transformedSearchText}", true));
            }

            // Example: with Name and Barcode selected and text "ab", the result is "PK in
            // (<full-text> union <name like '%ab%'> union <barcode like 'ab%' or '%ab'>)".
            return $"{primaryKeyField} in ({whereStatement}) ";
        }

        private FullTextSearchTableField[] GetUnusedSearchTableFields(ProductSearchField[] productFullTextSearchTableFields)
        {
            // The dictionary is copied, so the removals below leave the shared _fields map intact.
            var productFullTextSearchTableFieldsDictionary = _fields.ToDictionary(x => x.Key, x => x.Value);
            foreach (var fullTextSearchTableField in productFullTextSearchTableFields)
            {
                // Remove ignores keys that are not present. Example: if Id and Name are selected,
                // the fields for LongName, PLU, Note and both reserved texts remain.
                productFullTextSearchTableFieldsDictionary.Remove(fullTextSearchTableField);
            }

            return productFullTextSearchTableFieldsDictionary.Values.ToArray();
        }

        private string AddUnion(string whereStatement)
        {
            var res = whereStatement;
            // The separator is added only after existing text. This keeps the first subquery from
            // starting with "union".
            if (!string.IsNullOrEmpty(whereStatement))
            {
                res = whereStatement + $" union ";
            }

            return res;
        }

        private static string GetFilterConditionForPosMaterial(string searchText, string primaryKeyField, Customer customer, List<DbParameter> parameters)
        {
            const string whereStatement = PosMaterialsBySerialNumberAndTagNumberAndTradeAssetType;

            var transformedSearchText = TransformSeachTestForLike(searchText);

            // Each parameter name here differs from those in GetFilterCondition, because both fill
            // the same list for one filter.
            parameters.Add(new DbIntParameter("@customerIdPosMaterial", customer.CustomerInternalId));
            // The codelist id limits the join to POS-material type entries, so CL_KEY is compared
            // only within that list.
            parameters.Add(new DbIntParameter("@fulltextTradeAssetType", (int)CodelistItemId.PosMaterialType));
            parameters.Add(new DbStringParameter("@fulltextPosMaterialStart", $"{transformedSearchText}%", true));
            parameters.Add(new DbStringParameter("@fulltextPosMaterialEnd", $"%{transformedSearchText}", true));
            
            return $"{primaryKeyField} in ({whereStatement}) ";
        }

        private static string GetFilterConditionForNewPosMaterialItem(string searchText, string primaryKeyField, List<DbParameter> parameters)
        {
            const string whereStatement = ProductsByTradeAssetTypeName;

            var transformedSearchText = TransformSeachTestForLike(searchText);

            parameters.Add(new DbIntParameter("@fulltextTradeAssetType", (int)CodelistItemId.PosMaterialType));
            parameters.Add(new DbStringParameter("@fulltextPosMaterialStart", $"{transformedSearchText}%", true));
            parameters.Add(new DbStringParameter("@fulltextPosMaterialEnd", $"%{transformedSearchText}", true));

            return $"{primaryKeyField} in ({whereStatement}) ";
        }

        private static string TransformSeachTestForLike(string searchText)
        {
            // Turns every "%" into "^%", which the queries' ESCAPE '^' clauses read as a literal
            // percent sign. Example: "50%" becomes "50^%", and the contains pattern becomes
            // "%50^%%". A null searchText would throw here.
            return searchText.Replace("%", "^%");
        }

        private ProductSearchField[] GetProductFullTextSearchTableFields()
        {
            // Removes the two fields served by their own subqueries, leaving those handled by full
            // text. Except also drops duplicate entries.
            var whereStatement = _productSearchFields.Except(new[] {ProductSearchField.CustomerProductCode,
                                                                    ProductSearchField.Barcode});

            return whereStatement.ToArray();
        }
    }
}
