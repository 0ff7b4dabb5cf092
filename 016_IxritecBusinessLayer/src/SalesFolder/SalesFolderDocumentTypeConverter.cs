/*
 * Maps the document type enum to and from the text stored in SFD_IntType. The two methods are
 * exact inverses for the two known values and throw NotSupportedException for anything else.
 */
using System;

namespace Ixritec.BusinessLayer.SalesFolder
{
    internal class SalesFolderDocumentTypeConverter
    {
        private const string SalesFolderDocumentType = "SalesFolderDocument";
        private const string TraningDocumentType = "TrainingDocument";

        /// <summary>
        /// Matching is exact and case-sensitive, so null or any other text falls through to the
        /// exception, which carries that text.
        /// </summary>
        internal SalesFolderDocumentType FromString(string type)
        {
            switch (type)
            {
                case SalesFolderDocumentTypeConverter.SalesFolderDocumentType:
                    return Ixritec.BusinessLayer.SalesFolder.SalesFolderDocumentType.SalesFolderDocument;
                case TraningDocumentType:
                    return Ixritec.BusinessLayer.SalesFolder.SalesFolderDocumentType.TrainingDocument;
            }
            throw new NotSupportedException(type);
        }

        internal string ToString(SalesFolderDocumentType type)
        {
            switch (type)
            {
                case Ixritec.BusinessLayer.SalesFolder.SalesFolderDocumentType.SalesFolderDocument:
                    return SalesFolderDocumentTypeConverter.SalesFolderDocumentType;
                case Ixritec.BusinessLayer.SalesFolder.SalesFolderDocumentType.TrainingDocument:
                    return TraningDocumentType;
            }
            // A value outside the two named members, such as a cast integer, ends here.
            throw new NotSupportedException(type.ToString());
        }
    }
}
