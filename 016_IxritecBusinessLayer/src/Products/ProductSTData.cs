/*
 * Loads and exposes one product's settings for one sales team: flags, two text, two decimal and
 * two integer custom fields, a note, twelve codelist selections, attachments and general info. The
 * constructor reads at most one ProductST row for the product and sales team pair and fills the
 * fields from it. Codelist items, the static possible-value collections, the repositories and the
 * attachments are wrapped in Lazy, so their lookups run only on first access. General info is
 * built by CreateGenInfo, and SaveGenInfo saves whatever CurrentGenInfo holds, which is null until
 * CreateGenInfo has run.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Attachments;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.GeneralInfo.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products.Filters;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Products
{
    /// <summary>
    /// Holds the data for one product and sales team pair. All reads from the ProductST table
    /// happen in the constructor; the properties afterwards return stored values or resolve their
    /// Lazy wrappers.
    /// </summary>
    public class ProductSTData
    {
        /// <summary>
        /// Kept so the attachment, general info and must-list calls can use the product's internal
        /// id after construction.
        /// </summary>
        private readonly Product _product;
        private readonly SalesTeam _salesTeam;

        private const string SqlStatement = @"
         select PST_Flags as PstFlags,
             PST_Note as Note, 
             PST_TReserved as TextField, 
             PST_TReserved2 as TextField2, 
             PST_NReserved as DecimalField, 
             PST_NReserved2 as DecimalField2, 
             PST_LReserved as IntegerField, 
             PST_LReserved2 as IntegerField2,
             PST_CL1 as Codelist1, 
             PST_CL2 as Codelist2, 
             PST_CL3 as Codelist3, 
             PST_CL4 as Codelist4, 
             PST_CL5 as Codelist5, 
             PST_CL6 as Codelist6,
             PST_CL7 as Codelist7, 
             PST_CL8 as Codelist8, 
             PST_CL9 as Codelist9, 
             PST_CL10 as Codelist10, 
             PST_CL11 as Codelist11, 
             PST_CL12 as Codelist12
           from ProductST
          where PRD_ID = @prd_id
            and ST_ID = @st_id";

        /// <summary>
        /// The constant "where 1 = 1" gives a complete where clause that the filter's
        /// WhereStatement text is appended to. Only whether a row comes back matters, so the query
        /// selects a constant.
        /// </summary>
        private const string SimpleProductStatement = @"
         select 1
           from Product 
          where 1 = 1";

        /// <summary>
        /// Created in the constructor but not instantiated until CreateGenInfo or SaveGenInfo first
        /// reads Value.
        /// </summary>
        private readonly Lazy<GenInfoTemporaryRepository> _genInfoTemporaryRepository;
        private readonly Lazy<GenInfoRepository> _genInfoRepository;
        private readonly Lazy<AttachmentCollection> _attachments;

        /// <summary>
        /// Not readonly because FillInternalFields assigns these fields, and readonly fields can be
        /// assigned only in a constructor or initializer. Each one is set exactly once during
        /// construction, by one of the two branches.
        /// </summary>
        private Lazy<CodelistItem> _codelistItem1;
        private Lazy<CodelistItem> _codelistItem2;
        private Lazy<CodelistItem> _codelistItem3;
        private Lazy<CodelistItem> _codelistItem4;
        private Lazy<CodelistItem> _codelistItem5;
        private Lazy<CodelistItem> _codelistItem6;
        private Lazy<CodelistItem> _codelistItem7;
        private Lazy<CodelistItem> _codelistItem8;
        private Lazy<CodelistItem> _codelistItem9;
        private Lazy<CodelistItem> _codelistItem10;
        private Lazy<CodelistItem> _codelistItem11;
        private Lazy<CodelistItem> _codelistItem12;

        /// <summary>
        /// Null until CreateGenInfo runs; each later call replaces it.
        /// </summary>
        private GenInfoCollection _currentGenInfo;

        /// <summary>
        /// Static, so the twelve possible-value collections are shared by all instances and each is
        /// built once, on the first read of its STCodelistNPossibleValues property.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist1));
        private static readonly Lazy<CodelistItemCollection> _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist2));
        private static readonly Lazy<CodelistItemCollection> _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist3));
        private static readonly Lazy<CodelistItemCollection> _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist4));
        private static readonly Lazy<CodelistItemCollection> _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist5));
        private static readonly Lazy<CodelistItemCollection> _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist6));
        private static readonly Lazy<CodelistItemCollection> _codelist7Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist7));
        private static readonly Lazy<CodelistItemCollection> _codelist8Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist8));
        private static readonly Lazy<CodelistItemCollection> _codelist9Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist9));
        private static readonly Lazy<CodelistItemCollection> _codelist10Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist10));
        private static readonly Lazy<CodelistItemCollection> _codelist11Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist11));
        private static readonly Lazy<CodelistItemCollection> _codelist12Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ProductSTCodelist12));

        /// <summary>
        /// Runs the ProductST query immediately. Both arguments are dereferenced for their internal
        /// ids, so null for either throws.
        /// </summary>
        public ProductSTData(Product product, SalesTeam salesTeam)
        {
            _product = product;
            _salesTeam = salesTeam;

            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement,
                true,
                new DbIntParameter("prd_id", product.ProductInternalId),
                new DbIntParameter("st_id", salesTeam.SalesTeamInternalId)))
            {
                // A null row means no ProductST record exists for this product and sales team.
                if (readerRow != null)
                {
                    FillInternalFields(readerRow);
                }
                else
                {
                    // Zero flags make IsUsableForCompensation, IsHighlighted and IsPromo return
                    // false instead of failing on a null Flags. Lazy wrappers returning null let
                    // every STCodelistNValue read succeed with null. The custom fields and the
                    // note stay at their default of null.
                    Flags = new Infrastructure.Flags(0);
                    _codelistItem1 = new Lazy<CodelistItem>(() => null);
                    _codelistItem2 = new Lazy<CodelistItem>(() => null);
                    _codelistItem3 = new Lazy<CodelistItem>(() => null);
                    _codelistItem4 = new Lazy<CodelistItem>(() => null);
                    _codelistItem5 = new Lazy<CodelistItem>(() => null);
                    _codelistItem6 = new Lazy<CodelistItem>(() => null);
                    _codelistItem7 = new Lazy<CodelistItem>(() => null);
                    _codelistItem8 = new Lazy<CodelistItem>(() => null);
                    _codelistItem9 = new Lazy<CodelistItem>(() => null);
                    _codelistItem10 = new Lazy<CodelistItem>(() => null);
                    _codelistItem11 = new Lazy<CodelistItem>(() => null);
                    _codelistItem12 = new Lazy<CodelistItem>(() => null);
                }
            }

            // These wrappers are set after the query in both branches. The attachment lambda
            // captures the product and sales team ids, so the collection is built for the Product
            // reference on first access to Attachments.
            _genInfoTemporaryRepository = new Lazy<GenInfoTemporaryRepository>(() => new GenInfoTemporaryRepository());
            _genInfoRepository = new Lazy<GenInfoRepository>(() => new GenInfoRepository());
            _attachments = new Lazy<AttachmentCollection>(() => new AttachmentCollection(AttachmentReference.Product, _product.ProductInternalId, null, _salesTeam.SalesTeamInternalId));
        }

        /// <summary>
        /// Null when no row was found or the column was null.
        /// </summary>
        public decimal? STDecimalField { get; internal set; }
        public string STTextField { get; internal set; }
        public int? STIntegerField { get; internal set; }
        public int? STIntegerField2 { get; internal set; }
        public string STTextField2 { get; internal set; }
        public decimal? STDecimalField2 { get; internal set; }

        /// <summary>
        /// Each flag property tests one mask against the stored PstFlags value. For example,
        /// PstFlags 0x18 has the 0x08 and 0x10 bits set and the 0x0100 bit clear, so
        /// IsUsableForCompensation and IsHighlighted are true and IsPromo is false.
        /// </summary>
        public bool IsUsableForCompensation => Flags.IsSet(FlagUsableForCompensation);

        public bool IsHighlighted => Flags.IsSet(FlagHighlighted);

        public bool IsPromo => Flags.IsSet(FlagPromo);

        /// <summary>
        /// Returns true when the filtered Product query returns at least one row.
        /// InsertMinimumMustListProducts runs for the customer first, and then the filter is built
        /// from the customer, this product and a one-element array holding only this sales team.
        /// The customer must be non-null because its id is read.
        /// </summary>
        public bool CheckIfIsOnCustomerMinimumMustList(Customer customer)
        {
            MinimumMustListProducts.InsertMinimumMustListProducts(customer.CustomerInternalId);
            var database = DatabaseContext.Current.Database;
            var filter = new MinimumMustListProductsFilter(customer.CustomerInternalId, _product.ProductInternalId, new[]{_salesTeam},
                                                 "PRD_ID");

            using(var records = database.ExecuteQueryTopOne(SimpleProductStatement + filter.WhereStatement,
                                                            false, filter.Parameters.ToArray()))
            {
                // A null result means no matching product row. The using block disposes a returned
                // row and skips disposal when the result is null.
                return records != null;
            }
        }

        #region Properties

        /// <summary>
        /// The first read builds the shared collection; later reads from any instance return the
        /// same object.
        /// </summary>
        public static CodelistItemCollection STCodelist1PossibleValues => _codelist1Collection.Value;
        public static CodelistItemCollection STCodelist2PossibleValues => _codelist2Collection.Value;
        public static CodelistItemCollection STCodelist3PossibleValues => _codelist3Collection.Value;
        public static CodelistItemCollection STCodelist4PossibleValues => _codelist4Collection.Value;
        public static CodelistItemCollection STCodelist5PossibleValues => _codelist5Collection.Value;
        public static CodelistItemCollection STCodelist6PossibleValues => _codelist6Collection.Value;
        public static CodelistItemCollection STCodelist7PossibleValues => _codelist7Collection.Value;
        public static CodelistItemCollection STCodelist8PossibleValues => _codelist8Collection.Value;
        public static CodelistItemCollection STCodelist9PossibleValues => _codelist9Collection.Value;
        public static CodelistItemCollection STCodelist10PossibleValues => _codelist10Collection.Value;
        public static CodelistItemCollection STCodelist11PossibleValues => _codelist11Collection.Value;
        public static CodelistItemCollection STCodelist12PossibleValues => _codelist12Collection.Value;

        /// <summary>
        /// Each read calls CustomLabelLoader again; this class does not cache the labels.
        /// </summary>
        public static string STCodelist1Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist1);
        public static string STCodelist2Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist2);
        public static string STCodelist3Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist3);
        public static string STCodelist4Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist4);
        public static string STCodelist5Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist5);
        public static string STCodelist6Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist6);
        public static string STCodelist7Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist7);
        public static string STCodelist8Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist8);
        public static string STCodelist9Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist9);
        public static string STCodelist10Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist10);
        public static string STCodelist11Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist11);
        public static string STCodelist12Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCodelist12);
        public static string STTextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCustomText);
        public static string STTextFiel2dLabel => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCustomText2);
        public static string STIntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCustomInteger);
        public static string STIntegerField2Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCustomInteger2);
        public static string STDecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCustomDecimal);
        public static string STDecimalField2Label => CustomLabelLoader.GetLabel(CustomLabel.ProductSTCustomDecimal2);
        /// <summary>
        /// Read from the Note column; null when there is no row.
        /// </summary>
        public string STNote { get; internal set; }

        /// <summary>
        /// The first read resolves the item and Lazy keeps the result. The result is null when the
        /// stored id was null or no ProductST row exists.
        /// </summary>
        public CodelistItem STCodelist1Value => _codelistItem1.Value;
        public CodelistItem STCodelist2Value => _codelistItem2.Value;
        public CodelistItem STCodelist3Value => _codelistItem3.Value;
        public CodelistItem STCodelist4Value => _codelistItem4.Value;
        public CodelistItem STCodelist5Value => _codelistItem5.Value;
        public CodelistItem STCodelist6Value => _codelistItem6.Value;
        public CodelistItem STCodelist7Value => _codelistItem7.Value;
        public CodelistItem STCodelist8Value => _codelistItem8.Value;
        public CodelistItem STCodelist9Value => _codelistItem9.Value;
        public CodelistItem STCodelist10Value => _codelistItem10.Value;
        public CodelistItem STCodelist11Value => _codelistItem11.Value;
        public CodelistItem STCodelist12Value => _codelistItem12.Value;

        /// <summary>
        /// Returns the collection from the most recent CreateGenInfo call, or null before any call.
        /// </summary>
        public GenInfoCollection CurrentGenInfo => _currentGenInfo;
        /// <summary>
        /// The first read constructs the attachment collection for this product and sales team.
        /// </summary>
        public AttachmentCollection Attachments => _attachments.Value;

        /// <summary>
        /// Always non-null after construction: either parsed from PstFlags or set to zero.
        /// </summary>
        internal Infrastructure.Flags Flags { get; set; }
        /// <summary>
        /// The masks occupy separate bits (0x08, 0x10, 0x0100), so one flags value can carry any
        /// combination of them.
        /// </summary>
        internal static int FlagUsableForCompensation => 0x08;
        internal static int FlagPromo => 0x0100;
        internal static int FlagHighlighted => 0x10;
 
        #endregion

        /// <summary>
        /// Initializes the temporary general info table for the product id string, then builds a
        /// new collection scoped to this sales team. Whether the products module is enabled is
        /// passed in as well. The new collection becomes CurrentGenInfo, so any earlier one is
        /// dropped.
        /// </summary>
        public GenInfoCollection CreateGenInfo()
        {
            _genInfoTemporaryRepository.Value.InitTemporaryTable(_product.ProductInternalId.ToString(), null, GenInfoReference.Product);
            var genInfo = new GenInfoCollection(GenInfoReference.Product, _product.ProductInternalId.ToString(), null, _salesTeam.SalesTeamInternalId, false, OneCodebaseModulesConfiguration.Instance.IsProductsModuleEnabled);
            _currentGenInfo = genInfo;
            return genInfo;
        }

        /// <summary>
        /// Saves CurrentGenInfo under the product id string, so CreateGenInfo must run first or
        /// null is passed to Save.
        /// </summary>
        public void SaveGenInfo(User user)
        {
            _genInfoRepository.Value.Save(CurrentGenInfo, _product.ProductInternalId.ToString(), null, user);
        }

        /// <summary>
        /// Copies one query row into the properties. The reader row is disposed when the
        /// constructor's using block ends, so every value has to be read here and not later.
        /// </summary>
        private void FillInternalFields(DbDataReaderRow readerRow)
        {
            // A null PstFlags column becomes 0, giving the same all-false flags as the no-row
            // case.
            Flags = new Infrastructure.Flags(readerRow.GetIntValue("PstFlags") ?? 0);

            STDecimalField = readerRow.GetDecimalValue("DecimalField");
            STDecimalField2 = readerRow.GetDecimalValue("DecimalField2");
            STTextField = readerRow.GetStringValue("TextField", true);
            STTextField2 = readerRow.GetStringValue("TextField2", true);
            STIntegerField = readerRow.GetIntValue("IntegerField");
            STIntegerField2 = readerRow.GetIntValue("IntegerField2");
            STNote = readerRow.GetStringValue("Note", true);

            // The codelist ids are read into locals now, while the row is still open. The Lazy
            // lambdas below capture these int? values and do not hold the reader.
            var codelist1 = readerRow.GetIntValue("Codelist1");
            var codelist2 = readerRow.GetIntValue("Codelist2");
            var codelist3 = readerRow.GetIntValue("Codelist3");
            var codelist4 = readerRow.GetIntValue("Codelist4");
            var codelist5 = readerRow.GetIntValue("Codelist5");
            var codelist6 = readerRow.GetIntValue("Codelist6");
            var codelist7 = readerRow.GetIntValue("Codelist7");
            var codelist8 = readerRow.GetIntValue("Codelist8");
            var codelist9 = readerRow.GetIntValue("Codelist9");
            var codelist10 = readerRow.GetIntValue("Codelist10");
            var codelist11 = readerRow.GetIntValue("Codelist11");
            var codelist12 = readerRow.GetIntValue("Codelist12");

            // The lookup is deferred until STCodelistNValue is read. For example, if Codelist1
            // holds 5, the first STCodelist1Value read calls GetCodelistItem(ProductSTCodelist1,
            // 5); if the column is null, the result is null and no lookup runs.
            _codelistItem1 = new Lazy<CodelistItem>(() => codelist1 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist1, codelist1.Value));
            _codelistItem2 = new Lazy<CodelistItem>(() => codelist2 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist2, codelist2.Value));
            _codelistItem3 = new Lazy<CodelistItem>(() => codelist3 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist3, codelist3.Value));
            _codelistItem4 = new Lazy<CodelistItem>(() => codelist4 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist4, codelist4.Value));
            _codelistItem5 = new Lazy<CodelistItem>(() => codelist5 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist5, codelist5.Value));
            _codelistItem6 = new Lazy<CodelistItem>(() => codelist6 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist6, codelist6.Value));
            _codelistItem7 = new Lazy<CodelistItem>(() => codelist7 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist7, codelist7.Value));
            _codelistItem8 = new Lazy<CodelistItem>(() => codelist8 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist8, codelist8.Value));
            _codelistItem9 = new Lazy<CodelistItem>(() => codelist9 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist9, codelist9.Value));
            _codelistItem10 = new Lazy<CodelistItem>(() => codelist10 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist10, codelist10.Value));
            _codelistItem11 = new Lazy<CodelistItem>(() => codelist11 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist11, codelist11.Value));
            // The twelfth wrapper follows the same pattern, so the codelist indexes, the
            // CodelistItemId members and the query aliases must stay aligned, one to one.
            _codelistItem12 = new Lazy<CodelistItem>(() => codelist12 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.ProductSTCodelist12, codelist12.Value));
        }
    }
}
