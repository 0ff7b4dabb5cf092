/*
 * Holds one full-text filter selection as an immutable value. The private setters mean a value can
 * only be built through the three factory methods, each of which sets Type and the one matching
 * field. The fields of the other kinds keep their defaults (0 or null). ToString yields the value
 * of the field that belongs to Type.
 */
using System;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public class OcbSalesFolderFullTextSearchFilterItem
    {
        public OcbSalesFolderFullTextSearchFilterItemType Type { get; private set; }

        public int DocumentInternalId { get; private set; }

        public int LabelNodeInternalId { get; private set; }

        public string FullText { get; private set; }

        /// <summary>
        /// Gives the text for Text and the id as text for the other kinds, so
        /// CreateDocumentFilter(7) gives "7". Any other Type throws InvalidOperationException.
        /// </summary>
        public override string ToString()
        {
            string value;
            switch (Type)
            {
                case OcbSalesFolderFullTextSearchFilterItemType.Text:
                    value = FullText;
                    break;
                case OcbSalesFolderFullTextSearchFilterItemType.Document:
                    value = DocumentInternalId.ToString();
                    break;
                case OcbSalesFolderFullTextSearchFilterItemType.Label:
                    value = LabelNodeInternalId.ToString();
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return value;
        }

        /// <summary>
        /// No check is done on the text; null or empty is stored as given.
        /// </summary>
        public static OcbSalesFolderFullTextSearchFilterItem CreateTextSearchFilter(string value)
        {
            return new OcbSalesFolderFullTextSearchFilterItem()
            {
                Type = OcbSalesFolderFullTextSearchFilterItemType.Text,
                FullText = value
            };
        }

        public static OcbSalesFolderFullTextSearchFilterItem CreateDocumentFilter(int value)
        {
            return new OcbSalesFolderFullTextSearchFilterItem()
            {
                Type = OcbSalesFolderFullTextSearchFilterItemType.Document,
                DocumentInternalId = value
            };
        }

        public static OcbSalesFolderFullTextSearchFilterItem CreateLabelFilter(int value)
        {
            return new OcbSalesFolderFullTextSearchFilterItem()
            {
                Type = OcbSalesFolderFullTextSearchFilterItemType.Label,
                LabelNodeInternalId = value
            };
        }
    }
}
