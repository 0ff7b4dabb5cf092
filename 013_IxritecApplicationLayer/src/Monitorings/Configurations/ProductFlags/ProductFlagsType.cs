/*
 * Keeps one shared instance of each built-in flag kind in the NamedInstance registry and maps
 * configured flag names to those instances. Parse finds the instance whose name matches a
 * configured value. GetProductFlag on that instance then turns a product, customer, sales team and
 * flag entry into a MonitoringProductBuiltInFlag. Adding a new kind takes a subclass with a unique
 * name, a static field and a registration in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    internal abstract class ProductFlagsType : NamedInstance<ProductFlagsType>
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so every instance
        /// exists by the time it is registered below.
        /// </summary>
        private static readonly ListedAtWholesalerType ListedAtWholesalerType = new ListedAtWholesalerType();
        private static readonly AssignedToMMLType AssignedToMMLType = new AssignedToMMLType();
        private static readonly CampaignProductPlanningPeriod CampaignProductPlanningPeriod = new CampaignProductPlanningPeriod();
        private static readonly CampaignProductInStorePeriod CampaignProductInStorePeriod = new CampaignProductInStorePeriod();
        private static readonly CampaignProductAnyPeriod CampaignProductAnyPeriod = new CampaignProductAnyPeriod();
        private static readonly CampaignProductWholesalerBuyingPeriod CampaignProductWholesalerBuyingPeriod = new CampaignProductWholesalerBuyingPeriod();
        private static readonly DiscontinuedType DiscontinuedType = new DiscontinuedType();
        private static readonly HighlightedType HighlightedType = new HighlightedType();
        private static readonly ListedAtCustomerType ListedAtCustomerType = new ListedAtCustomerType();
        private static readonly NewProductType NewProductType = new NewProductType();
        private static readonly OutOfStockType OutOfStockType = new OutOfStockType();
        private static readonly PromoProductType PromoProductType = new PromoProductType();
        private static readonly NewInListingType NewInListingType = new NewInListingType();

        /// <summary>
        /// Registers all thirteen instances. A kind left out here is never returned by Parse or
        /// Instances.
        /// </summary>
        static ProductFlagsType()
        {
            PossibleInstances.Add(ListedAtWholesalerType);
            PossibleInstances.Add(AssignedToMMLType);
            PossibleInstances.Add(CampaignProductPlanningPeriod);
            PossibleInstances.Add(CampaignProductInStorePeriod);
            PossibleInstances.Add(CampaignProductAnyPeriod);
            PossibleInstances.Add(CampaignProductWholesalerBuyingPeriod);
            PossibleInstances.Add(DiscontinuedType);
            PossibleInstances.Add(HighlightedType);
            PossibleInstances.Add(ListedAtCustomerType);
            PossibleInstances.Add(NewProductType);
            PossibleInstances.Add(OutOfStockType);
            PossibleInstances.Add(PromoProductType);
            PossibleInstances.Add(NewInListingType);
        }

        protected ProductFlagsType(string name) 
            : base(name)
        { }

        #region Properties
        /// <summary>
        /// Hands out the registry object itself rather than building a new sequence.
        /// </summary>
        internal static IEnumerable<ProductFlagsType> Instances
        {
            get
            {
                return PossibleInstances;
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Matches names ignoring case, so "outofstock" resolves to the OutOfStockType instance. A
        /// null or unknown name yields null, and with duplicate names the first one enumerated
        /// wins.
        /// </summary>
        internal static ProductFlagsType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each implementation builds the flag from its own check and passes the colour text from
        /// the flag entry through unchanged, leaving colour parsing to the base flag.
        /// </summary>
        internal abstract MonitoringProductBuiltInFlag GetProductFlag(
            HistoricalMonitoringProduct monitoringProduct, 
            Customer customer, 
            SalesTeam salesTeam,
            ProductFlagsXmlData productFlagsXmlData);
        #endregion
    }
}
