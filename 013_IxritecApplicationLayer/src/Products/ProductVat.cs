/*
 * A read-only wrapper that exposes a business-layer VAT's display text and numeric rate to the
 * application layer.
 */
using System;

namespace Ixritec.ApplicationLayer.Products
{
        public class ProductVat
        {
                #region Fields

                private readonly global::Ixritec.BusinessLayer.Products.ProductVat _productVat;

                #endregion

                #region Constructors

                internal ProductVat(
                    global::Ixritec.BusinessLayer.Products.ProductVat productVat)
                {
                        _productVat = productVat;
                }

                #endregion

                #region Properties

                /// <summary>
                /// The text comes from the business layer as is, with no formatting here.
                /// </summary>
                public String DisplayRate
                {
                        get { return _productVat.DisplayRate; }
                }

                /// <summary>
                /// This is read through to the wrapped object on each access.
                /// </summary>
                public Decimal Rate
                {
                        get { return _productVat.Rate; }
                }

                #endregion
        }
}
