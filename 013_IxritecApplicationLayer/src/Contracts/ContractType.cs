/*
 * Wraps a business-layer contract type, exposing its ids, description and upload permissions by
 * reading through to it. Its languages and paired sales team are loaded inside
 * CustomTaskScheduler.Schedule. ContractsPresenter and FinalContract build fresh wrappers whenever
 * they need one, and each call to GetLanguagesAsync or GetSalesTeamAsync returns new wrappers.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using BusinessLayerContracts = Ixritec.BusinessLayer.Contracts;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class ContractType
    {
        /// <summary>
        /// Every property reads through this object, so values reflect its current state rather
        /// than a snapshot taken at construction.
        /// </summary>
        private readonly BusinessLayerContracts.ContractType _contractType;

        #region constructors

        internal ContractType(BusinessLayerContracts.ContractType contractType)
        {
            _contractType = contractType;
        }

        #endregion constructors

        #region properties

        public string Id
        {
            get { return _contractType.Id; }
        }

        public string Description
        {
            get { return _contractType.Description; }
        }

        public int InternalId
        {
            get { return _contractType.ContractTypeInternalId; }
        }

        #endregion properties

        #region internal

        /// <summary>
        /// Lets other application-layer code reach the wrapped object, for example to compare
        /// internal ids in Equals.
        /// </summary>
        internal BusinessLayerContracts.ContractType BlContractType
        {
            get { return _contractType; }
        }

        #endregion internal

        #region public

        public bool CanEditContractDocument
        {
            get { return _contractType.AllowUploadContractDocument; }
        }

        public bool CanEditContractAttachment
        {
            get { return _contractType.AllowUploadAttachment; }
        }

        /// <summary>
        /// Asynchronne načíta languages patriace kontraktu
        /// </summary>
        public async Task<CollectionPresenter<ContractTypeLanguage>> GetLanguagesAsync()
        {
            // Filled inside the scheduled action and read only after the await, so the returned
            // collection is complete.
            var languages = new List<ContractTypeLanguage>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var blLanguages = _contractType.Languages;
                // Items are loaded explicitly before enumeration, and the foreach wraps each one
                // in a ContractTypeLanguage.
                blLanguages.LoadItems();
                foreach (var blLanguage in blLanguages)
                {
                    languages.Add(new ContractTypeLanguage(blLanguage));
                }
            });
            return new CollectionPresenter<ContractTypeLanguage>(languages);
        }

        /// <summary>
        /// Equality rests only on the internal id, so separately built wrappers for one type
        /// compare equal. GetHashCode rests on the same id to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            var b = obj as ContractType;

            // Any object that is not a ContractType, including null, gives false.
            if ((b != null) && (b.BlContractType.ContractTypeInternalId == BlContractType.ContractTypeInternalId))
            {
                result = true;
            }

            return result;
        }

        public override int GetHashCode()
        {
            // Int32 hashes to its own value, so internal id 42 gives a hash of 42.
            return BlContractType.ContractTypeInternalId.GetHashCode();
        }

        /// <summary>
        /// Asynchronne načíta sales team ktorý je napárovaný s contract type
        /// </summary>
        public async Task<SalesTeam> GetSalesTeamAsync()
        {
            // Stays null when the contract type has no sales team paired with it.
            SalesTeam result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_contractType.SalesTeam != null)
                {
                    result = new SalesTeam(_contractType.SalesTeam);
                }
            });

            return result;
        }

        #endregion public
    }
}
