/*
 * Built-in product information entry that passes text and value unchanged to
 * OrderProductInformation and adds only its BuildInOrderProductInformationType kind, which the
 * information types such as the barcode and product code types set.
 */
using System;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    public class BuildInOrderProductInformation : OrderProductInformation
    {
        private readonly BuildInOrderProductInformationType _type;

        internal BuildInOrderProductInformation(BuildInOrderProductInformationType type, string text, string value)
             : base(text, value)
        {
            _type = type;
        }

        public BuildInOrderProductInformationType Type
        {
            get { return _type; }
        }
    }
}
