/*
 * Registry and base class for the built-in product flag types. A static constructor creates one
 * instance of each concrete flag type and adds it to PossibleInstances, which is inherited from
 * NamedInstance. Parse looks an instance up by name, and Instances exposes all of them. Each
 * concrete type turns an order product, its editable draft and the XML settings of its flag entry
 * into an OrderProductBuiltInFlag through GetProductFlag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    internal abstract class ProductFlagsType : NamedInstance<ProductFlagsType>
    {
        #region Fields

        /// <summary>
        /// These fields hold the single instance of each concrete flag type and are set only in the
        /// static constructor.
        /// </summary>
        private static readonly ListedAtWholesalerType ListedAtWholesalerType;

        private static readonly AssignedToMMLType AssignedToMMLType;

        private static readonly CampaignProductPlanningPeriod CampaignProductPlanningPeriod;

        private static readonly CampaignProductInStorePeriod CampaignProductInStorePeriod;

        private static readonly CampaignProductAnyPeriod CampaignProductAnyPeriod;

        private static readonly CampaignProductWholesalerBuyingPeriod CampaignProductWholesalerBuyingPeriod;

        private static readonly CampaignConditionProductWizardAllowedType CampaignConditionProductWizardAllowedType;

        private static readonly DiscontinuedType DiscontinuedType;

        private static readonly HighlightedType HighlightedType;

        private static readonly ListedAtCustomerType ListedAtCustomerType;

        private static readonly NewProductType NewProductType;

        private static readonly OutOfStockType OutOfStockType;

        private static readonly PromoProductType PromoProductType;

        private static readonly NewInListingType NewInListingType;

        #endregion

        #region Constructors

        /// <summary>
        /// C# runs this before any static member of ProductFlagsType is first used, so Parse and
        /// Instances see the registered types. A new flag type must be both created and added here,
        /// or Parse cannot find it by name.
        /// </summary>
        static ProductFlagsType()
        {
            ListedAtWholesalerType = new ListedAtWholesalerType();
            AssignedToMMLType = new AssignedToMMLType();
            CampaignProductPlanningPeriod = new CampaignProductPlanningPeriod();
            CampaignProductInStorePeriod = new CampaignProductInStorePeriod();
            CampaignProductAnyPeriod = new CampaignProductAnyPeriod();
            CampaignProductWholesalerBuyingPeriod = new CampaignProductWholesalerBuyingPeriod();
            CampaignConditionProductWizardAllowedType = new CampaignConditionProductWizardAllowedType();
            DiscontinuedType = new DiscontinuedType();
            HighlightedType = new HighlightedType();
            ListedAtCustomerType = new ListedAtCustomerType();
            NewProductType = new NewProductType();
            OutOfStockType = new OutOfStockType();
            PromoProductType = new PromoProductType();
            NewInListingType = new NewInListingType();

            // Registration order is the order Parse searches in;
            // CampaignConditionProductWizardAllowedType is created seventh but added last.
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
            PossibleInstances.Add(CampaignConditionProductWizardAllowedType);
        }

        /// <summary>
        /// Each subclass passes its configuration name here, and that name is what Parse compares
        /// against.
        /// </summary>
        protected ProductFlagsType(string name)
            : base(name)
        {
        }

        #endregion

        #region Internal Static Properties

        internal static System.Collections.Generic.IEnumerable<ProductFlagsType> Instances
        {
            get
            {
                return PossibleInstances;
            }
        }

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Compares names ordinally and case-insensitively, so "outofstock" finds OutOfStockType;
        /// an unknown or null name returns null rather than throwing.
        /// </summary>
        internal static ProductFlagsType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Implementations take the flag colour from productFlagsXmlData.Color and return a flag
        /// whose active state is the result of their own check.
        /// </summary>
        internal abstract OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData);

        #endregion
    }
}
