/*
 * Wraps one business-layer location product so it can be edited, and loads that product's
 * questions on demand. An instance either starts with only a catalog product, with no location
 * record yet, or is linked to an existing location-product record. The linked record can be
 * swapped through BlLocationProduct: EditableLocationElement.AddProductAsync sets it once the
 * business record has been created, and RemoveProductAsync sets it back to null. Each swap drops
 * the cached question presenter, so the next GetQuestionsAsync reads the questions of the current
 * record.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations.Questions;

namespace Ixritec.ApplicationLayer.Locations
{
    public class EditableLocationProduct : LocationProduct
    {
        #region [Fields]
        /// <summary>
        /// Not readonly, because BlLocationProduct replaces it; it is null while the product is not
        /// yet attached to a location element.
        /// </summary>
        private Ixritec.BusinessLayer.Locations.LocationProduct _locationProduct;
        private readonly Ixritec.BusinessLayer.Products.Product _product;
        /// <summary>
        /// Cached result of GetQuestionsAsync, or null when the questions must be rebuilt.
        /// </summary>
        private CollectionPresenter<LocationQuestion> _questionsPresenter;
        #endregion

        #region [Constructors]
        /// <summary>
        /// Creates an unlinked product, so GetQuestionsAsync returns an empty presenter until a
        /// location record is assigned.
        /// </summary>
        internal EditableLocationProduct(Ixritec.BusinessLayer.Products.Product product) : base(product)
        {
            _product = product;
        }

        internal EditableLocationProduct(Ixritec.BusinessLayer.Locations.LocationProduct locationProduct, Ixritec.BusinessLayer.Products.Product product)
            : base(product)
        {
            _locationProduct = locationProduct;
            _product = product;
        }
        #endregion

        #region [Properties]
        /// <summary>
        /// Settable only inside the application layer, and setting it always clears the question
        /// cache, even when the same record is assigned again.
        /// </summary>
        internal Ixritec.BusinessLayer.Locations.LocationProduct BlLocationProduct
        {
            get
            {
                return this._locationProduct;
            }
            set
            {
                this._questionsPresenter = null;
                this._locationProduct = value;
            }
        }
        #endregion

        #region [Methods]
        // Overrides
        /// <summary>
        /// Gets a instance of the <see cref="CollectionPresenter{LocationQuestion}"/> class that represents a list of editable <see cref="LocationQuestion"/> instances 
        /// that belongs to this product.
        /// </summary>
        /// <returns>An instance of the <see cref="CollectionPresenter{LocationQuestion}"/> class which contains the editable <see cref="LocationQuestion"/> 
        /// instances that belongs to this product.</returns>
        public override async Task<CollectionPresenter<LocationQuestion>> GetQuestionsAsync()
        {
            // Later calls reuse the first presenter built, so the business questions are loaded
            // only once per linked record.
            if (this._questionsPresenter != null)
            {
                return this._questionsPresenter;
            }
            List<LocationQuestion> questions = new List<LocationQuestion>();
            await CustomTaskScheduler.Schedule(
                delegate
                {
                    // With no linked record the list stays empty and is still cached, so an
                    // unlinked product reports no questions.
                    if (this._locationProduct != null)
                    {
                        var locationQuestionCollection = this._locationProduct.Questions;
                        if (!locationQuestionCollection.IsLoaded)
                        {
                            locationQuestionCollection.LoadItems();
                        }
                        foreach (Ixritec.BusinessLayer.Locations.LocationQuestion blLocationQuestion in locationQuestionCollection)
                        {
                            questions.Add(LocationQuestion.CreateEditableQuestion(blLocationQuestion, this._product));
                        }
                    }
                }
            );
            // The presenter is built once and cached until the linked record changes.
            this._questionsPresenter = new CollectionPresenter<LocationQuestion>(questions);
            return this._questionsPresenter;
        }

        /// <summary>Indicates whether this instance is read-only.</summary>
        ///<return>true if this instance is read-only; otherwise, false.</return>
        ///<remarks>An editable instance cannot be read-only.</remarks>
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// With a linked other, the product ids must match and, when this one is linked too, the
        /// location-product ids must match as well; otherwise only the product ids are compared.
        /// For example, an unlinked product 7 equals a product 7 linked to record 12, but product 7
        /// linked to record 11 does not equal product 7 linked to record 12.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            EditableLocationProduct editableLocationProduct = obj as EditableLocationProduct;
            if (editableLocationProduct == null)
            {
                return false;
            }
            if (editableLocationProduct._locationProduct != null)
            {
                return this._product.ProductInternalId == editableLocationProduct._product.ProductInternalId
                                && (this._locationProduct == null ||
                                    this._locationProduct.LocationProductInternalId == editableLocationProduct._locationProduct.LocationProductInternalId);

            }
            return this._product.ProductInternalId == editableLocationProduct._product.ProductInternalId;
        }

        /// <summary>
        /// Returns true as soon as one question has an answer, and false for a product with no
        /// questions; this call may load and cache the questions first.
        /// </summary>
        internal async Task<bool> HasFilledQuestionAsync()
        {
            bool result = false;
            foreach (LocationQuestion question in (await this.GetQuestionsAsync()))
            {
                if (question.HasAnswer)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion
    }
}
