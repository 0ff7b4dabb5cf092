/*
 * Exposes, for product editing, the display names of a product's optional fields and codelists and
 * the predefined values each codelist may take. Names come from three CodelistLabels objects
 * handed in by ProductCodelistsPresenterFactory: one for the plain product fields, one for the ST
 * fields and one for the product listing fields. Each label property reads the matching slot of
 * one of these three objects. The possible-values methods each pass a lambda to a
 * CodelistsRepository owned by the presenter. The repository turns the static value set read from
 * Product or ProductSTData into a CollectionPresenter<CodelistItem>. Labels therefore come from
 * what the factory copied at creation time, while value lists are requested anew from the
 * repository on every call.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Codelists
{
    /// <summary>
    /// Presenter pro zacházení s číselníky u výrobku.
    /// </summary>
    public class ProductCodelistsPresenter
    {
        /// <summary>
        /// Label set for the ST fields and codelists. Every ST* property reads its name from here;
        /// for example, STCodelist3Label returns this object's Codelist3Label.
        /// </summary>
        private readonly CodelistLabels _productSTCodelistLabels;
        /// <summary>
        /// Label set for the product listing fields. The ListingData* properties read just its two
        /// text, two decimal and two integer slots, which are the six slots the factory fills.
        /// </summary>
        private readonly CodelistLabels _productListingCodelistLabels;

        /// <summary>
        /// The constructor is internal, so code outside this assembly obtains presenters through
        /// the factory. The factory passes the label sets in the order plain, ST, listing. All
        /// three parameters share the type CodelistLabels, so swapping two arguments would still
        /// compile but show the wrong names.
        /// </summary>
        internal ProductCodelistsPresenter(CodelistLabels codelistLabels, CodelistLabels productSTCodelistLabels, CodelistLabels productListingCodelistLabels)
        {
            // The references are stored as given, with no null check. A null label set would
            // therefore surface as a NullReferenceException on the first property read from it,
            // not here.
            _productSTCodelistLabels = productSTCodelistLabels;
            _productListingCodelistLabels = productListingCodelistLabels;
            _codelistLabels = codelistLabels;
            // Each presenter creates its own repository instance, and every
            // Get…PossibleValuesAsync method below shares that one instance.
            _codelistsRepository = new CodelistsRepository();
        }

        /// <summary>
        /// Label set for the plain product fields and the twelve product codelists. The unprefixed
        /// label properties such as TextField1Label and Codelist5Label read from it.
        /// </summary>
        private readonly CodelistLabels _codelistLabels;
        /// <summary>
        /// Converts a value-producing lambda into a CollectionPresenter&lt;CodelistItem&gt;. Each
        /// possible-values method in the second region delegates to it.
        /// </summary>
        private readonly CodelistsRepository _codelistsRepository;

        #region Labely

        /// <summary>
        /// Název prvního volitelného textového pole.
        /// </summary>
        public string TextField1Label
        {
            // Like every label property in this region, this is a direct pass-through with no
            // caching or fallback of its own. It returns whatever the label set's property yields
            // for the slot.
            get { return _codelistLabels.TextField1Label; }
        }

        /// <summary>
        /// Název druhého volitelného textového pole.
        /// </summary>
        public string TextField2Label
        {
            get { return _codelistLabels.TextField2Label; }
        }

        /// <summary>
        /// Název prvního volitelného celočíselného pole.
        /// </summary>
        public string IntegerField1Label
        {
            // Reads the slot that the factory filled from Product.IntegerFiel1dLabel.
            get { return _codelistLabels.IntegerField1Label; }
        }

        /// <summary>
        /// Název druhého volitelného celočíselného pole.
        /// </summary>
        public string IntegerField2Label
        {
            // Reads the slot that the factory filled from Product.IntegerFiel2dLabel.
            get { return _codelistLabels.IntegerField2Label; }
        }

        /// <summary>
        /// Název prvního volitelného desetinného pole.
        /// </summary>
        public string DecimalField1Label
        {
            get { return _codelistLabels.DecimalField1Label; }
        }

        /// <summary>
        /// Název druhého volitelného desetinného pole.
        /// </summary>
        public string DecimalField2Label
        {
            get { return _codelistLabels.DecimalField2Label; }
        }

        /// <summary>
        /// Název prvního volitelného číselníku.
        /// </summary>
        public string Codelist1Label
        {
            // Codelist1Label through Codelist12Label map by number onto the plain set's slots.
            // Label N pairs with GetCodelistNPossibleValuesAsync, which reads
            // Product.CodelistNPossibleValues.
            get { return _codelistLabels.Codelist1Label; }
        }

        /// <summary>
        /// Název druhého volitelného číselníku.
        /// </summary>
        public string Codelist2Label
        {
            get { return _codelistLabels.Codelist2Label; }
        }

        /// <summary>
        /// Název třetího volitelného číselníku.
        /// </summary>
        public string Codelist3Label
        {
            get { return _codelistLabels.Codelist3Label; }
        }

        /// <summary>
        /// Název čtvrtého volitelného číselníku.
        /// </summary>
        public string Codelist4Label
        {
            get { return _codelistLabels.Codelist4Label; }
        }

        /// <summary>
        /// Název pátého volitelného číselníku.
        /// </summary>
        public string Codelist5Label
        {
            get { return _codelistLabels.Codelist5Label; }
        }

        /// <summary>
        /// Název šestého volitelného číselníku.
        /// </summary>
        public string Codelist6Label
        {
            get { return _codelistLabels.Codelist6Label; }
        }

        /// <summary>
        /// Název sedmého volitelného číselníku.
        /// </summary>
        public string Codelist7Label
        {
            get { return _codelistLabels.Codelist7Label; }
        }

        /// <summary>
        /// Název osmého volitelného číselníku.
        /// </summary>
        public string Codelist8Label
        {
            get { return _codelistLabels.Codelist8Label; }
        }

        /// <summary>
        /// Název devátého volitelného číselníku.
        /// </summary>
        public string Codelist9Label
        {
            get { return _codelistLabels.Codelist9Label; }
        }

        /// <summary>
        /// Název desátého volitelného číselníku.
        /// </summary>
        public string Codelist10Label
        {
            get { return _codelistLabels.Codelist10Label; }
        }

        /// <summary>
        /// Název jedenáctého volitelného číselníku.
        /// </summary>
        public string Codelist11Label
        {
            get { return _codelistLabels.Codelist11Label; }
        }

        /// <summary>
        /// Název dvanáctého volitelného číselníku.
        /// </summary>
        public string Codelist12Label
        {
            // The twelfth plain codelist label pairs with GetCodelist12PossibleValuesAsync, the
            // last of the plain value methods.
            get { return _codelistLabels.Codelist12Label; }
        }

        /// <summary>
        /// Název prvního volitelného číselníku ST.
        /// </summary>
        public string STCodelist1Label
        {
            // The ST codelist labels read the second label set, into which the factory copied
            // ProductSTData.STCodelist1Label through STCodelist12Label. STCodelistN therefore
            // returns slot CodelistN of that set.
            get { return _productSTCodelistLabels.Codelist1Label; }
        }

        /// <summary>
        /// Název druhého volitelného číselníku ST.
        /// </summary>
        public string STCodelist2Label
        {
            get { return _productSTCodelistLabels.Codelist2Label; }
        }

        /// <summary>
        /// Název třetího volitelného číselníku ST.
        /// </summary>
        public string STCodelist3Label
        {
            get { return _productSTCodelistLabels.Codelist3Label; }
        }

        /// <summary>
        /// Název čtvrtého volitelného číselníku ST.
        /// </summary>
        public string STCodelist4Label
        {
            get { return _productSTCodelistLabels.Codelist4Label; }
        }

        /// <summary>
        /// Název pátého volitelného číselníku ST.
        /// </summary>
        public string STCodelist5Label
        {
            get { return _productSTCodelistLabels.Codelist5Label; }
        }

        /// <summary>
        /// Název šestého volitelného číselníku ST.
        /// </summary>
        public string STCodelist6Label
        {
            get { return _productSTCodelistLabels.Codelist6Label; }
        }

        /// <summary>
        /// Název sedmého volitelného číselníku ST.
        /// </summary>
        public string STCodelist7Label
        {
            get { return _productSTCodelistLabels.Codelist7Label; }
        }

        /// <summary>
        /// Název osmého volitelného číselníku ST.
        /// </summary>
        public string STCodelist8Label
        {
            get { return _productSTCodelistLabels.Codelist8Label; }
        }

        /// <summary>
        /// Název devátého volitelného číselníku ST.
        /// </summary>
        public string STCodelist9Label
        {
            get { return _productSTCodelistLabels.Codelist9Label; }
        }

        /// <summary>
        /// Název desátého volitelného číselníku ST.
        /// </summary>
        public string STCodelist10Label
        {
            get { return _productSTCodelistLabels.Codelist10Label; }
        }

        /// <summary>
        /// Název jedenáctého volitelného číselníku ST.
        /// </summary>
        public string STCodelist11Label
        {
            get { return _productSTCodelistLabels.Codelist11Label; }
        }

        /// <summary>
        /// Název dvanáctého volitelného číselníku ST.
        /// </summary>
        public string STCodelist12Label
        {
            get { return _productSTCodelistLabels.Codelist12Label; }
        }

        /// <summary>
        /// Název prvního volitelného textového pole ST.
        /// </summary>
        public string STTextFieldLabel
        {
            // Although the name has no digit, this reads the first text slot of the ST set, which
            // the factory filled from ProductSTData.STTextFieldLabel. STIntegerFieldLabel and
            // STDecimalFieldLabel follow the same pattern for their pairs.
            get { return _productSTCodelistLabels.TextField1Label; }
        }

        /// <summary>
        /// Název druhého volitelného textového pole ST.
        /// </summary>
        public string STTextField2Label
        {
            // Reads the second ST text slot, which the factory filled from
            // ProductSTData.STTextFiel2dLabel.
            get { return _productSTCodelistLabels.TextField2Label; }
        }

        /// <summary>
        /// Název prvního volitelného celočíselného pole ST.
        /// </summary>
        public string STIntegerFieldLabel
        {
            // Reads the first integer slot of the ST set, filled from
            // ProductSTData.STIntegerFieldLabel.
            get { return _productSTCodelistLabels.IntegerField1Label; }
        }

        /// <summary>
        /// Název druhého volitelného celočíselného pole ST.
        /// </summary>
        public string STIntegerField2Label
        {
            get { return _productSTCodelistLabels.IntegerField2Label; }
        }

        /// <summary>
        /// Název prvního volitelného desetinného pole ST.
        /// </summary>
        public string STDecimalFieldLabel
        {
            // Reads the first decimal slot of the ST set, filled from
            // ProductSTData.STDecimalFieldLabel.
            get { return _productSTCodelistLabels.DecimalField1Label; }
        }

        /// <summary>
        /// Název druhého volitelného desetinného pole ST.
        /// </summary>
        public string STDecimalField2Label
        {
            get { return _productSTCodelistLabels.DecimalField2Label; }
        }

        /// <summary>
        /// Název prvního volitelného pole produktového listu.
        /// </summary>
        public string ListingDataTextField1Label
        {
            // The listing labels come from the third label set. The factory assigns none of that
            // set's codelist slots, and this presenter exposes no listing codelist names.
            get { return _productListingCodelistLabels.TextField1Label; }
        }

        /// <summary>
        /// Název druhého volitelného pole produktového listu.
        /// </summary>
        public string ListingDataTextField2Label
        {
            get { return _productListingCodelistLabels.TextField2Label; }
        }

        /// <summary>
        /// Název volitelného pole produktového listu.
        /// </summary>
        public string ListingDataDecimalField1Label
        {
            // The listing decimal slots are filled by the factory from
            // ProductListingData.DecimalField1Label and DecimalField2Label.
            get { return _productListingCodelistLabels.DecimalField1Label; }
        }

        /// <summary>
        /// Název volitelného pole produktového listu.
        /// </summary>
        public string ListingDataDecimalField2Label
        {
            get { return _productListingCodelistLabels.DecimalField2Label; }
        }

        /// <summary>
        /// Název volitelného pole produktového listu.
        /// </summary>
        public string ListingDataIntegerField1Label
        {
            // The listing integer slots come from ProductListingData.IntegerField1Label and
            // IntegerField2Label.
            get { return _productListingCodelistLabels.IntegerField1Label; }
        }

        /// <summary>
        /// Název volitelného pole produktového listu.
        /// </summary>
        public string ListingDataIntegerField2Label
        {
            get { return _productListingCodelistLabels.IntegerField2Label; }
        }

        #endregion

        #region Předdefinované hodnoty v číselníku

        /// <summary>
        /// Získá kolekci položek obsahujících předdefinované hodnoty pro určitý číselník.
        /// </summary>
        /// <returns>Kolekce obsahující předdefinované hodnoty.</returns>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            // The lambda is not run here; the repository receives it and decides when to read
            // Product.Codelist1PossibleValues. The value set is therefore read at that point, not
            // when the presenter was built. The await hands the repository's result straight back
            // to the caller.
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist1PossibleValues;
                });
        }

        /// <summary>
        /// Same pattern for codelist 2. These methods differ only in which static value set their
        /// lambda returns.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist2PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist3PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist4PossibleValues;
                });
        }

        /// <summary>
        /// Codelist 5 values are read from Product through the shared repository, just as for the
        /// other numbers.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist5PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist6PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist7PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist7PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist8PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist8PossibleValues;
                });
        }

        /// <summary>
        /// A new lambda is built on each call, so each call asks the repository again rather than
        /// reusing an earlier result held by the presenter.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist9PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist9PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist10PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist10PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist11PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist11PossibleValues;
                });
        }

        /// <summary>
        /// This is the last plain codelist method. Its values pair by number with Codelist12Label.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist12PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return Product.Codelist12PossibleValues;
                });
        }

        /// <summary>
        /// Získá kolekci položek obsahujících předdefinované hodnoty pro určitý číselník ST.
        /// </summary>
        /// <returns>Kolekce obsahující předdefinované hodnoty.</returns>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist1PossibleValuesAsync()
        {
            // The ST variants differ from the plain ones only in reading
            // ProductSTData.STCodelistNPossibleValues. They use the same repository instance, so
            // the caller gets the same CollectionPresenter<CodelistItem> shape for both kinds.
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist1PossibleValues;
                });
        }

        /// <summary>
        /// Values for ST codelist 2 pair with STCodelist2Label, slot Codelist2Label of the ST label
        /// set.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist2PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist2PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist3PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist3PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist4PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist4PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist5PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist5PossibleValues;
                });
        }

        /// <summary>
        /// Each ST method is independent of the others, so they can be called in any order and as
        /// often as needed.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist6PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist6PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist7PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist7PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist8PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist8PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist9PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist9PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist10PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist10PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist11PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    return ProductSTData.STCodelist11PossibleValues;
                });
        }

        public async Task<CollectionPresenter<CodelistItem>> GetSTCodelist12PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(
                () =>
                {
                    // ProductSTData.STCodelist12PossibleValues pairs with STCodelist12Label, the
                    // twelfth slot of the ST label set.
                    return ProductSTData.STCodelist12PossibleValues;
                });
        }

        #endregion
    }
}
