/*
 * Gives callers the customer codelist labels and the possible values of each codelist. It keeps
 * two label sets, one at customer level and one at sales-team (ST) level. Both sets are fixed when
 * the factory constructs the presenter. The twelve customer codelist methods load values through
 * the repository without a filter. The twelve ST methods pass a filter that limits the items to a
 * single sales team. Nothing is cached, so every call loads the values again and builds new
 * CodelistItem instances.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;
using System;
using Ixritec.BusinessLayer.Codelists;
using BlSalesTeam = Ixritec.BusinessLayer.SalesTeams.SalesTeam;

namespace Ixritec.ApplicationLayer.Codelists
{
    public class CustomerCodelistsPresenter
    {
        #region Fields 
        /// <summary>
        /// This is the ST label set, and it is the source for every ST-prefixed property.
        /// </summary>
        private readonly CodelistLabels _STCodelistLabels;
        /// <summary>
        /// This is the customer-level label set, and it is the source for the unprefixed label
        /// properties.
        /// </summary>
        private readonly CodelistLabels _codelistLabels;
        /// <summary>
        /// Created once per presenter. The repository holds no state, so concurrent calls can share
        /// it.
        /// </summary>
        private readonly CodelistsRepository _codelistsRepository;
        #endregion

        #region .ctor
        /// <summary>
        /// Internal so that CustomerCodelistsPresenterFactory can build it with labels it has
        /// already read. The customer labels come first and the ST labels second; swapping the
        /// arguments would swap the two label sets shown to callers.
        /// </summary>
        internal CustomerCodelistsPresenter(CodelistLabels codelistLabels, CodelistLabels STCodelistLabels)
        {
            _codelistLabels = codelistLabels;
            _STCodelistLabels = STCodelistLabels;
            _codelistsRepository = new CodelistsRepository();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The label properties only read the labels object passed in, so they return the values
        /// captured when the factory built it.
        /// </summary>
        public string TextField1Label => _codelistLabels.TextField1Label;
        public string TextField2Label => _codelistLabels.TextField2Label;
        public string IntegerField1Label => _codelistLabels.IntegerField1Label;
        public string IntegerField2Label => _codelistLabels.IntegerField2Label;
        public string DecimalField1Label => _codelistLabels.DecimalField1Label;
        public string DecimalField2Label => _codelistLabels.DecimalField2Label;
        public string Codelist1Label => _codelistLabels.Codelist1Label;
        public string Codelist2Label => _codelistLabels.Codelist2Label;
        public string Codelist3Label => _codelistLabels.Codelist3Label;
        public string Codelist4Label => _codelistLabels.Codelist4Label;
        public string Codelist5Label => _codelistLabels.Codelist5Label;
        public string Codelist6Label => _codelistLabels.Codelist6Label;
        public string Codelist7Label => _codelistLabels.Codelist7Label;
        public string Codelist8Label => _codelistLabels.Codelist8Label;
        public string Codelist9Label => _codelistLabels.Codelist9Label;
        public string Codelist10Label => _codelistLabels.Codelist10Label;
        public string Codelist11Label => _codelistLabels.Codelist11Label;
        public string Codelist12Label => _codelistLabels.Codelist12Label;

        /// <summary>
        /// Codelist labels 1 to 12 here map one to one onto the ST label set's Codelist1Label to
        /// Codelist12Label.
        /// </summary>
        public string STCodelist1Label => _STCodelistLabels.Codelist1Label;
        public string STCodelist2Label => _STCodelistLabels.Codelist2Label;
        public string STCodelist3Label => _STCodelistLabels.Codelist3Label;
        public string STCodelist4Label => _STCodelistLabels.Codelist4Label;
        public string STCodelist5Label => _STCodelistLabels.Codelist5Label;
        public string STCodelist6Label => _STCodelistLabels.Codelist6Label;
        public string STCodelist7Label => _STCodelistLabels.Codelist7Label;
        public string STCodelist8Label => _STCodelistLabels.Codelist8Label;
        public string STCodelist9Label => _STCodelistLabels.Codelist9Label;
        public string STCodelist10Label => _STCodelistLabels.Codelist10Label;
        public string STCodelist11Label => _STCodelistLabels.Codelist11Label;
        public string STCodelist12Label => _STCodelistLabels.Codelist12Label;
        /// <summary>
        /// The names without a digit (STTextFieldLabel, STIntegerFieldLabel, STDecimalFieldLabel)
        /// read the first-field labels, and the names ending in 2 read the second-field labels.
        /// </summary>
        public string STTextFieldLabel => _STCodelistLabels.TextField1Label;
        public string STTextField2Label => _STCodelistLabels.TextField2Label;
        public string STIntegerFieldLabel => _STCodelistLabels.IntegerField1Label;
        public string STIntegerField2Label => _STCodelistLabels.IntegerField2Label;
        public string STDecimalFieldLabel => _STCodelistLabels.DecimalField1Label;
        public string STDecimalField2Label => _STCodelistLabels.DecimalField2Label;

        #endregion

        #region Methods

        /// <summary>
        /// The lambda defers reading the static Codelist1PossibleValues until the repository runs
        /// it inside scheduled work. The collection is therefore fetched off the caller's context
        /// and freshly on each call.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(()=> Ixritec.BusinessLayer.Customers.Customer.Codelist1PossibleValues);
        }

        /// <summary>
        /// The pattern is the same for each codelist number: n in the method name selects
        /// Customer.Codelist{n}PossibleValues, and no filter is applied.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist2PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist3PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist4PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist5PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist6PossibleValues);
        }

        /// <summary>
        /// The numbering is the only difference between these methods. A new codelist slot needs a
        /// new method and a matching label property.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist7PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist7PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist8PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist8PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist9PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist9PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist10PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist10PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist11PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist11PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist12PossibleValuesAsync()
        {
            // The last unfiltered method. After it, the ST methods read CustomerSTData in place of
            // Customer.
            return await _codelistsRepository.GetCodelistValuesAsync(() => Ixritec.BusinessLayer.Customers.Customer.Codelist12PossibleValues);
        }

        /// <summary>
        /// Both lambdas capture salesTeam, so the filter is built only when the repository invokes
        /// it inside the scheduled work. A null salesTeam therefore fails there, when
        /// CreateFilterForSalesTeam reads BlSalesTeam, and not at this call.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist1PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist1PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        /// <summary>
        /// Each ST method pairs STCodelist{n}PossibleValues with a filter for the same single team.
        /// Results for different teams come from separate calls.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist2PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist2PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist3PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist3PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist4PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist4PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist5PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist5PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        /// <summary>
        /// Every call builds a new filter through CreateFilterForSalesTeam, so no filter state is
        /// carried between calls or between teams.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist6PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist6PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist7PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist7PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist8PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist8PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        /// <summary>
        /// Like the others, the possible values are loaded and filtered again on each call, with no
        /// caching by team.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist9PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist9PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist10PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist10PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist11PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist11PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        /// <summary>
        /// The last ST method. Its filter is built exactly like those of STCodelist1 to
        /// STCodelist11.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist12PossibleValuesAsync(SalesTeam salesTeam)
        {
            return await _codelistsRepository.GetCodelistValueWithFilterAsync(() => Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist12PossibleValues, () => CreateFilterForSalesTeam(salesTeam));
        }

        /// <summary>
        /// Returns a new builder on every call, so each repository load owns its own filter object.
        /// </summary>
        private CodelistItemCollectionFilterBuilder CreateFilterForSalesTeam(SalesTeam salesTeam)
        {
            var filter = new CodelistItemCollectionFilterBuilder();
            // The filter method takes a collection of business-layer teams. Here it gets a
            // one-element array, which limits the items to that single team.
            filter.FilterCodelistItemForSalesTeams(new BlSalesTeam[] { salesTeam.BlSalesTeam });
            return filter;
        }
        #endregion
    }
}
