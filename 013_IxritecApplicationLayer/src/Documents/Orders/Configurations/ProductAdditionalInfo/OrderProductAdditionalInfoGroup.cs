/*
 * Groups additional info entries under one identifier and records whether they come from a
 * built-in type. The group counts as document related when any of its entries does. Equality
 * compares groups by identifier, origin and entry values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class OrderProductAdditionalInfoGroup
    {
        internal OrderProductAdditionalInfoGroup(string identifier, bool isBuiltIn, List<OrderProductAdditionalInfo> additionalInfos)
        {
            Identifier = identifier;
            AdditionalInfos = additionalInfos;
            IsBuiltIn = isBuiltIn;
        }

        internal string Identifier { get; }

        internal bool IsBuiltIn { get; }

        /// <summary>
        /// Recomputed from the current list on every read; an empty list gives false.
        /// </summary>
        internal bool IsDocumentRelated => AdditionalInfos.Any(x => x.IsDocumentRelated);

        internal List<OrderProductAdditionalInfo> AdditionalInfos { get; set; }

        /// <summary>
        /// Reference equality from object.Equals still counts. Otherwise two groups match when
        /// IsBuiltIn agrees, the identifiers are equal (case-sensitive) and their values joined
        /// with ";" are equal: values "1" and "2" in both groups give "1;2". Text is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var isEq = base.Equals(obj);
            var i = obj as OrderProductAdditionalInfoGroup;

            if (i != null)
            {
                if (i.IsBuiltIn == IsBuiltIn && Identifier.Equals(i.Identifier))
                {
                    if (string.Join(";", AdditionalInfos.Select(x => x.Value)) == string.Join(";", i.AdditionalInfos.Select(x => x.Value)))
                    {
                        isEq = true;
                    }
                }
            }
            return isEq;
        }
    }
}
