/*
 * Wraps a business-layer contract type language, exposing its name. It compares by internal id, so
 * separately created wrappers for one language are equal and hash alike.
 */
using BusinessLayerContracts = Ixritec.BusinessLayer.Contracts;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class ContractTypeLanguage
    {
        private readonly BusinessLayerContracts.ContractTypeLanguage _contractTypeLanguage;

        #region constructors

        internal ContractTypeLanguage(BusinessLayerContracts.ContractTypeLanguage contractTypeLanguage)
        {
            _contractTypeLanguage = contractTypeLanguage;
        }

        #endregion constructors
        #region properties

        public string Name
        {
            get { return _contractTypeLanguage.Name; }
        }

        #endregion properties
        #region internal

        internal BusinessLayerContracts.ContractTypeLanguage BlContractTypeLanguage
        {
            get { return _contractTypeLanguage; }
        }

        #endregion internal

        #region public

        public override bool Equals(object obj)
        {
            // This is a direct cast: null yields false below, but an object of another type throws
            // InvalidCastException instead of returning false.
            var presenter = (ContractTypeLanguage)obj;
            var result = false;

            if (presenter != null)
            {
                result = BlContractTypeLanguage.ContractTypeLanguageInternalId ==
                         presenter.BlContractTypeLanguage.ContractTypeLanguageInternalId;
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Uses the same id as Equals, so equal wrappers land in the same hash bucket.
            return BlContractTypeLanguage.ContractTypeLanguageInternalId.GetHashCode();
        }

        #endregion public
    }
}
