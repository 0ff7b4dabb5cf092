/*
 * Wraps an application-layer store-rating formatter so that it can be handed to the business layer
 * as that layer's formatter interface, and adds helpers that build multi-line labels and scale
 * rating values. Each interface member passes its call unchanged to the wrapped formatter. Each
 * label helper walks its input once and writes one line per item, ending every line with
 * Environment.NewLine. The scaling helper reads the store-rating scale from the application
 * session context, so it depends on that context being set up first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using IStoreRatingFormaterBl = Ixritec.BusinessLayer.StoreRatings.IStoreRatingFormater;

using ReadOnlyLocation = Ixritec.ApplicationLayer.Locations.ReadOnlyLocation;

using GenInfoDefinition = Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions.GenInfoDefinition;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// Adapter from the application-layer formatter to the business-layer interface, so business
    /// objects can format values through the caller's formatter.
    /// </summary>
    internal class StoreRatingFormater : IStoreRatingFormaterBl
    {
        /// <summary>
        /// Every interface member dereferences this field, so an instance built with null can only
        /// use the internal helpers that do not touch it.
        /// </summary>
        private readonly IStoreRatingFormater _storeRatingFormater;

        internal StoreRatingFormater(IStoreRatingFormater storeRatingFormater)
        {
            _storeRatingFormater = storeRatingFormater;
        }

        public string GetValueForAbsoluteTargetValue(decimal value)
        {
            return _storeRatingFormater.GetValueForAbsoluteTargetValue(value);
        }

        public string GetValueForPercentageTargetValue(decimal value)
        {
            return _storeRatingFormater.GetValueForPercentageTargetValue(value);
        }

        public string GetLabelForAllCategories()
        {
            return _storeRatingFormater.GetLabelForAllCategories();
        }

        public string GetLabelForUnknownCategory()
        {
            return _storeRatingFormater.GetLabelForUnknowCategory();
        }

        public string GetLabelForUnknownMacro()
        {
            return _storeRatingFormater.GetLabelForUnknownMacro();
        }

        public string GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType builtInType)
        {
            return _storeRatingFormater.GetKeyPerformanceIndicatorName(builtInType);
        }

        public string GetValueForDateValue(DateTime date)
        {
            return _storeRatingFormater.GetValueForDateValue(date);
        }

        public string GetValueForIntegerValue(int value)
        {
            return _storeRatingFormater.GetValueForIntegerValue(value);
        }

        public string GetSubjectForTask(KeyPerformanceIndicatorBuiltInType builtInType)
        {
            return _storeRatingFormater.GetSubjectForTask(builtInType);
        }

        public string GetLabelForBuiltInException(KeyPerformanceIndicatorBuiltInType builtInType)
        {
            return _storeRatingFormater.GetLabelForBuiltInException(builtInType);
        }

        /// <summary>
        /// Awaits each location's area in turn, so lines keep the input order and no two lookups
        /// run at once; an empty sequence gives an empty string.
        /// </summary>
        internal async Task<string> GetLabelForLocations(IEnumerable<ReadOnlyLocation> locations)
        {
            StringBuilder result = new StringBuilder();

            foreach (ReadOnlyLocation item in locations)
            {
                var locationArea = await item.GetLocationAreaAsync();
                result.Append(locationArea.Name);
                result.Append(Environment.NewLine);
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes one line per string, so the result ends with a newline unless the input is empty,
        /// in which case it is empty.
        /// </summary>
        internal string GetLabelForOtherItems(IEnumerable<string> otherItems)
        {
            StringBuilder result = new StringBuilder();

            foreach (string item in otherItems)
            {
                result.Append(item);
                result.Append(Environment.NewLine);
            }

            return result.ToString();
        }

        internal string GetLabelForProducts(IEnumerable<Products.Product> products)
        {
            StringBuilder result = new StringBuilder();

            foreach (Products.Product item in products)
            {
                result.Append(item.Name);
                result.Append(Environment.NewLine);
            }

            return result.ToString();
        }

        internal string GetLabelForGenInfos(IEnumerable<GenInfoDefinition> genInfos)
        {
            StringBuilder result = new StringBuilder();

            foreach (GenInfoDefinition item in genInfos)
            {
                result.Append(item.Description);
                result.Append(Environment.NewLine);
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes "Name | value" when the formatted original value has visible text, otherwise just
        /// the name; for example, a product "Milk" with value "12" gives "Milk | 12" followed by a
        /// newline.
        /// </summary>
        internal string GetLabelForProductWithValues(IEnumerable<Tuple<Products.Product, FormattedValue>> productsWitValues)
        {
            StringBuilder result = new StringBuilder();

            foreach (Tuple<Products.Product, FormattedValue> item in productsWitValues)
            {
                if (!string.IsNullOrWhiteSpace(item.Item2.OriginalValue))
                    result.Append(string.Format("{0} | {1}{2}", item.Item1.Name, item.Item2.OriginalValue, Environment.NewLine));
                else
                    result.Append(string.Format("{0}{1}", item.Item1.Name, Environment.NewLine));
            }

            return result.ToString();
        }

        /// <summary>
        /// Both the original and the target value must have visible text for the three-part line;
        /// if either is blank only the name is written, even when the other is present. Example:
        /// "Milk", "12", "15" gives "Milk | 12 | 15".
        /// </summary>
        internal string GetLabelForProductWithValuesAndTargets(IEnumerable<Tuple<Products.Product, FormattedValue>> productsWitValuesAndTargets)
        {
            StringBuilder result = new StringBuilder();

            foreach (Tuple<Products.Product, FormattedValue> item in productsWitValuesAndTargets)
            {
                if (!string.IsNullOrWhiteSpace(item.Item2.OriginalValue) && !string.IsNullOrWhiteSpace(item.Item2.TargetValue))
                    result.Append(string.Format("{0} | {1} | {2}{3}", item.Item1.Name, item.Item2.OriginalValue, item.Item2.TargetValue, Environment.NewLine));
                else
                    result.Append(string.Format("{0}{1}", item.Item1.Name, Environment.NewLine));
            }

            return result.ToString();
        }

        /// <summary>
        /// Same rule as the product version, but the label comes from the definition's Description
        /// rather than a name.
        /// </summary>
        internal string GetLabelForGenInfoWithValues(IEnumerable<Tuple<GenInfoDefinition, FormattedValue>> genInfoWithValues)
        {
            StringBuilder result = new StringBuilder();

            foreach (Tuple<GenInfoDefinition, FormattedValue> item in genInfoWithValues)
            {
                if (!string.IsNullOrWhiteSpace(item.Item2.OriginalValue))
                    result.Append(string.Format("{0} | {1}{2}", item.Item1.Description, item.Item2.OriginalValue, Environment.NewLine));
                else
                    result.Append(string.Format("{0}{1}", item.Item1.Description, Environment.NewLine));
            }

            return result.ToString();
        }

        /// <summary>
        /// Same both-or-name-only rule as the product version with targets, using the definition's
        /// Description as the label.
        /// </summary>
        internal string GetLabelForGenInfoWithValuesAndTargets(IEnumerable<Tuple<GenInfoDefinition, FormattedValue>> genInfoWithValuesAndTargets)
        {
            StringBuilder result = new StringBuilder();

            foreach (Tuple<GenInfoDefinition, FormattedValue> item in genInfoWithValuesAndTargets)
            {
                if (!string.IsNullOrWhiteSpace(item.Item2.OriginalValue) && !string.IsNullOrWhiteSpace(item.Item2.TargetValue))
                    result.Append(string.Format("{0} | {1} | {2}{3}", item.Item1.Description, item.Item2.OriginalValue, item.Item2.TargetValue, Environment.NewLine));
                else
                    result.Append(string.Format("{0}{1}", item.Item1.Description, Environment.NewLine));
            }

            return result.ToString();
        }

        /// <summary>
        /// Multiplies by the coefficient when scaleUp is true and divides when it is false, so the
        /// two directions undo each other. Example: a scale of 50 gives a coefficient of 5, so 4.2
        /// scales up to 21.0 and 21.0 scales back down to 4.2.
        /// </summary>
        internal decimal? GetScaledStoreRatingValue(decimal? value, bool scaleUp = true)
        {
            // This is integer division, so the remainder is dropped: a scale of 55 also gives 5. A
            // scale below 10 gives 0, which makes scaling up return 0 and makes scaling down a
            // non-null value throw DivideByZeroException.
            Int32 coeff = ApplicationSessionContext.Instance.StoreRatingScale / 10;

            // A null value stays null in both directions, because the lifted decimal operators
            // carry the null through.
            return (scaleUp ? value * coeff : value / coeff);
        }
    }
}
