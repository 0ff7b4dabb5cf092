/*
 * Keeps each user's choice of product search fields as JSON in the user configuration store and
 * maps between the stored field names and ProductSearchField values. Reading parses the stored
 * JSON once and caches the result. When nothing is stored, or the stored JSON has no field array,
 * every known field is returned. Saving writes the chosen names and clears the cache, so the next
 * read reloads them. Applying fields to full-text search is separate and stores nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductSearchFieldConfiguration
    {
        /// <summary>
        /// The two constants hold the same text but play different roles. The first names the
        /// configuration entry; the second is the JSON property that holds the array, as in
        /// {"ProductSearchFields":["Name","Barcode"]}.
        /// </summary>
        private const string ProductSearchFieldsCfg = "ProductSearchFields";
        private const string ProductSearchFieldsNoJTokenKey = "ProductSearchFields";

        private const string ExternalIdField = "ExternalId";
        private const string NameField = "Name";
        private const string LongNameField = "LongName";
        private const string PLUNumberField = "PLUNumber";
        private const string BarcodeField = "Barcode";
        private const string CustomerProductCodeField = "CustomerProductCode";
        private const string NoteField = "Note";

        private const string ReservedText1Field = "ReservedText1";
        private const string ReservedText2Field = "ReservedText2";

        private readonly JsonConfigurationRepository _jsonConfigurationRepository;
        private readonly User _user;
        private readonly Dictionary<string, ProductSearchField> _fieldsDictionary;
        private IEnumerable<ProductSearchField> _productSearchFields;


        internal ProductSearchFieldConfiguration(User user)
        {
            _jsonConfigurationRepository = new JsonConfigurationRepository();
            _user = user;
            // The keys are the names written to and read from the JSON; the Id field is stored as
            // ExternalId. Saving looks up the name from the value, so each value should appear
            // only once.
            _fieldsDictionary = new Dictionary<string, ProductSearchField>
            {
                {ExternalIdField, ProductSearchField.Id},
                {NameField, ProductSearchField.Name},
                {LongNameField, ProductSearchField.LongName},
                {PLUNumberField, ProductSearchField.PLUNumber},
                {BarcodeField, ProductSearchField.Barcode},
                {CustomerProductCodeField, ProductSearchField.CustomerProductCode},
                {NoteField, ProductSearchField.Note},
                {ReservedText1Field, ProductSearchField.ReservedText1},
                {ReservedText2Field, ProductSearchField.ReservedText2}
            };
        }

        public IEnumerable<ProductSearchField> GetProductSearchFields()
        {
            // The result is cached after the first load, and only SaveProductSearchFields resets
            // the cache.
            if (_productSearchFields == null)
            {
                string cfg;
                _jsonConfigurationRepository.InitConfigurationForUser(ProductSearchFieldsCfg, _user, out cfg);
                // A null configuration falls back to all fields, while text that is not a JSON
                // object makes JObject.Parse throw.
                var jProductSearchFields = cfg != null ? JObject.Parse(cfg) : null;
                if (jProductSearchFields != null)
                {
                    var productsList = jProductSearchFields[ProductSearchFieldsNoJTokenKey];
                    var productSearchFields = new List<ProductSearchField>();
                    // An empty array gives an empty list rather than the default set. A missing or
                    // non-array property falls back to all fields.
                    if (productsList != null && productsList.Type == JTokenType.Array)
                    {
                        foreach (var productSearchField in (JArray)productsList)
                        {
                            var fieldName = productSearchField.ToString();
                            // The indexer throws KeyNotFoundException for a name it does not know,
                            // so a single unknown entry fails the whole load and leaves the cache
                            // unset.
                            var productSearchFieldFromDictionary = _fieldsDictionary[fieldName];
                            productSearchFields.Add(productSearchFieldFromDictionary);
                        }
                        _productSearchFields = productSearchFields;
                    }
                    else
                        _productSearchFields = _fieldsDictionary.Values;
                }
                else
                    _productSearchFields = _fieldsDictionary.Values;
            }
            return _productSearchFields;
        }

        public void SaveProductSearchFields(IEnumerable<ProductSearchField> productSearchFields)
        {
            // Reuses the input when it is already an array; otherwise copies it once, so it is
            // enumerated only once.
            var searchFields = productSearchFields as ProductSearchField[] ?? productSearchFields.ToArray();

            // An empty selection is refused with InvalidOperationException; nothing is stored and
            // the cache is kept.
            if (searchFields.Any())
            {
                _productSearchFields = null;
                var productSearchFieldsNames = GetFieldNamesNoJArray(searchFields);
                JArray fieldsNamesArray = new JArray(productSearchFieldsNames);
                JObject jConfig = new JObject(
                    new JProperty(ProductSearchFieldsNoJTokenKey, fieldsNamesArray));
                var productSearchCfg = jConfig.ToString();
                _jsonConfigurationRepository.SaveConfigurationForUser(ProductSearchFieldsCfg, _user, productSearchCfg);
            }
            else
                throw new System.InvalidOperationException();
        }

        public void ApplyFieldsForFullTextSearch(IEnumerable<ProductSearchField> productSearchFields)
        {
            // Only updates the shared full-text search instance; the saved configuration is not
            // touched.
            FullTextSearchProduct.Instance.UpdateSearchFields(productSearchFields);
        }

        private JArray GetFieldNamesNoJArray(IEnumerable<ProductSearchField> productSearchFields)
        {
            JArray fieldNames = new JArray();
            foreach (var productSearchField in productSearchFields)
            {
                // Looks up the name from the value and keeps the input order in the array. A value
                // missing from the dictionary makes First throw InvalidOperationException.
                var fieldKeyValue =
                    _fieldsDictionary.First(x => x.Value.Equals(productSearchField));
                var fieldName = fieldKeyValue.Key;
                fieldNames.Add(fieldName);
            }
            return fieldNames;
        }
    }
}
