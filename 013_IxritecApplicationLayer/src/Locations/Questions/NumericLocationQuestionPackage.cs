/*
 * An immutable pairing of a source product package and a destination package, with a quantity for
 * each. The internal constructor sets all four values once, and they are only read afterwards.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
    public class NumericLocationQuestionPackage
    {
        #region Fields

        private readonly ProductPackage _sourcePackage;
        private readonly ProductPackage _destinationPackege;
        /// <summary>
        /// The source quantity is an int while the destination quantity is a long, so the
        /// destination count can hold values beyond the int range.
        /// </summary>
        private readonly int _sourcePackageQty;
        private readonly long _destinationPackageQty;
        #endregion

        #region Constructors

        internal NumericLocationQuestionPackage(ProductPackage sourcePackage,
            ProductPackage destinationPackege, 
            int sourcePackageQty, 
            long destinationPackageQty)
        {
            _sourcePackage = sourcePackage;
            _destinationPackege = destinationPackege;
            _sourcePackageQty = sourcePackageQty;
            _destinationPackageQty = destinationPackageQty;
        }
        #endregion

        #region Properties

        public ProductPackage SourcePackage => _sourcePackage;

        public ProductPackage DestinationPackage => _destinationPackege;

        public int SourcePackageQty => _sourcePackageQty;

        public long DestinationPackageQty => _destinationPackageQty;
        #endregion
    }
}
