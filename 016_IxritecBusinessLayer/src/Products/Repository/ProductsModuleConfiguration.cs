/*
 * Defines the products module's JSON configuration. Its name, expected version and embedded
 * default file go to the JsonConfiguration base, and this class adds only the mandatory-field
 * check.
 */
using Newtonsoft.Json.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Products.Repository
{
    public class ProductsModuleConfiguration: JsonConfiguration
    {
        private const string ConfigName = "ProductsModuleConfiguration";
        private const string ActualVersion = "1.0";
        private const string ListItemPropertyName = "listItem";
        private const string ItemDetailTabsPropertyName = "itemDetailTabs";


        internal ProductsModuleConfiguration()
            :base(ConfigName, 
                ActualVersion, 
                defaultConfigPath: "Ixritec.BusinessLayer.Products.CommonHFEConfiguration.ProductsModuleConfiguration.ProductsModuleConfiguration.json")
        {
        }

        /// <summary>
        /// True only when listItem is a JSON object and itemDetailTabs is an array. For example,
        /// itemDetailTabs given as an object, or left out, makes it false.
        /// </summary>
        protected override bool ContainsMandatoryFields(JObject configuration)
        {
            bool mandatoryFieldsPresent = false;

            var checkList = configuration[ListItemPropertyName];
            var checkDetail = configuration[ItemDetailTabsPropertyName];
            if (checkList != null && checkList.Type == JTokenType.Object &&
                checkDetail != null && checkDetail.Type == JTokenType.Array)
            {
                mandatoryFieldsPresent = true;
            }

            return mandatoryFieldsPresent;
        }
    }
}
