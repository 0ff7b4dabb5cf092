/*
 * Names one product field that can take part in full-text search and translates that name into the
 * matching business-layer search field. ProductPresenter uses this translation both to mark fields
 * active from the user's saved configuration and to save the active ones.
 */
using System.IO;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductSearchField : SearchField<ProductSearchFieldName>
    {
        /// <summary>
        /// Internal, so instances come only from inside this assembly, such as ProductPresenter's
        /// fixed list of nine fields.
        /// </summary>
        internal ProductSearchField(ProductSearchFieldName name)
        {
            Name = name;
        }
        
        /// <summary>
        /// Maps each name one-to-one to the business-layer value of the same name. Any value
        /// outside the nine listed, such as an integer cast to the enum, throws
        /// InvalidDataException.
        /// </summary>
        internal BusinessLayer.Products.ProductSearchField BlProductSearchField
        {
            get
            {
                switch (Name)
                {
                    case ProductSearchFieldName.Id:
                        return BusinessLayer.Products.ProductSearchField.Id;
                    case ProductSearchFieldName.Name:
                        return BusinessLayer.Products.ProductSearchField.Name;
                    case ProductSearchFieldName.LongName:
                        return BusinessLayer.Products.ProductSearchField.LongName;
                    case ProductSearchFieldName.PLUNumber:
                        return BusinessLayer.Products.ProductSearchField.PLUNumber;
                    case ProductSearchFieldName.Barcode:
                        return BusinessLayer.Products.ProductSearchField.Barcode;
                    case ProductSearchFieldName.CustomerProductCode:
                        return BusinessLayer.Products.ProductSearchField.CustomerProductCode;
                    case ProductSearchFieldName.Note:
                        return BusinessLayer.Products.ProductSearchField.Note;
                    case ProductSearchFieldName.ReservedText1:
                        return BusinessLayer.Products.ProductSearchField.ReservedText1;
                    case ProductSearchFieldName.ReservedText2:
                        return BusinessLayer.Products.ProductSearchField.ReservedText2;
                    default:
                        throw new InvalidDataException();
                }
            }
        }
    }
}
