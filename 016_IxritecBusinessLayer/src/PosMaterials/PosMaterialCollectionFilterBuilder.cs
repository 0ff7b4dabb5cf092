/*
 * Collects filter fragments that narrow a PosMaterialCollection load, by serial-number presence,
 * trade asset type, barcode or full text. Most filters are added at once; the full-text one is
 * only stored and becomes a filter when the collection calls SetParametersForFilters with its
 * customer.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.PosMaterials.Filters;

namespace Ixritec.BusinessLayer.PosMaterials
{
   public class PosMaterialCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      private const string OnlyWithSerialNumberStatement = @"
         and POSDetail.PD_SerialNumber is not null ";

      private const string OnlyWithoutSerialNumberStatement = @"
         and POSDetail.PD_SerialNumber is null ";

      private const string OnlyWithPosMaterialType = @"
         and Product.PRD_TradeAssetType = @tradeAssetType";

      private string _filterPosMaterialsUsingFulltext;

      /// <summary>
      /// Any value other than WithSerialNumber selects the is null filter.
      /// </summary>
      public void FilterPosMaterialsWithPosMaterialSerialNumberType(PosMaterialSerialNumberType posMaterialSerialNumberType)
      {
         string posMaterialsByTypeStatement = OnlyWithoutSerialNumberStatement;

         if (posMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
         {
            posMaterialsByTypeStatement = OnlyWithSerialNumberStatement;
         }

         AddFilter(new Filter(posMaterialsByTypeStatement));
      }

      /// <summary>
      /// Matches the product's PRD_TradeAssetType against the codelist item's internal id.
      /// </summary>
      public void FilterPosMaterialsWithPosMaterialType(CodelistItem posMaterialType)
      {
         AddFilter(new Filter(OnlyWithPosMaterialType, new DbIntParameter("tradeAssetType", posMaterialType.CodelistItemInternalId)));
      }

      /// <summary>
      /// The filter is keyed on POSDetail.PD_ID, so it selects detail records, not products.
      /// </summary>
      public void FilterProductsWithBarcode(string barcode)
      {
         AddFilter(new PosMaterialBarcodeFilter(barcode, "POSDetail.PD_ID"));
      }

      /// <summary>
      /// Only stored; a later call replaces the earlier text, and passing null removes it.
      /// </summary>
      public void FilterPosMaterialsUsingFulltext(string searchText)
      {
         _filterPosMaterialsUsingFulltext = searchText;
      }

      /// <summary>
      /// An empty string is not null, so it still adds a full-text filter.
      /// </summary>
      internal void SetParametersForFilters(Customer customer)
      {
         if (_filterPosMaterialsUsingFulltext != null)
         {
            FullTextSearchProduct fullTextSearchProduct = FullTextSearchProduct.Instance;
            AddFilter(fullTextSearchProduct.GetFilterForPosMaterial(_filterPosMaterialsUsingFulltext, "Product.Prd_id", "POSDetail.PD_ID", customer)); 
         }
      }
   }
}
