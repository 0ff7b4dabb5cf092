using System;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Invoices
{
    /// <summary>
    /// Represents a invoice item.
    /// </summary>
    /// <remarks>
    /// Corresponds to the sales print document row.
    /// </remarks>
    public class InvoiceItem
    {
        /// <summary>
        /// The row is looked up by both the document id and the row id, so a row id that belongs to
        /// another document is not found.
        /// </summary>
        private const string OrderRowStatement = @"
         select OrderRow.ORDR_ID as InvoiceItemInternalId,
                OrderRow.ORDR_SeqNo as SequenceNumber,
                OrderRow.PRD_ID as ProductId,
                OrderRow.ORDR_ProductName as ProductName,
                OrderRow.ORDR_ProductLongName as ProductLongName,
                OrderRow.ORDR_Qty as Quantity,
                OrderRow.ORDR_Unit as ProductUnit,
                OrderRow.ORDR_TaxP as VATRate,
                OrderRow.ORDR_TaxS as VAT,
                OrderRow.ORDR_TaxP2 as VAT2Rate,
                OrderRow.ORDR_TaxS2 as VAT2,
                OrderRow.ORDR_TaxP3 as VAT3Rate,
                OrderRow.ORDR_TaxS3 as VAT3,
                OrderRow.ORDR_Total as ValueWithoutVAT,
                OrderRow.ORDR_TotalR as ValueWithoutDiscountsAndVAT
        from OrderRow
          where OrderRow.ORD_TID = @ordTid
            and OrderRow.ORDR_ID = @ordrId";

        private Lazy<Product> _product;
        private Lazy<ProductPackage> _productPackageUnit;

        /// <exception cref="RecordNotFoundException"/>
        internal InvoiceItem(int documentInternalId, int invoiceItemInternalId)
        {
            // Only the first matching row is read.
            using (var orderRowReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                OrderRowStatement, true,
                new DbIntParameter("ordTid", documentInternalId),
                new DbIntParameter("ordrId", invoiceItemInternalId)))
            {
                // Null means no row exists for this pair of ids.
                if (orderRowReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(orderRowReader);
            }
        }

        /// <summary>
        /// Gets a value that represents the internal identifier of this invoice item.
        /// </summary>
        public int InvoiceItemInternalId { get; internal set; }

        /// <summary>
        /// Gets a value that represents the sequence number of this invoice item.
        /// </summary>
        public int SequenceNumber { get; internal set; }

        /// <summary>
        /// Gets the product in this invoice item.
        /// </summary>
        public Product Product => _product.Value;

        /// <summary>
        /// Gets a value that represents the name of the product in this invoice item.
        /// </summary>
        public string ProductName { get; internal set; }

        /// <summary>
        /// Gets a value that represents the long name of the product in this invoice item.
        /// </summary>
        public string ProductLongName { get; internal set; }

        /// <summary>
        /// Gets a value that represents the quantity of this invoice item.
        /// </summary>
        public decimal Quantity { get; internal set; }

        /// <summary>
        /// Gets a value that represents the package unit of the product in this invoice
        /// item; <c>null</c> if not assigned to any package unit.
        /// </summary>
        public ProductPackage Unit => _productPackageUnit.Value;

        /// <summary>
        /// Gets a value that represents the VAT rate of this invoice item.
        /// </summary>
        public decimal? VATRate { get; internal set; }

        /// <summary>
        /// Gets a value that represents the VAT of this invoice item.
        /// </summary>
        public decimal? VAT { get; internal set; }

        /// <summary>
        /// Gets a value that represents the second VAT rate of this invoice item.
        /// </summary>
        public decimal? VAT2Rate { get; internal set; }

        /// <summary>
        /// Gets a value that represents the second VAT of this invoice item.
        /// </summary>
        public decimal? VAT2 { get; internal set; }

        /// <summary>
        /// Gets a value that represents the third VAT rate of this invoice item.
        /// </summary>
        public decimal? VAT3Rate { get; internal set; }

        /// <summary>
        /// Gets a value that represents the third VAT of this invoice item.
        /// </summary>
        public decimal? VAT3 { get; internal set; }

        /// <summary>
        /// Gets a value that represents the value (without VAT) of this invoice item.
        /// </summary>
        public decimal ValueWithoutVAT { get; internal set; }

        /// <summary>
        /// Gets a value that represents the value (without discounts and VAT) of this invoice item.
        /// </summary>
        public decimal ValueWithoutDiscountsAndVAT { get; internal set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A null column becomes 0 for the id, sequence number, quantity and values. The VAT
            // columns keep null.
            InvoiceItemInternalId = readerRow.GetIntValue("InvoiceItemInternalId").GetValueOrDefault();
            SequenceNumber = readerRow.GetIntValue("SequenceNumber").GetValueOrDefault();
            ProductName = readerRow.GetStringValue("ProductName", true);
            ProductLongName = readerRow.GetStringValue("ProductLongName", true);
            Quantity = readerRow.GetDecimalValue("Quantity").GetValueOrDefault();
            VATRate = readerRow.GetDecimalValue("VATRate");
            VAT = readerRow.GetDecimalValue("VAT");
            VAT2Rate = readerRow.GetDecimalValue("VAT2Rate");
            VAT2 = readerRow.GetDecimalValue("VAT2");
            VAT3Rate = readerRow.GetDecimalValue("VAT3Rate");
            VAT3 = readerRow.GetDecimalValue("VAT3");
            ValueWithoutVAT = readerRow.GetDecimalValue("ValueWithoutVAT").GetValueOrDefault();
            ValueWithoutDiscountsAndVAT = readerRow.GetDecimalValue("ValueWithoutDiscountsAndVAT").GetValueOrDefault();
            int? productId = readerRow.GetIntValue("ProductId");
            _product = new Lazy<Product>(
                           () => productId == null ? null : new Product(productId.Value));

            // The unit is kept as a string code and resolved against the product's packages.
            string productUnitId = readerRow.GetStringValue("ProductUnit", true);
            // Without a product or a unit code the package unit is null, and reading it also loads
            // the product.
            _productPackageUnit = new Lazy<ProductPackage>(
                                      () => _product.Value == null || productUnitId == null ?
                                          null : _product.Value.GetPackage(productUnitId));
        }
    }
}
