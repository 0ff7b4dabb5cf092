/*
 * Products-module settings built on ModuleDetailsConfiguration, using product detail tabs and
 * configurable product fields as its item types.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.JsonConfiguration;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Data;

namespace Ixritec.ApplicationLayer.Products.Configurations
{
    public class ProductsModuleConfiguration : ModuleDetailsConfiguration<ProductDetailTabItems?, ProductConfigurableFields?>
    {
        /// <summary>
        /// Overrides the base list only to have Newtonsoft.Json read it through
        /// ListIgnoreInvalidValuesConverter for ProductDetailTabItems.
        /// </summary>
        [JsonConverter(typeof(ListIgnoreInvalidValuesConverter<ProductDetailTabItems>))]
        public override List<ItemDetailTabsData<ProductDetailTabItems?>> ItemDetailTabs { get; set; }
    }
}
