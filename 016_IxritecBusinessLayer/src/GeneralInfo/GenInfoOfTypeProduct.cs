/*
 * Holds an answer that points at a product, stored as the product's internal id in text form. The
 * constructor loads the product only when the raw answer is not blank and the product exists, and
 * otherwise leaves it null. Setting Answer throws on read-only items, then writes the id or null
 * and saves.
 */
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Infrastructure;
using System;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeProduct : GenInfo
    {
        private Product _answer;

        internal GenInfoOfTypeProduct(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
            : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            _answer = !string.IsNullOrWhiteSpace(RawAnswer) && Product.CheckIfExists(int.Parse(RawAnswer)) ? new Product(int.Parse(RawAnswer)) : null;
        }

        public Product Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                // Read before the overwrite, so the save is an insert only when there was no
                // previous product.
                var saveAsInsert = _answer == null;

                _answer = value;
                SetRawAnswer(_answer != null ? _answer.ProductInternalId.ToString() : null);
                Save(saveAsInsert);
            }
        }

        public override GenInfoType Type => GenInfoType.Product;

        public override bool IsAnswered => Answer != null;
    }
}
