/*
 * Maps discount rows in ProdDiscount to typed definition objects and groups them per campaign
 * product. DiscountDefinitionCollection asks the campaign which discounts price a product. For
 * each one, CreateDiscountDefinition reads the value and flags and picks a concrete
 * DiscountDefinition class: manual or automatic, percentage, value or special price, and, for
 * manual ones, with or without a restricted set of allowed values. Each concrete class loads its
 * own columns in its constructor. The restricted manual classes expose their allowed values
 * through a ManualDiscountValueOptionCollection, which is created on first access and builds one
 * ManualDiscountValueOption per allowed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Discounts
{
    public class DiscountDefinitionCollection : IEnumerable<DiscountDefinition>
    {
        /// <summary>
        /// Disc is only tested for null: a non-null value makes CreateDiscountDefinition choose a
        /// percentage class.
        /// </summary>
        const string DiscountTypeStatement = @"
         SELECT ProdDiscount.PRDD_Disc as Disc,
                ProdDiscount.PRDD_Flags as Flags
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountInternalId";

        /// <summary>
        /// Counts the allowed-value rows of a discount; any count above zero turns a manual
        /// discount into a restricted one.
        /// </summary>
        const string CountAllowedValues = @"
         SELECT COUNT(1) as Count
         FROM ManualProdDiscountValue
         WHERE PRDD_ID = @discountInternalId";


        /// <summary>
        /// Flag bit tested through Flags.IsSet to send a discount down the manual branch of
        /// CreateDiscountDefinition.
        /// </summary>
        const int IsManualDiscount = 8;

        /// <summary>
        /// Consulted only when Disc is null, to choose a value discount over a special price.
        /// </summary>
        const int IsRelativeDiscount = 4;
        readonly CampaignProduct _product;

        readonly Campaign _campaign;
        /// <summary>
        /// Null until LoadItems runs; IsLoaded reports this, and the accessors that check it throw
        /// InvalidOperationException before then.
        /// </summary>
        List<DiscountDefinition> _discountDefinitionItems;

        internal DiscountDefinitionCollection(CampaignProduct product, Campaign campaign)
        {
            _product = product;
            _campaign = campaign;
        }

        public bool IsLoaded
        {
            get { return _discountDefinitionItems != null; }
        }

        /// <summary>
        /// Each call rebuilds the list from the campaign, running several queries per discount, and
        /// drops earlier results instead of merging them. A discount id with no ProdDiscount row
        /// becomes a null entry.
        /// </summary>
        public void LoadItems()
        {
            InitDiscountDefinitionItems();

            _discountDefinitionItems = _campaign.GetPricingDiscounts(_product)
                .Select(x => CreateDiscountDefinition(x.DiscountInternalId))
                .ToList();
        }

        /// <summary>
        /// Returns null when no loaded definition has the id.
        /// </summary>
        public DiscountDefinition GetDiscountDefinition(int discountDefinitionInternalId)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _discountDefinitionItems.FirstOrDefault(x => x.DiscountDefinitionInternalId == discountDefinitionInternalId);
        }

        public DiscountDefinition GetDiscountDefinitionAtIndex(int index)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // ElementAtOrDefault returns null both for an index outside 0..Count-1 and for a null
            // entry, so either case throws InvalidOperationException.
            if (_discountDefinitionItems.ElementAtOrDefault(index) == null)
            {
                throw new InvalidOperationException();
            }

            return _discountDefinitionItems[index];
        }

        /// <summary>
        /// Picks the class in steps: first the manual bit; then, for manual discounts, whether
        /// allowed values exist; then percentage if Disc is not null, else value if the relative
        /// bit is set, else special price. For example, flags 12 (8 and 4), Disc null and three
        /// allowed-value rows give ManualValueDiscountDefinitionWithRestrictedValue. Flags 4 with
        /// Disc 10 gives AutomaticPercentageDiscountDefinition, because Disc is checked before the
        /// relative bit. Returns null when the id has no row.
        /// </summary>
        internal static DiscountDefinition CreateDiscountDefinition(int discountDefinitionInternalId)
        {
            DiscountDefinition discountDefinition = null;

            using (
                var dataReader =
                    DatabaseContext.Current.Database.ExecuteQueryTopOne(DiscountTypeStatement, true,
                        new DbIntParameter("discountInternalId", discountDefinitionInternalId)))
            {
                if (dataReader != null)
                {
                    decimal? discountValue = dataReader.GetDecimalValue("Disc");
                    // A null Flags column becomes 0 before any bit is tested.
                    var flags = new Flags(dataReader.GetIntValue("Flags").GetValueOrDefault());

                    if (flags.IsSet(IsManualDiscount))
                    {
                        int count =
                            DatabaseContext.Current.Database.ExecuteScalar<int>(CountAllowedValues,
                                true,
                                new DbIntParameter("discountInternalId", discountDefinitionInternalId));

                        if (count == 0)
                        {
                            if (discountValue != null)
                            {
                                discountDefinition = new ManualPercentageDiscountDefinition(discountDefinitionInternalId);
                            }
                            else if (flags.IsSet(IsRelativeDiscount))
                            {
                                discountDefinition = new ManualValueDiscountDefinition(discountDefinitionInternalId);
                            }
                            else
                            {
                                discountDefinition = new ManualSpecialPriceDiscountDefinition(discountDefinitionInternalId);
                            }
                        }
                        else
                        {
                            if (discountValue != null)
                            {
                                discountDefinition = new ManualPercentageDiscountDefinitionWithRestrictedValue(discountDefinitionInternalId);
                            }
                            else if (flags.IsSet(IsRelativeDiscount))
                            {
                                discountDefinition = new ManualValueDiscountDefinitionWithRestrictedValue(discountDefinitionInternalId);
                            }
                            else
                            {
                                discountDefinition = new ManualSpecialPriceDiscountDefinitionWithRestrictedValue(discountDefinitionInternalId);
                            }
                        }
                    }
                    else
                    {
                        if (discountValue != null)
                        {
                            discountDefinition = new AutomaticPercentageDiscountDefinition(discountDefinitionInternalId);
                        }
                        else if (flags.IsSet(IsRelativeDiscount))
                        {
                            discountDefinition = new AutomaticValueDiscountDefinition(discountDefinitionInternalId);
                        }
                        else
                        {
                            discountDefinition = new AutomaticSpecialPriceDiscountDefinition(discountDefinitionInternalId);
                        }
                    }
                }
            }

            return discountDefinition;
        }

        /// <summary>
        /// Counts the loaded entries, including any null ones left by missing discount rows.
        /// </summary>
        public int Count()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _discountDefinitionItems.Count;
        }

        public IEnumerator<DiscountDefinition> GetEnumerator()
        {
            return _discountDefinitionItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void InitDiscountDefinitionItems()
        {
            if (_discountDefinitionItems == null)
            {
                _discountDefinitionItems = new List<DiscountDefinition>();
            }
        }
    }

    /// <summary>
    /// One allowed value of a manual discount, read from ManualProdDiscountValue with its
    /// description.
    /// </summary>
    public class ManualDiscountValueOption
    {
        /// <summary>
        /// Filters by both the discount id and the option id, so an option id that belongs to
        /// another discount matches nothing.
        /// </summary>
        const string SelectStatement = @"
                              SELECT MPDV_Value as Value,
                                     MPDV_Desc as Description
                              FROM ManualProdDiscountValue
                              WHERE PRDD_ID = @discountInternalID
                                    AND MPDV_ID = @manualDiscountValueOptionInternalId";

        internal ManualDiscountValueOption(int manualDiscountValueOptionInternalId, int discountInternalId)
        {
            ManualDiscountValueOptionInternalId = manualDiscountValueOptionInternalId;
            DiscountInternalId = discountInternalId;

            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectStatement, true, new DbIntParameter("discountInternalID", discountInternalId),
                new DbIntParameter("manualDiscountValueOptionInternalId", manualDiscountValueOptionInternalId)))
            {
                Value = readerRow.GetDecimalValue("Value");
                Description = readerRow.GetStringValue("Description", true);
            }
        }

        public int DiscountInternalId { get; private set; }

        public int ManualDiscountValueOptionInternalId { get; private set; }

        public string Description { get; private set; }

        public decimal? Value { get; private set; }
    }


    /// <summary>
    /// Lists the allowed-value ids of one manual discount; each option row is loaded only when the
    /// base collection requests it through Load.
    /// </summary>
    public class ManualDiscountValueOptionCollection : BusinessObjectCollection<int, ManualDiscountValueOption>
    {
        private const string DataSourceStatement = "ManualProdDiscountValue";
        private readonly int _discountDefinitionInternalId;

        const string OnlyOnlyDiscountDefinitionStatement = @"
         and ManualProdDiscountValue.PRDD_ID = @discountDefinitionInternalId";

        /// <summary>
        /// Gives the base class a select expression that aliases MPDV_ID, the table, and a
        /// condition with its parameter that limits rows to this discount. The id is also kept so
        /// Load can build each option.
        /// </summary>
        internal ManualDiscountValueOptionCollection(int discountDefinitionInternalId) 
            : base("ManualProdDiscountValue.MPDV_ID as ManualDiscountValueOptionInternalId", 
            DataSourceStatement, 
            OnlyOnlyDiscountDefinitionStatement,
            new DbIntParameter("discountDefinitionInternalId", discountDefinitionInternalId))
        {
            _discountDefinitionInternalId = discountDefinitionInternalId;
        }

        public ManualDiscountValueOption GetManualDiscountValueOption(int manualDiscountValueOptionInternalId)
        {
            return GetObjectByInternalId(manualDiscountValueOptionInternalId);
        }

        public ManualDiscountValueOption GetDiscountDefinitionAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Passing the stored discount id lets the option query check both keys.
        /// </summary>
        protected override ManualDiscountValueOption Load(int manualDiscountValueOptionInternalId)
        {
            return new ManualDiscountValueOption(manualDiscountValueOptionInternalId, _discountDefinitionInternalId);
        }
    }

    public class ManualPercentageDiscountDefinition : DiscountDefinition
    {
        /// <summary>
        /// Reads Disc and OtherLimitation, which FillFieldsFromDataReader turns into MinMaxRange.
        /// </summary>
        const string DiscountDefinitionStatement = @"
         SELECT ProdDiscount.PRDD_Disc as Disc, ProdDiscount.PRDD_OtherLimitation as OtherLimitation
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountDefinitionInternalId";

        internal ManualPercentageDiscountDefinition(int discountDefinitionInternalId)
            : base(discountDefinitionInternalId)
        {
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DiscountDefinitionStatement, true, new DbIntParameter("discountDefinitionInternalId", discountDefinitionInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }
        }

        public override DiscountType Type
        {
            get
            {
                return DiscountType.PercentageDiscount;
            }
        }

        /// <summary>
        /// False because CreateDiscountDefinition uses this class only when the discount has no
        /// ManualProdDiscountValue rows.
        /// </summary>
        public override Boolean HasSetOfAllowedValues
        {
            get { return false; }
        }

        public override bool IsSurcharge
        {
            get
            {
                // Derived on each read from the stored range through
                // DecimalRange.IsNegativeValuesOnly, not from a separate column.
                return MinMaxRange.IsNegativeValuesOnly();
            }
        }

        public override DiscountMode Mode
        {
            get
            {
                return DiscountMode.Manual;
            }
        }

        /// <summary>
        /// Built in FillFieldsFromDataReader from OtherLimitation then Disc during construction;
        /// IsSurcharge reads it.
        /// </summary>
        public DecimalRange MinMaxRange { get; private set; }

        void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            MinMaxRange = new DecimalRange(readerRow.GetDecimalValue("OtherLimitation"),readerRow.GetDecimalValue("Disc"));
        }
    }

    public class ManualPercentageDiscountDefinitionWithRestrictedValue : DiscountDefinition
    {

        /// <summary>
        /// Yields 0 when at least one allowed value for the discount is above zero, and 1
        /// otherwise, including when there are none; ExecuteScalar&lt;bool&gt; turns that into
        /// IsSurcharge. For example, allowed values -5 and -10 give true, while -5 and 5 give
        /// false.
        /// </summary>
        const string IsSurchargeStatement = @"
                              SELECT case when ((SELECT COUNT(MPDV_Value)
                                                   FROM ManualProdDiscountValue
                                                   WHERE PRDD_ID = @discountInternalId
                                                   AND MPDV_Value > 0) > 0) 
                                          then 0
                                          else 1 end as IsSurcharge";

        /// <summary>
        /// Created on first access to AllowedValues, so constructing the definition runs only the
        /// surcharge query.
        /// </summary>
        readonly Lazy<ManualDiscountValueOptionCollection> _allowedValues;

        readonly bool _isSurcharge;

        internal ManualPercentageDiscountDefinitionWithRestrictedValue(int discountDefinitionInternalId) : base(discountDefinitionInternalId)
        {
            // Evaluated once at construction, so later changes to the allowed values are not
            // reflected in IsSurcharge.
            _isSurcharge = DatabaseContext.Current.Database.ExecuteScalar<bool>(IsSurchargeStatement,
                                  true,
                                  new DbIntParameter("discountInternalId", discountDefinitionInternalId));
            _allowedValues = new Lazy<ManualDiscountValueOptionCollection>(() => new ManualDiscountValueOptionCollection(discountDefinitionInternalId));
        }

        public override DiscountType Type
        {
            get
            {
                return DiscountType.PercentageDiscount;
            }
        }

        /// <summary>
        /// True because CreateDiscountDefinition picks this class only when the discount has
        /// allowed-value rows; callers read them through AllowedValues.
        /// </summary>
        public override Boolean HasSetOfAllowedValues
        {
            get { return true; }
        }

        public override bool IsSurcharge
        {
            get
            {
                return _isSurcharge;
            }
        }

        public override DiscountMode Mode
        {
            get
            {
                return DiscountMode.Manual;
            }
        }

        public ManualDiscountValueOptionCollection AllowedValues { get { return _allowedValues.Value; } }
    }

    public class ManualSpecialPriceDiscountDefinition : DiscountDefinition
    {
        const string DiscountDefinitionStatement = @"
         SELECT ProdDiscount.PRDD_Price as Price, ProdDiscount.PRDD_OtherLimitation as OtherLimitation
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountDefinitionInternalId";

        internal ManualSpecialPriceDiscountDefinition(int discountDefinitionInternalId)
            : base(discountDefinitionInternalId)
        {
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DiscountDefinitionStatement, true, new DbIntParameter("discountDefinitionInternalId", discountDefinitionInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }
        }

        public override DiscountType Type
        {
            get
            {
                return DiscountType.SpecialPrice;
            }
        }

        public override Boolean HasSetOfAllowedValues
        {
            get { return false; }
        }

        /// <summary>
        /// Fixed at false: a special price is never reported as a surcharge, whatever its range.
        /// </summary>
        public override bool IsSurcharge
        {
            get
            {
                return false;
            }
        }

        public override DiscountMode Mode
        {
            get
            {
                return DiscountMode.Manual;
            }
        }

        /// <summary>
        /// Built from Price and OtherLimitation in FillFieldsFromDataReader; IsSurcharge does not
        /// use it.
        /// </summary>
        public DecimalRange MinMaxRange { get; private set; }

        void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            MinMaxRange = new DecimalRange(readerRow.GetDecimalValue("Price"), readerRow.GetDecimalValue("OtherLimitation"));
        }
    }



    public class ManualSpecialPriceDiscountDefinitionWithRestrictedValue : DiscountDefinition
    {

        readonly Lazy<ManualDiscountValueOptionCollection> _allowedValues;

        /// <summary>
        /// Runs no query at construction: IsSurcharge is fixed at false, so no surcharge statement
        /// is needed, and the option collection waits for the first AllowedValues access.
        /// </summary>
        internal ManualSpecialPriceDiscountDefinitionWithRestrictedValue(int discountDefinitionInternalId)
            : base(discountDefinitionInternalId)
        {
            _allowedValues = new Lazy<ManualDiscountValueOptionCollection>(() => new ManualDiscountValueOptionCollection(discountDefinitionInternalId));
        }

        public override DiscountType Type
        {
            get
            {
                return DiscountType.SpecialPrice;
            }
        }

        public override Boolean HasSetOfAllowedValues
        {
            get { return true; }
        }

        public override bool IsSurcharge
        {
            get
            {
                return false;
            }
        }

        public override DiscountMode Mode
        {
            get
            {
                return DiscountMode.Manual;
            }
        }

        public ManualDiscountValueOptionCollection AllowedValues { get { return _allowedValues.Value; } }
    }

    public class ManualValueDiscountDefinition : DiscountDefinition
    {
        /// <summary>
        /// Reads PRDD_Price rather than Disc, because this class is chosen only when Disc is null;
        /// its range comes from PRDD_Price and PRDD_OtherLimitation.
        /// </summary>
        const string DiscountDefinitionStatement = @"
         SELECT ProdDiscount.PRDD_Price as Price, ProdDiscount.PRDD_OtherLimitation as OtherLimitation
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountDefinitionInternalId";

        internal ManualValueDiscountDefinition(int discountDefinitionInternalId)
            : base(discountDefinitionInternalId)
        {
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DiscountDefinitionStatement, true, new DbIntParameter("discountDefinitionInternalId", discountDefinitionInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }
        }

        public override DiscountType Type
        {
            get
            {
                return DiscountType.ValueDiscount;
            }
        }

        public override Boolean HasSetOfAllowedValues
        {
            get { return false; }
        }

        public override bool IsSurcharge
        {
            get
            {
                return MinMaxRange.IsNegativeValuesOnly();
            }
        }

        public override DiscountMode Mode
        {
            get
            {
                return DiscountMode.Manual;
            }
        }

        public DecimalRange MinMaxRange { get; private set; }

        void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            MinMaxRange = new DecimalRange(readerRow.GetDecimalValue("OtherLimitation"), readerRow.GetDecimalValue("Price"));
        }
    }

    public class ManualValueDiscountDefinitionWithRestrictedValue : DiscountDefinition
    {
        /// <summary>
        /// Same rule as the restricted percentage class: the discount is a surcharge unless some
        /// allowed value is positive.
        /// </summary>
        const string IsSurchargeStatement = @"
                              SELECT case when ((SELECT COUNT(MPDV_Value)
                                                   FROM ManualProdDiscountValue
                                                   WHERE PRDD_ID = @discountInternalId
                                                   AND MPDV_Value > 0) > 0) 
                                          then 0
                                          else 1 end as IsSurcharge";

        readonly Lazy<ManualDiscountValueOptionCollection> _allowedValues;

        readonly bool _isSurcharge;

        internal ManualValueDiscountDefinitionWithRestrictedValue(int discountDefinitionInternalId) : base(discountDefinitionInternalId)
        {
            _isSurcharge = DatabaseContext.Current.Database.ExecuteScalar<bool>(IsSurchargeStatement,
                                  true,
                                  new DbIntParameter("discountInternalId", discountDefinitionInternalId));
            // As with the other restricted classes, the option collection and its queries wait for
            // the first AllowedValues access.
            _allowedValues = new Lazy<ManualDiscountValueOptionCollection>(() => new ManualDiscountValueOptionCollection(discountDefinitionInternalId));
        }

        public override DiscountType Type
        {
            get
            {
                return DiscountType.ValueDiscount;
            }
        }

        public override Boolean HasSetOfAllowedValues
        {
            get { return true; }
        }

        public override bool IsSurcharge
        {
            get
            {
                return _isSurcharge;
            }
        }

        public override DiscountMode Mode
        {
            get
            {
                return DiscountMode.Manual;
            }
        }

        public ManualDiscountValueOptionCollection AllowedValues { get { return _allowedValues.Value; } }
    }
}
