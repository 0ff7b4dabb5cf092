/*
 * InitAsync fills a set of enabled modules from the stored JSON on the custom scheduler, and each
 * flag property is a lookup in that set. Until InitAsync has run, or when the document is missing
 * or blank, the set is empty. In that case every flag is false except the sales folder flag, which
 * is true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Infrastructure;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Module flags of the shared codebase, read from the synchronized configuration document
    /// "OneCodebaseModules": a JSON array of OneCodebaseModules names. A listed module is enabled;
    /// the sales folder is enabled unless SalesfolderOptOut is listed.
    /// </summary>
    internal class OneCodebaseModulesConfiguration : IOneCodebaseModulesConfiguration
    {
        private const string ConfigurationName = "OneCodebaseModules";
        private readonly HashSet<OneCodebaseModules> _modules = new HashSet<OneCodebaseModules>();

        internal async Task InitAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Cleared first, so a repeated InitAsync reflects only the current document and
                // keeps no modules from an earlier one.
                _modules.Clear();
                string configurationDocument;
                if (new JsonConfigurationRepository().InitConfiguration(ConfigurationName, out configurationDocument) &&
                    !string.IsNullOrWhiteSpace(configurationDocument))
                {
                    foreach (var moduleName in JsonConvert.DeserializeObject<List<string>>(configurationDocument))
                    {
                        OneCodebaseModules module;
                        // Names match case-insensitively, unknown names are skipped, and a
                        // repeated name adds nothing; for example, ["products", "Foo", "Products"]
                        // enables Products only.
                        if (Enum.TryParse(moduleName, true, out module))
                        {
                            _modules.Add(module);
                        }
                    }
                }
            });
        }

        public bool IsProductsModuleEnabled => _modules.Contains(OneCodebaseModules.Products);
        public bool IsExpensesModuleEnabled => _modules.Contains(OneCodebaseModules.Expenses);
        public bool IsBudgetsModuleEnabled => _modules.Contains(OneCodebaseModules.Budgets);
        public bool IsContactsModuleEnabled => _modules.Contains(OneCodebaseModules.Contacts);
        public bool IsCustomersModuleEnabled => _modules.Contains(OneCodebaseModules.Customers);
        /// <summary>
        /// These two flags read the members named with OCBOnly, and the orders flag below reads
        /// OrdersDev.
        /// </summary>
        public bool IsMonitoringsModuleEnabled => _modules.Contains(OneCodebaseModules.MonitoringsOCBOnly);
        public bool IsCashBoxesModuleEnabled => _modules.Contains(OneCodebaseModules.CashboxesOCBOnly);
        public bool IsCommitmentsModuleEnabled => _modules.Contains(OneCodebaseModules.Commitments);
        public bool IsTargetsModuleEnabled => _modules.Contains(OneCodebaseModules.Targets);
        /// <summary>
        /// Listing SalesfolderOptOut turns the sales folder off, and an empty list leaves it on.
        /// </summary>
        public bool IsSalesFolderModuleEnabled => !_modules.Contains(OneCodebaseModules.SalesfolderOptOut);
        public bool IsOrdersModuleEnabled => _modules.Contains(OneCodebaseModules.OrdersDev);
    }
}
