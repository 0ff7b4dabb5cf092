/*
 * Turns an XML validation definition for a monitoring question into custom validation definitions
 * and an answer format. The constructor parses the XML once.
 * ParseMonitoringQuestionCustomValidationDefinitions turns every Error under an Errors element,
 * and then every Warning under a Warnings element, into a definition through
 * ParseValidationElement. That method builds each definition's partial validations with
 * ParseAnswerCondition and ParseAdditionalCondition, which map column and operator text to enums
 * through the two Transform methods. Both results are computed on the first call and cached in
 * fields, so a factory instance returns the same parsed objects each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal class MonitoringQuestionValidationFactory
    {
        /// <summary>
        /// A null definition leaves _document null, which both parse methods treat as no
        /// validations and no answer format. Non-null text that is not well-formed XML makes
        /// XDocument.Parse throw here, at construction.
        /// </summary>
        internal MonitoringQuestionValidationFactory(string xmlDefinition)
        {
            if (xmlDefinition != null)
            {
                _document = XDocument.Parse(xmlDefinition);
            }
        }

        /// <summary>
        /// These are the element and attribute names the parser looks for. They are passed as plain
        /// strings to Descendants and Attribute, so they match only names in no namespace, by
        /// exact, case-sensitive comparison.
        /// </summary>
        private const string XmlMonitoringValidations = "MonitoringValidations";

        private const string XmlWarningNode = "Warning";
        private const string XmlWarningsNode = "Warnings";

        private const string XmlErrorNode = "Error";
        private const string XmlErrorsNode = "Errors";

        private const string XmlAnswerConditionNode = "AnswerCondition";
        private const string XmlValidationMessageNode = "ValidationMessage";
        private const string XmlAdditionalConditionNode = "AdditionalCondition";
        private const string XmlAdditionalConditionsNode = "AdditionalConditions";

        private const string XmlValue2Name = "Value2";
        private const string XmlValue1Node = "Value1";
        private const string XmlOperatorNode = "Operator";
        private const string XmlColumnNameNode = "ColumnName";
        private const string XmlColumnNameToCompareIdNode = "ColumnNameToCompareId";
        private const string XmlColumnNameIdNode = "ColumnNameId";
        private const string XmlColumnNameToCompareNode = "ColumnNameToCompare";
        private const string XmlAnswerFormat = "AnswerFormat";
        private const string XmlGenInfoId = "GenInfoId";

        private readonly XDocument _document;
        /// <summary>
        /// Cache for the parsed definitions. Null means not parsed yet; once it is set, the same
        /// list instance is returned on every call.
        /// </summary>
        private List<MonitoringQuestionCustomValidationDefinition> _monitoringQuestionCustomValidationDefinitions;
        /// <summary>
        /// Cache for the answer format. Null means not read yet, while an empty string means it was
        /// read and found absent.
        /// </summary>
        private string _answerFormat;

        internal IEnumerable<MonitoringQuestionCustomValidationDefinition> ParseMonitoringQuestionCustomValidationDefinitions()
        {
            // Parsing runs only on the first call. Later calls return the cached list, even when
            // it is empty.
            if (_monitoringQuestionCustomValidationDefinitions == null)
            {
                _monitoringQuestionCustomValidationDefinitions = new List<MonitoringQuestionCustomValidationDefinition>();
                if (_document != null)
                {
                    // Descendants searches at any depth, so an Error counts wherever it sits under
                    // any Errors element. All errors are added before any warnings, so errors come
                    // first in the result list.
                    foreach (var validationElement in _document.Descendants(XmlErrorsNode)
                        .Descendants(XmlErrorNode))
                    {
                        _monitoringQuestionCustomValidationDefinitions.Add(ParseValidationElement(validationElement, ValidationResultType.Error));
                    }
                    // Warnings go through the same parser; only the severity passed in differs.
                    foreach (var validationElement in _document.Descendants(XmlWarningsNode)
                        .Descendants(XmlWarningNode))
                    {
                        _monitoringQuestionCustomValidationDefinitions.Add(ParseValidationElement(validationElement, ValidationResultType.Warning));
                    }
                }
            }
            return _monitoringQuestionCustomValidationDefinitions;
        }

        /// <summary>
        /// Reads the answer format once and caches it. With no document the result is an empty
        /// string, never null.
        /// </summary>
        internal string GetAnswerFormat()
        {
            if (_answerFormat == null)
            {
                // The cache is set to empty before searching, so a missing element or attribute is
                // cached as empty and the XML is not searched again.
                _answerFormat = string.Empty;
                if (_document != null)
                {
                    // Only the first MonitoringValidations element is consulted, and the format
                    // comes from its AnswerFormat attribute, not from a child element.
                    var monitoringValidationElement = _document.Descendants(XmlMonitoringValidations).FirstOrDefault();
                    if (monitoringValidationElement != null)
                    {
                        var answerFormatElement = monitoringValidationElement.Attribute(XmlAnswerFormat);
                        if (answerFormatElement != null)
                        {
                            _answerFormat = answerFormatElement.Value;
                        }
                    }
                }
            }
            return _answerFormat;
        }

        /// <summary>
        /// Builds one definition from an Error or Warning element: the first ValidationMessage
        /// text, then the partial validations, then the severity passed in by the caller.
        /// </summary>
        private MonitoringQuestionCustomValidationDefinition ParseValidationElement(XElement validationElement, ValidationResultType validationType)
        {
            var monitoringQuestionCustomValidationDefinition = new MonitoringQuestionCustomValidationDefinition();

            // First throws InvalidOperationException when the element has no ValidationMessage,
            // which aborts the whole parse. An empty message element gives an empty string.
            monitoringQuestionCustomValidationDefinition.ValidationText = validationElement
                .Descendants(XmlValidationMessageNode)
                .First()
                .Value;

            var partialValidations = new List<MonitoringQuestionPartialValidation>();

            // At most one answer condition is used. When present it is placed first in
            // PartialValidations, ahead of the additional conditions, which follow in document
            // order.
            var answerCondition = validationElement.Descendants(XmlAnswerConditionNode).FirstOrDefault();
            if (answerCondition != null)
            {
                partialValidations.Add(ParseAnswerCondition(answerCondition));
            }

            foreach (var additionalCondition in validationElement
                .Descendants(XmlAdditionalConditionsNode)
                .Descendants(XmlAdditionalConditionNode))
            {
                partialValidations.Add(ParseAdditionalCondition(additionalCondition));
            }

            monitoringQuestionCustomValidationDefinition.PartialValidations = partialValidations;
            monitoringQuestionCustomValidationDefinition.Type = validationType;

            return monitoringQuestionCustomValidationDefinition;
        }

        /// <summary>
        /// Parses an additional condition. ColumnName, Operator, Value1 and Value2 must all be
        /// present, while GenInfoId is optional. No compare column or question ids are read here,
        /// so those keep their defaults.
        /// </summary>
        private MonitoringQuestionPartialValidation ParseAdditionalCondition(XElement additionalCondition)
        {
            // If the ColumnName text is not a recognised name, the transform returns null and
            // .Value throws InvalidOperationException. An unrecognised Operator instead becomes
            // Equals without any error.
            var monitoringQuestionPartialValidation = new MonitoringQuestionPartialValidation
            {
                Column = TransformColumnStringToColumnEnum(additionalCondition.Descendants(XmlColumnNameNode).First().Value).Value,
                Comparator = TransformComparatorStringToComparatorEnum(additionalCondition.Descendants(XmlOperatorNode).First().Value),
            };

            // Blank or whitespace-only values become null, and other values are kept untrimmed.
            // For example, "  " gives null, while " 5 " stays " 5 ". The element is looked up
            // twice: once to test it and once to read it.
            monitoringQuestionPartialValidation.Value1 = string.IsNullOrWhiteSpace(additionalCondition.Descendants(XmlValue1Node).First().Value)
                ? null
                : additionalCondition.Descendants(XmlValue1Node).First().Value;

            monitoringQuestionPartialValidation.Value2 = string.IsNullOrWhiteSpace(additionalCondition.Descendants(XmlValue2Name).First().Value)
                ? null
                : additionalCondition.Descendants(XmlValue2Name).First().Value;

            // GenInfoId may be missing entirely. A missing element and a blank one both give null.
            var genInfoIdField = additionalCondition.Descendants(XmlGenInfoId).FirstOrDefault();
            monitoringQuestionPartialValidation.GenInfoId = genInfoIdField == null || string.IsNullOrWhiteSpace(genInfoIdField.Value)
                ? null
                : genInfoIdField.Value;

            return monitoringQuestionPartialValidation;
        }

        /// <summary>
        /// Parses the answer condition. It requires the ColumnName, ColumnNameToCompare, Operator,
        /// Value1, Value2, ColumnNameId and ColumnNameToCompareId elements; if any one is missing,
        /// First throws.
        /// </summary>
        private MonitoringQuestionPartialValidation ParseAnswerCondition(XElement answerCondition)
        {
            var monitoringQuestionPartialValidation = new MonitoringQuestionPartialValidation();

            monitoringQuestionPartialValidation.Column = TransformColumnStringToColumnEnum(answerCondition.Descendants(XmlColumnNameNode).First().Value).Value;

            // Unlike Column, an unrecognised or empty compare column is tolerated and gives a null
            // ColumnToCompare. When the name is recognised, the lookup and the mapping both run
            // twice.
            monitoringQuestionPartialValidation.ColumnToCompare = TransformColumnStringToColumnEnum(answerCondition.Descendants(XmlColumnNameToCompareNode).First().Value) == null
                    ? (MonitoringQuestionValidationColumn?)null
                    : TransformColumnStringToColumnEnum(answerCondition.Descendants(XmlColumnNameToCompareNode).First().Value).Value;

            monitoringQuestionPartialValidation.Comparator = TransformComparatorStringToComparatorEnum(answerCondition.Descendants(XmlOperatorNode).First().Value);

            monitoringQuestionPartialValidation.Value1 = string.IsNullOrWhiteSpace(answerCondition.Descendants(XmlValue1Node).First().Value)
                ? null
                : answerCondition.Descendants(XmlValue1Node).First().Value;

            monitoringQuestionPartialValidation.Value2 = string.IsNullOrWhiteSpace(answerCondition.Descendants(XmlValue2Name).First().Value)
                ? null
                : answerCondition.Descendants(XmlValue2Name).First().Value;

            // Blank ids become null, and any other text goes through int.Parse. So "12" gives 12,
            // while "abc" throws FormatException and aborts parsing of the whole definition set.
            monitoringQuestionPartialValidation.QuestionInternalId = string.IsNullOrWhiteSpace(answerCondition.Descendants(XmlColumnNameIdNode).First().Value)
                ? (int?)null
                : int.Parse(answerCondition.Descendants(XmlColumnNameIdNode).First().Value);

            monitoringQuestionPartialValidation.QuestionComparedToInternalId = string.IsNullOrWhiteSpace(answerCondition.Descendants(XmlColumnNameToCompareIdNode).First().Value)
                ? (int?)null
                : int.Parse(answerCondition.Descendants(XmlColumnNameToCompareIdNode).First().Value);

            return monitoringQuestionPartialValidation;
        }

        /// <summary>
        /// Maps a column name from the XML to the column enum by exact, case-sensitive match. Any
        /// other text, such as "answer" or "Product.price", returns null, and each caller decides
        /// whether that is an error.
        /// </summary>
        private MonitoringQuestionValidationColumn? TransformColumnStringToColumnEnum(string column)
        {
            MonitoringQuestionValidationColumn? monitoringQuestionValidationColumn = null;
            switch (column)
            {
                case "Answer":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.Answer;
                    break;

                case "LastAnswer":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.LastAnswer;
                    break;

                case "Product.Price":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductPrice;
                    break;

                case "Product.Price2":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductPrice2;
                    break;

                case "Product.ID":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductID;
                    break;

                case "Product.ShortProductName":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductShortProductName;
                    break;

                case "Product.Category":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductCategory;
                    break;

                case "Product.Fractional":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductFractional;
                    break;

                case "Product.OutOfStock":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductOutOfStock;
                    break;

                case "Product.Pos":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductPOS;
                    break;

                case "Product.Highlighted":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductHighlighted;
                    break;

                case "Product.Promo":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductPromo;
                    break;

                case "Product.Service":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductService;
                    break;

                case "Product.Transfer":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductDiscounted;
                    break;

                case "Product.Competitive":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductCompetitive;
                    break;

                case "Product.Virtual":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ProductVirtual;
                    break;

                case "Listing.IsListed":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ListingIsListed;
                    break;

                case "Listing.SuggestedPrice":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ListingSuggestedPrice;
                    break;

                case "Listing.MinPrice":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ListingMinPrice;
                    break;

                case "Listing.MaxPrice":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ListingMaxPrice;
                    break;

                case "Listing.MustList":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.ListingMustList;
                    break;

                case "Mml.IsInMml":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.MmlIsInMml;
                    break;

                case "Campaign.IsInCampaign":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.CampaignIsInCampaign;
                    break;

                case "Campaign.Price":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.CampaignPrice;
                    break;

                case "GenInfo.Product":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.GenInfoProduct;
                    break;

                case "GenInfo.ProductAtCustomer":
                    monitoringQuestionValidationColumn = MonitoringQuestionValidationColumn.GenInfoProductAtCustomer;
                    break;
            }
            return monitoringQuestionValidationColumn;
        }

        /// <summary>
        /// Maps operator text to the comparator enum by exact match. Unknown or empty text falls
        /// back to Equals, because the variable starts with that value. So "equals" in lower case
        /// produces an equality check rather than an error.
        /// </summary>
        private MonitoringQuestionValidationComparator TransformComparatorStringToComparatorEnum(string comparator)
        {
            MonitoringQuestionValidationComparator mqvc = MonitoringQuestionValidationComparator.Equals;
            switch (comparator)
            {
                case "Equals":
                    mqvc = MonitoringQuestionValidationComparator.Equals;
                    break;

                case "NotEquals":
                    mqvc = MonitoringQuestionValidationComparator.NotEquals;
                    break;

                case "Contains":
                    mqvc = MonitoringQuestionValidationComparator.Contains;
                    break;

                case "GreaterThan":
                    mqvc = MonitoringQuestionValidationComparator.GreaterThan;
                    break;

                case "GreaterThanOrEqual":
                    mqvc = MonitoringQuestionValidationComparator.GreaterThanOrEqual;
                    break;

                case "LessThan":
                    mqvc = MonitoringQuestionValidationComparator.LessThan;
                    break;

                case "LessThanOrEqual":
                    mqvc = MonitoringQuestionValidationComparator.LessThanOrEqual;
                    break;

                case "Between":
                    mqvc = MonitoringQuestionValidationComparator.Between;
                    break;

                case "Empty":
                    mqvc = MonitoringQuestionValidationComparator.Empty;
                    break;

                case "NotEmpty":
                    mqvc = MonitoringQuestionValidationComparator.NotEmpty;
                    break;
            }
            return mqvc;
        }
    }
}
