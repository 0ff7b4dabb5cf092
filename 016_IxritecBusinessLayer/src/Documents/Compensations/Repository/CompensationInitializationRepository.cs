/*
 * Builds and reads a temporary table of base prices for one compensation draft, and picks default
 * wholesaler, bill-to, ship-to and payer parties from the customer's data for the draft's sales
 * team. SetOfBasePrices must run before InitializationBasePrice, which only reads the rows it
 * wrote. SetOfBasePrices first deletes the rows for the draft's temporary compensation id, then
 * refills them with the built-in general price query or a configured custom select. It falls back
 * to the general query when the custom parameters are missing or their execution reports failure.
 * All state comes from the CompensationDraft given to the constructor.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Products;

    internal class CompensationInitializationRepository
    {
        /// <summary>
        /// Reads the single stored base price for one product of this compensation;
        /// InitializationBasePrice runs it through ExecuteQueryTopOne.
        /// </summary>
        private const string SelectBaseStatement = @"
         select TemporaryCompensationBasePrice.BasePrice as BasePrice 
           from TemporaryCompensationBasePrice            
          where TemporaryCompensationBasePrice.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationBasePrice.ProductInternalId = @productInternalId";

        /// <summary>
        /// Run before every refill, so an earlier initialization of the same compensation id cannot
        /// leave stale or duplicate product rows.
        /// </summary>
        private const string DeleteCompensationBasePriceStatement = @"
         delete from TemporaryCompensationBasePrice
         where TemporaryCompensationBasePrice.CompensationInternalId = @compensationInternalId";

        /// <summary>
        /// For each product of the sales team without the competitive flag bit and with at least
        /// one ProdPackU row, stores the best price list price, or PRD_Price when none matches.
        /// Candidate lists rank customer sales-team list 1, customer list 2, distributor sales-team
        /// list 3, distributor list 4. A null validity bound counts as open. Ties go to rows with a
        /// bound before fully open ones, since 0 sorts before 1, then latest ValidFrom, then lowest
        /// price. Example: 10 in the customer list beats 8 in the distributor list.
        /// </summary>
        private const string InsertGeneralBasePriceStatement = @"
         insert into TemporaryCompensationBasePrice(
            CompensationInternalId,
            ProductInternalId,
            BasePrice)
         select 
            @compensationInternalId,
            PriceListProduct.PRD_ID,
            coalesce((
         select PriceListRow.PLR_PRICE
           from PriceListRow  
                left outer join Customer as Distributor 
                  on Distributor.CUS_ID = @wholesalerInternalId                
                left outer join CustomerST as DistributorST 
                  on DistributorST.CUS_ID = @wholesalerInternalId   
                 and DistributorST.ST_ID = @salesTeamId
                left outer join Customer as Customer 
                  on Customer.CUS_ID = @customerInternalId 
                left outer join CustomerST as CustomerST 
                  on CustomerST.CUS_ID = @customerInternalId 
                 and CustomerST.ST_ID = @salesTeamId
          where PriceListRow.PL_ID in (Customer.PL_ID, Distributor.PL_IDDIST, CustomerST.PL_ID, DistributorST.PL_IDDIST)
            and PriceListRow.PLR_PRICE is not null
            and PriceListRow.PRD_ID = PriceListProduct.PRD_ID  
            and (date(PriceListRow.PLR_ValidFrom) <= date(@deliveryDate) or PriceListRow.PLR_ValidFrom is Null) 
            and (date(PriceListRow.PLR_ValidTill) >= date(@deliveryDate) or PriceListRow.PLR_ValidTill is Null)
          order by case
                     when (PriceListRow.PL_ID = CustomerST.PL_ID) then 1
                     when (PriceListRow.PL_ID = Customer.PL_ID) then 2
                     when (PriceListRow.PL_ID = DistributorST.PL_IDDIST) then 3
                     when (PriceListRow.PL_ID = Distributor.PL_IDDIST) then 4
                     else 5                
                   end asc, 
                   (PriceListRow.PLR_ValidFrom is null and PriceListRow.PLR_ValidTill is null) asc, 
                   PriceListRow.PLR_ValidFrom desc, 
                   PriceListRow.PLR_Price asc limit 1), PriceListProduct.PRD_Price) as BasePrice
         from Product as PriceListProduct
              join ProductST 
                on ProductST.PRD_ID = PriceListProduct.PRD_ID 
               and ProductST.ST_ID = @salesTeamId            
         where PriceListProduct.PRD_Flags & @competitiveFlag = 0
           and exists(select 1
					         from ProdPackU
					        where ProdPackU.PRD_ID = PriceListProduct.PRD_ID
					        limit 1)";

        /// <summary>
        /// The compensation id placeholder becomes a parameter reference. The product field, base
        /// price field and select text are pasted in as raw SQL from the configuration, with the
        /// select wrapped as a subquery.
        /// </summary>
        private const string InsertCustomBasePriceStatement = @"
         insert into TemporaryCompensationBasePrice(
            CompensationInternalId,
            ProductInternalId,
            BasePrice)
         select %compensationInternalId% as CompensationInternalId,
                %customFieldProduct% as ProductInternalId,
                %customFieldBasePrice% as BasePrice
         from (%customSelect%)";

        private readonly CompensationDraft _compensationDraft;

        internal CompensationInitializationRepository(CompensationDraft compensationDraft)
        {
            _compensationDraft = compensationDraft;
        }

        /// <summary>
        /// Uses the customer's preferred wholesaler for the draft's sales team if set. Otherwise it
        /// loads all global wholesalers and takes the first, and returns null when there are none.
        /// </summary>
        internal Customer GetDefaultWholesaler()
        {
            var defaultWholesaler = GetPreferredWholesalerForCustomerST();
            if (defaultWholesaler == null)
            {
                var wholesalerCustomers = new CustomerCollection();
                var wholesalerCustomerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                wholesalerCustomerCollectionFilterBuilder.FilterCustomersWhereCustomerIsGlobalWholesaler();
                wholesalerCustomers.LoadItems(wholesalerCustomerCollectionFilterBuilder);
                if (wholesalerCustomers.Count > 0)
                {
                    defaultWholesaler = wholesalerCustomers.GetCustomer(0);
                }
            }

            return defaultWholesaler;
        }

        private Customer GetPreferredWholesalerForCustomerST()
        {
            return _compensationDraft.Customer.GetSTData(_compensationDraft.SalesTeam).PreferredWholesaler;
        }

        /// <summary>
        /// Returns the stored preference as is, with no fallback search, unlike
        /// GetDefaultWholesaler; ship-to and payer below work the same way.
        /// </summary>
        internal Customer GetDefaultBillTo()
        {
            return _compensationDraft.Customer.GetSTData(_compensationDraft.SalesTeam).PreferredBillTo;
        }

        internal Customer GetDefaultShipTo()
        {
            return _compensationDraft.Customer.GetSTData(_compensationDraft.SalesTeam).PreferredShipTo;
        }

        internal Customer GetDefaultPayer()
        {
            return _compensationDraft.Customer.GetSTData(_compensationDraft.SalesTeam).PreferredPayer;
        }

        /// <summary>
        /// The delete runs before the switch. For an unknown type, or a built-in id other than
        /// GeneralBasePrice, the table therefore stays empty for this compensation, and
        /// InitializationBasePrice returns zero for every product.
        /// </summary>
        internal void SetOfBasePrices()
        {
            var initialSetOfBasePrices = _compensationDraft.CompensationConfigurationRepository.GetInitialSetOfBasePrices();

            DatabaseContext.Current.Database.ExecuteNonQuery(
                    DeleteCompensationBasePriceStatement,
                    true,
                    new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true));

            switch (initialSetOfBasePrices.Type)
            {
                case "BuiltInBasePrice":
                    if (initialSetOfBasePrices.Id.Equals("GeneralBasePrice"))
                    {
                        SetOfDefaultBasePrices();
                        return;
                    }

                    break;
                case "CustomBasePrice":
                    // The id of the initial set selects which custom SQL configuration is used.
                    var customSqlParameters = _compensationDraft.CompensationConfigurationRepository.GetCustomBasePriceSqlParameters(initialSetOfBasePrices.Id);

                    if (customSqlParameters.HasValue)
                    {
                        var statement = InsertCustomBasePriceStatement;
                        // Placeholders are replaced in order on a copy of the template constant,
                        // which itself stays unchanged for the next call.
                        statement = statement.Replace("%compensationInternalId%", "@CompensationInternalId");
                        statement = statement.Replace("%customFieldProduct%", customSqlParameters.Value.SqlProductField);
                        statement = statement.Replace("%customFieldBasePrice%", customSqlParameters.Value.SqlBasePriceField);
                        statement = statement.Replace("%customSelect%", customSqlParameters.Value.SqlStatement);

                        // A false result means the custom insert did not succeed, so the general
                        // prices are inserted instead.
                        if (!_compensationDraft.CompensationConfigurationRepository
                                .ExecuteCustomSqlStatement(statement))
                        {
                            SetOfDefaultBasePrices();
                        }
                    }
                    else
                    {
                        SetOfDefaultBasePrices();
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the stored base price for the product. It returns zero when no row exists for
        /// this compensation and product, or when the stored price is null; for example, a product
        /// excluded by the competitive flag gets 0.
        /// </summary>
        internal decimal InitializationBasePrice(int productInternalId)
        {
            decimal productBasePrice;

            using (var firstTemporaryCompensationBasePriceDataRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                SelectBaseStatement,
                true,
                new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("productInternalId", productInternalId)))
            {
                if (firstTemporaryCompensationBasePriceDataRow != null)
                {
                    productBasePrice = firstTemporaryCompensationBasePriceDataRow.GetDecimalValue("BasePrice") ?? decimal.Zero;
                }
                else
                {
                    productBasePrice = decimal.Zero;
                }
            }

            return productBasePrice;
        }

        /// <summary>
        /// Binds the draft's values to the general query. With no wholesaler the id parameter is
        /// null, so both Distributor joins find nothing and only the customer's lists or PRD_Price
        /// can supply the price.
        /// </summary>
        private void SetOfDefaultBasePrices()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                            InsertGeneralBasePriceStatement,
                            true,
                            new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true),
                            new DbIntParameter("salesTeamId", _compensationDraft.SalesTeam.SalesTeamInternalId),
                            new DbIntParameter("wholesalerInternalId", _compensationDraft.Wholesaler?.CustomerInternalId),
                            new DbIntParameter("customerInternalId", _compensationDraft.Customer.CustomerInternalId),
                            new DbDateParameter("deliveryDate", _compensationDraft.PricingDate),
                            new DbIntParameter("competitiveFlag", Product.FlagCompetetive));
        }

        /// <summary>
        /// Type chooses the branch in SetOfBasePrices ("BuiltInBasePrice" or "CustomBasePrice"); Id
        /// names the built-in set or the custom configuration.
        /// </summary>
        internal struct InitialSetOfBasePricesParameters
        {
            internal string Type;
            internal string Id;
        }
    }
}
