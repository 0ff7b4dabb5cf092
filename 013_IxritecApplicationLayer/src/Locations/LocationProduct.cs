using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations.Questions;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Locations
{
    /// <summary>
    /// Represents an specific <see cref="ProductDefinition"/> that you have visited or have an interest in it.
    /// </summary>
    public abstract class LocationProduct : Ixritec.ApplicationLayer.Products.Product
    {
        /// <summary>Indicates whether this instance is read-only.</summary>
        ///<return>true if this instance is read-only; otherwise, false.</return>
        public abstract bool IsReadOnly { get; }
        /// <summary>
        /// Questions for this product at the location; editable and read-only variants decide how
        /// they are built.
        /// </summary>
        public abstract Task<CollectionPresenter<LocationQuestion>> GetQuestionsAsync();

        /// <summary>
        /// Protected, so only the editable and read-only variants can create instances.
        /// </summary>
        protected LocationProduct(Ixritec.BusinessLayer.Products.Product product)
            : base(product)
        {
        }
    }
}
