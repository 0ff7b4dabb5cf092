/*
 * Built-in additional info entry created by the OrderProductAdditionalInfoType implementations. It
 * keeps its built-in kind and the formatter that rendered its value. It works out the
 * document-related flag from that kind before passing text and value to the base class.
 */
using System;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    public class BuildInOrderProductAdditionalInfo : OrderProductAdditionalInfo
    {
        private readonly BuildInOrderProductAdditionalInfoType _type;

        internal BuildInOrderProductAdditionalInfo(BuildInOrderProductAdditionalInfoType type, string text, string value, 
            ProductAdditionalInfoProperties additionalProperties, IAdditionalInfoFormater formatter)
             : base(text, value, GetIsDocumentRelated(type), additionalProperties)
        {
            _type = type;
            Formatter = formatter;
        }

        /// <summary>
        /// Only the direct-warehouse availability and historical ordered quantities kinds count as
        /// document related; every other kind gives false. This flag is what
        /// OrderProductAdditionalInfoGroup.IsDocumentRelated looks at.
        /// </summary>
        private static bool GetIsDocumentRelated(BuildInOrderProductAdditionalInfoType type)
        {
            return type == BuildInOrderProductAdditionalInfoType.DirectWarehouseProductAvailability || 
                type == BuildInOrderProductAdditionalInfoType.HistoricalOrderedQuantities;
        }

        public BuildInOrderProductAdditionalInfoType Type
        {
            get { return _type; }
        }

        internal IAdditionalInfoFormater Formatter { get; }
    }
}
