/*
 * Builds a readable validation message for a monitoring question answered on one product, in the
 * form "answer, comparator, values". The constructor keeps the question, the product, the
 * customer, the campaign and the sales team, and maps the base result's failure identification to
 * a built-in message type. CreateValidationMessageAsync takes the first failed partial validation
 * on the Answer column and joins three localized parts. The parts are the answer label, the
 * comparator word, and a value text from one of two paths: a compared column, or the fixed values
 * typed by the question's data type. Product, listing, ST and campaign data are read inside
 * CustomTaskScheduler.Schedule, and each result is captured by a closure and read after the await.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading.Tasks;
	using Core.AyncSupport;
	using Infrastructure;
	using PartialValidation;
	using BusinessLayer.Campaigns;
	using BusinessLayer.Customers;
	using BusinessLayer.Monitorings;
	using BusinessLayer.Products;
	using BusinessLayer.SalesTeams;

	/// <summary>
	/// Adds product-level context to the base validation result so that compared columns, such as
	/// product price, listing data or campaign price, can be shown as concrete values in the
	/// message.
	/// </summary>
	public class MonitoringQuestionProductValidationResult : MonitoringQuestionValidationResult
	{
		#region Private members

		/// <summary>
		/// Context for value lookups, fixed at construction; _campaign may be null, and campaign
		/// columns then count as "not in campaign" or price 0.
		/// </summary>
		private readonly MonitoringQuestion _monitoringQuestion;
		private readonly BusinessLayer.Monitorings.EditableMonitoringProduct _editableMonitoringProduct;
		private readonly Customer _customer;
		private readonly Campaign _campaign;
		private readonly SalesTeam _salesTeam;

		#endregion

		#region Constructors

		/// <summary>
		/// Maps four failure identifications to the same-named ValidationMessageType; any other
		/// identification leaves BuiltInValidationMessageType null, so no built-in message type
		/// applies.
		/// </summary>
		internal MonitoringQuestionProductValidationResult(BusinessLayer.Monitorings.MonitoringQuestionValidationResult monitoringQuestionValidationResult, MonitoringQuestion monitoringQuestion, BusinessLayer.Monitorings.EditableMonitoringProduct editableMonitoringProduct, Customer customer, Campaign campaign, SalesTeam salesTeam)
			: base(monitoringQuestionValidationResult)
		{
			_monitoringQuestion = monitoringQuestion;
			_editableMonitoringProduct = editableMonitoringProduct;
			_customer = customer;
			_campaign = campaign;
			_salesTeam = salesTeam;

			switch (monitoringQuestionValidationResult.Identification)
			{
				case MonitoringQuestionValidationFailure.NumericAnswerNotValidNumbeOfDigits:
					BuiltInValidationMessageType = ValidationMessageType.NumericAnswerNotValidNumbeOfDigits;
					break;

				case MonitoringQuestionValidationFailure.NumericAnswerNotValidDecimalPlaces:
					BuiltInValidationMessageType = ValidationMessageType.NumericAnswerNotValidDecimalPlaces;
					break;

				case MonitoringQuestionValidationFailure.NumericAnswerNotValidRange:
					BuiltInValidationMessageType = ValidationMessageType.NumericAnswerNotValidRange;
					break;

				case MonitoringQuestionValidationFailure.MandatoryQuestionNotAnswered:
					BuiltInValidationMessageType = ValidationMessageType.MandatoryQuestionNotAnswered;
					break;
			}
		}

		#endregion

		#region Interface implementations

		/// <summary>
		/// Getter-only auto property, so it can be assigned only in the constructor and stays fixed
		/// for the object's lifetime.
		/// </summary>
		public override ValidationMessageType? BuiltInValidationMessageType { get; }

		/// <summary>
		/// Returns null when no failed partial validation targets the Answer column; otherwise the
		/// three parts are joined with single spaces.
		/// </summary>
		public override async Task<string> CreateValidationMessageAsync(PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter)
		{
			string resultMessage = null;

			// Only the first matching partial validation is used; further failures on the Answer
			// column do not appear in the message.
			MonitoringQuestionPartialValidation questionOnlyPartialValidation = _monitoringQuestionValidationResult.FailedPartialValidations.FirstOrDefault(validation => validation.Column == MonitoringQuestionValidationColumn.Answer);

			if (questionOnlyPartialValidation != null)
			{
				string comparatorString = ComparatorToString(questionOnlyPartialValidation.Comparator, partialValidationStrings);

				// For Empty and NotEmpty this is null, and string interpolation renders null as an
				// empty string, so the message ends with the comparator word plus a trailing
				// space.
				string afterComparatorString = await CreateStringAfterComparator(questionOnlyPartialValidation, partialValidationStrings, valueFormatter);

				resultMessage = $"{partialValidationStrings.AnswerString.Value} {comparatorString} {afterComparatorString}";
			}

			return resultMessage;
		}

		#endregion

		#region Private helper methods

		/// <summary>
		/// Maps each comparator to its localized word; a comparator with no branch yields null,
		/// which shows as an empty gap in the message.
		/// </summary>
		private string ComparatorToString(MonitoringQuestionValidationComparator comparator, PartialValidationStrings partialValidationStrings)
		{
			string result = null;

			if (comparator == MonitoringQuestionValidationComparator.Between)
			{
				result = partialValidationStrings.BetweenString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.Contains)
			{
				result = partialValidationStrings.ContainsString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.Equals)
			{
				result = partialValidationStrings.EqualsString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.GreaterThan)
			{
				result = partialValidationStrings.GreaterThanString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.GreaterThanOrEqual)
			{
				result = partialValidationStrings.GreaterThanOrEqualString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.LessThan)
			{
				result = partialValidationStrings.LessThanString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.LessThanOrEqual)
			{
				result = partialValidationStrings.LessThanOrEqualString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.NotEquals)
			{
				result = partialValidationStrings.NotEqualsString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.Empty)
			{
				result = partialValidationStrings.EmptyString.Value;
			}
			else if (comparator == MonitoringQuestionValidationComparator.NotEmpty)
			{
				result = partialValidationStrings.NotEmptyString.Value;
			}

			return result;
		}

		/// <summary>
		/// Empty and NotEmpty take no operand, so the result stays null for them. Otherwise a set
		/// ColumnToCompare means the message shows a value derived from that column, and a null one
		/// means the raw Value1/Value2 are shown.
		/// </summary>
		private async Task<string> CreateStringAfterComparator(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter)
		{
			string result = null;

			if (partialValidation.Comparator != MonitoringQuestionValidationComparator.Empty && partialValidation.Comparator != MonitoringQuestionValidationComparator.NotEmpty)
			{
				if (partialValidation.ColumnToCompare != null)
				{
					result = await ProcessColumnWithCompareValueAsync(partialValidation, partialValidationStrings, valueFormatter);
				}
				else
				{
					result = await ProcessEmptyColumnToCompareAsync(partialValidation, partialValidationStrings, valueFormatter);
				}
			}

			return result;
		}

		/// <summary>
		/// Dispatches on ColumnToCompare. An unhandled column returns null. Numeric columns are
		/// scaled by Value1, and by Value2 for Between, through the DecimalToString overload that
		/// takes a column value.
		/// </summary>
		private async Task<string> ProcessColumnWithCompareValueAsync(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter)
		{
			string result = null;
			// Computed once here and passed down so the listing and campaign helpers format either
			// one value or a "x and y" range.
			bool isBetween = partialValidation.Comparator == MonitoringQuestionValidationComparator.Between;

			ProductSTData productSTData = null;
			// ST data for the sales team is loaded before the branch runs on every call, but only
			// the Highlighted and Promo columns read it.
			await CustomTaskScheduler.Schedule(() =>
			{
				productSTData = _editableMonitoringProduct.GetSTData(_salesTeam);
			});

			if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.Answer)
			{
				result = await ProcessAnswerColumnToCompareAsync(partialValidation, partialValidationStrings, valueFormatter);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.LastAnswer)
			{
				result = await ProcessLastAnswerColumnToCompare(partialValidation, partialValidationStrings, valueFormatter);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductPrice)
			{
				// Example: Price 10, Between, Value1 "2", Value2 "3" gives "20 and 30", with the
				// and-word taken from AndString and each number passed through the formatter.
				result = DecimalToString(isBetween, _editableMonitoringProduct.Price, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductPrice2)
			{
				result = DecimalToString(isBetween, _editableMonitoringProduct.Price2, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductID)
			{
				// Identifier and name are shown as they are; Value1 and Value2 are ignored for
				// these columns.
				result = _editableMonitoringProduct.Id;
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductShortProductName)
			{
				result = _editableMonitoringProduct.Name;
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductFractional)
			{
				result = LogicalToString(_editableMonitoringProduct.IsWithFractionalQuantity, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductOutOfStock)
			{
				result = LogicalToString(_editableMonitoringProduct.IsOutOfStock, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductPOS)
			{
				result = LogicalToString(_editableMonitoringProduct.IsPosMaterial, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductHighlighted)
			{
				// These two flags come from the sales-team-specific data loaded above, not from
				// the product itself.
				result = LogicalToString(productSTData.IsHighlighted, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductPromo)
			{
				result = LogicalToString(productSTData.IsPromo, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductService)
			{
				result = LogicalToString(_editableMonitoringProduct.IsService, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductDiscounted)
			{
				result = LogicalToString(_editableMonitoringProduct.IsDiscontinued, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductCompetitive)
			{
				result = LogicalToString(_editableMonitoringProduct.IsCompetetive, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ProductVirtual)
			{
				result = LogicalToString(_editableMonitoringProduct.IsVirtual, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ListingIsListed)
			{
				// The listing, MML and campaign columns need customer, sales team or campaign
				// lookups, so each is delegated to its own awaited helper.
				result = await ProcessListingIsListedColumnToCompare(partialValidationStrings);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ListingSuggestedPrice)
			{
				result = await ProcessListingSuggestedPriceColumnToCompare(partialValidation, partialValidationStrings, valueFormatter, isBetween);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ListingMinPrice)
			{
				result = await ProcessListingMinPriceColumnToCompare(partialValidation, partialValidationStrings, valueFormatter, isBetween);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ListingMaxPrice)
			{
				result = await ProcessListingMaxPriceColumnToCompare(partialValidation, partialValidationStrings, valueFormatter, isBetween);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.ListingMustList)
			{
				result = await ProcessListingMustListColumnToCompare(partialValidationStrings);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.MmlIsInMml)
			{
				result = await ProcessMmlIsInMmlColumnToCompare(partialValidationStrings);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.CampaignIsInCampaign)
			{
				result = await ProcessCampaignIsInCampaignColumnToCompare(partialValidationStrings);
			}
			else if (partialValidation.ColumnToCompare == MonitoringQuestionValidationColumn.CampaignPrice)
			{
				result = await ProcessCampaignPriceColumnToCompare(partialValidation, partialValidationStrings, valueFormatter, isBetween);
			}

			return result;
		}

		/// <summary>
		/// With no column to compare, Value1 (and Value2 for Between) are parsed according to the
		/// question's data type and formatted. Parse failures in the strict helpers throw
		/// MonitoringPartialValidationException, as do data types without a branch.
		/// </summary>
		private async Task<string> ProcessEmptyColumnToCompareAsync(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter)
		{
			string result = null;
			bool isBetween = partialValidation.Comparator == MonitoringQuestionValidationComparator.Between;

			if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Date)
			{
				result = DateToString(isBetween, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Decimal)
			{
				result = DecimalToString(isBetween, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Integer)
			{
				result = IntegerToString(isBetween, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString);
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Logical)
			{
				// Logical-style types accept "true"/"false" in any case, or "0"/"1"; anything else
				// throws.
				result = LogicalToString(partialValidation.Value1, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.OneFromMany)
			{
				// The cast relies on a OneFromMany data type always belonging to a
				// OneFromManyMonitoringQuestion, and it throws InvalidCastException otherwise.
				var oneFromManyMonitoringQuestion = (OneFromManyMonitoringQuestion)_monitoringQuestion;
				// The option lookup, which reads QuestionOptions, runs inside the scheduled work;
				// the result is null when no option's internal id matches Value1.
				await CustomTaskScheduler.Schedule(() => result = OneFromManyToString(partialValidation.Value1, oneFromManyMonitoringQuestion.QuestionOptions));
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Text)
			{
				// Text is shown verbatim with no parsing, and Value2 is ignored even for Between.
				result = partialValidation.Value1;
			}
#pragma warning disable 612, 618
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Facings)
			{
				result = IntegerToString(isBetween, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString);
			}
#pragma warning restore 612, 618
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.OutOfStock)
			{
				result = LogicalToString(partialValidation.Value1, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Distribution)
			{
				result = LogicalToString(partialValidation.Value1, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Price)
			{
				result = LogicalToString(partialValidation.Value1, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
			}
			else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.LinearSpace)
			{
				result = DecimalToString(isBetween, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
			}
			else
			{
				throw new MonitoringPartialValidationException($"Not supported question type: {_monitoringQuestion.DataType}");
			}

			return result;
		}

		/// <summary>
		/// Reads the product's current answer for this question, cast to the typed question class
		/// its data type implies, and formats it. For numeric types it uses the column-scaling
		/// overloads, so Value1 and Value2 act as multipliers that default to 1.
		/// </summary>
		private async Task<string> ProcessAnswerColumnToCompareAsync(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter)
		{
			string result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				bool isBetween = partialValidation.Comparator == MonitoringQuestionValidationComparator.Between;

				if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Date)
				{
					// Dates ignore the comparator and Value1/Value2 entirely; only the answer date
					// itself is formatted.
					result = DateToString(_editableMonitoringProduct.GetAnswer((DateMonitoringQuestion)_monitoringQuestion).Value, valueFormatter);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Decimal)
				{
					decimal columnToCompareValue = _editableMonitoringProduct.GetAnswer((DecimalMonitoringQuestion)_monitoringQuestion).Value;

					result = DecimalToString(isBetween, columnToCompareValue, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Integer)
				{
					// Example: answer 4, Value1 "3", not Between gives "12"; with Between and
					// Value2 unparsable the second part uses factor 1, giving "12 and 4".
					int columnToCompareValue = _editableMonitoringProduct.GetAnswer((IntegerMonitoringQuestion)_monitoringQuestion).Value;

					result = IntegerToString(isBetween, columnToCompareValue, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Logical)
				{
					bool columnToCompareValue = _editableMonitoringProduct.GetAnswer((LogicalMonitoringQuestion)_monitoringQuestion).Value;

					result = LogicalToString(columnToCompareValue, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.OneFromMany)
				{
					result = OneFromManyToString(_editableMonitoringProduct.GetAnswer((OneFromManyMonitoringQuestion)_monitoringQuestion));
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Text)
				{
					result = _editableMonitoringProduct.GetAnswer((TextMonitoringQuestion)_monitoringQuestion);
				}
				else
				{
					// Only six data types are supported here, while the fixed-value path also
					// handles Facings, OutOfStock, Distribution, Price and LinearSpace. A
					// comparison against the Answer column for those types ends here with an
					// exception.
					throw new MonitoringPartialValidationException($"Not supported question type: {_monitoringQuestion.DataType}");
				}
			});

			return result;
		}

		/// <summary>
		/// Same dispatch and formatting as the Answer path, but it reads GetLastAnswer instead of
		/// GetAnswer for each typed question.
		/// </summary>
		private async Task<string> ProcessLastAnswerColumnToCompare(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter)
		{
			string result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				bool isBetween = partialValidation.Comparator == MonitoringQuestionValidationComparator.Between;

				if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Date)
				{
					result = DateToString(_editableMonitoringProduct.GetLastAnswer((DateMonitoringQuestion)_monitoringQuestion).Value, valueFormatter);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Decimal)
				{
					decimal columnToCompareValue = _editableMonitoringProduct.GetLastAnswer((DecimalMonitoringQuestion)_monitoringQuestion).Value;

					result = DecimalToString(isBetween, columnToCompareValue, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Integer)
				{
					int columnToCompareValue = _editableMonitoringProduct.GetLastAnswer((IntegerMonitoringQuestion)_monitoringQuestion).Value;

					result = IntegerToString(isBetween, columnToCompareValue, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Logical)
				{
					bool columnToCompareValue = _editableMonitoringProduct.GetLastAnswer((LogicalMonitoringQuestion)_monitoringQuestion).Value;

					result = LogicalToString(columnToCompareValue, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.OneFromMany)
				{
					result = OneFromManyToString(_editableMonitoringProduct.GetLastAnswer((OneFromManyMonitoringQuestion)_monitoringQuestion));
				}
				else if (_monitoringQuestion.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.Text)
				{
					result = _editableMonitoringProduct.GetLastAnswer((TextMonitoringQuestion)_monitoringQuestion);
				}
				else
				{
					throw new MonitoringPartialValidationException($"Not supported question type: {_monitoringQuestion.DataType}");
				}
			});

			return result;
		}

		/// <summary>
		/// Checks listing at the customer for a single-element sales team array and renders the
		/// result with the true or false word.
		/// </summary>
		private async Task<string> ProcessListingIsListedColumnToCompare(PartialValidationStrings partialValidationStrings)
		{
			bool columnToCompareValue = false;

			await CustomTaskScheduler.Schedule(() => columnToCompareValue = _editableMonitoringProduct.CheckIfIsListedAtCustomer(_customer, new[] { _salesTeam }));

			return LogicalToString(columnToCompareValue, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
		}

		private async Task<string> ProcessListingSuggestedPriceColumnToCompare(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter, bool isBetween)
		{
			decimal columnToCompareValue = 0;

			// When no listing data exists, the ?. and ?? chain yields 0, so the message shows 0
			// scaled by the factors, which is always 0.
			await CustomTaskScheduler.Schedule(() => columnToCompareValue = _editableMonitoringProduct.GetListingData(_customer, new[] { _salesTeam })?.RecommendedPrice ?? 0);

			return DecimalToString(isBetween, columnToCompareValue, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
		}

		private async Task<string> ProcessListingMinPriceColumnToCompare(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter, bool isBetween)
		{
			decimal columnToCompareValue = 0;

			// Same pattern as the suggested price, using RecommendedPriceMin; a missing listing
			// becomes 0.
			await CustomTaskScheduler.Schedule(() => columnToCompareValue = _editableMonitoringProduct.GetListingData(_customer, new[] { _salesTeam })?.RecommendedPriceMin ?? 0);

			return DecimalToString(isBetween, columnToCompareValue, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
		}

		private async Task<string> ProcessListingMaxPriceColumnToCompare(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter, bool isBetween)
		{
			decimal columnToCompareValue = 0;
			// Same pattern, using RecommendedPriceMax; a missing listing becomes 0.
			await CustomTaskScheduler.Schedule(() => columnToCompareValue = _editableMonitoringProduct.GetListingData(_customer, new[] { _salesTeam })?.RecommendedPriceMax ?? 0);

			return DecimalToString(isBetween, columnToCompareValue, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
		}

		private async Task<string> ProcessListingMustListColumnToCompare(PartialValidationStrings partialValidationStrings)
		{
			bool columnToCompareValue = false;

			await CustomTaskScheduler.Schedule(() =>
			{
				// A missing listing is treated as not must-list, rendered with the false word.
				columnToCompareValue = _editableMonitoringProduct.GetListingData(_customer, new[] { _salesTeam })?.MustList ?? false;
			});

			return LogicalToString(columnToCompareValue, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
		}

		private async Task<string> ProcessMmlIsInMmlColumnToCompare(PartialValidationStrings partialValidationStrings)
		{
			bool columnToCompareValue = false;

			await CustomTaskScheduler.Schedule(() =>
			{
				// Membership in the customer's minimum must list is decided through the sales
				// team's ST data for this product, not through the listing data.
				ProductSTData productSTData = _editableMonitoringProduct.GetSTData(_salesTeam);
				columnToCompareValue = productSTData.CheckIfIsOnCustomerMinimumMustList(_customer);
			});

			return LogicalToString(columnToCompareValue, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
		}

		private async Task<string> ProcessCampaignIsInCampaignColumnToCompare(PartialValidationStrings partialValidationStrings)
		{
			// True exactly when GetCampaignProduct finds this product in some group of the
			// campaign; no campaign counts as false.
			bool columnToCompareValue = await GetCampaignProduct() != null;

			return LogicalToString(columnToCompareValue, partialValidationStrings.TrueString, partialValidationStrings.FalseString);
		}

		/// <summary>
		/// Falls back to price 0 when there is no campaign, when the product is not in it, or when
		/// it has no recommended price; that value is then scaled by Value1/Value2 like other
		/// numeric columns.
		/// </summary>
		private async Task<string> ProcessCampaignPriceColumnToCompare(MonitoringQuestionPartialValidation partialValidation, PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter, bool isBetween)
		{
			decimal campaignPrice = 0;
			CampaignProduct campaignProduct = await GetCampaignProduct();
			if (campaignProduct != null)
			{
				if (campaignProduct.RecommendedPrice != null)
				{
					campaignPrice = campaignProduct.RecommendedPrice.Value;
				}
			}

			return DecimalToString(isBetween, campaignPrice, partialValidation.Value1, partialValidation.Value2, partialValidationStrings.AndString, valueFormatter);
		}

		#region Value conversion

		/// <summary>
		/// Strict formatting of fixed integer values: Value1 must parse, and Value2 must parse only
		/// when the comparator is Between. The result is plain int.ToString output without the
		/// value formatter.
		/// </summary>
		private string IntegerToString(bool isBetween, string value1, string value2, PartialValidationAndString andString)
		{
			if (!int.TryParse(value1, out var valueToCompareNumber))
			{
				throw new MonitoringPartialValidationException($"{value1} is not valid integer value");
			}

			string result = valueToCompareNumber.ToString();

			if (isBetween)
			{
				if (!int.TryParse(value2, out var valueToCompareNumber2))
				{
					throw new MonitoringPartialValidationException($"{value2} is not valid integer value");
				}

				result += $" {andString.Value} {valueToCompareNumber2}";
			}

			return result;
		}

		/// <summary>
		/// Scales a column value instead of formatting fixed values. Each unparsable factor
		/// silently becomes 1, so Value1 null with column 7 yields "7". No overflow check is
		/// applied to the multiplication, so very large products follow the default unchecked
		/// integer arithmetic.
		/// </summary>
		private string IntegerToString(bool isBetween, int columnToCompareValue, string value1, string value2, PartialValidationAndString andString)
		{
			if (!int.TryParse(value1, out var valueToCompareNumber))
			{
				valueToCompareNumber = 1;
			}

			if (!int.TryParse(value2, out var valueToCompareNumber2))
			{
				valueToCompareNumber2 = 1;
			}

			string result = (columnToCompareValue * valueToCompareNumber).ToString();

			if (isBetween)
			{
				result += $" {andString.Value} {columnToCompareValue * valueToCompareNumber2}";
			}

			return result;
		}

		/// <summary>
		/// Parses with the invariant culture and NumberStyles.Any, so a period is the decimal
		/// separator regardless of the device culture; the formatter then applies its own display
		/// formatting.
		/// </summary>
		private string DecimalToString(bool isBetween, string value1, string value2, PartialValidationAndString andString, IValueFormatter valueFormatter)
		{
			if (!decimal.TryParse(value1, NumberStyles.Any, CultureInfo.InvariantCulture, out var valueToCompareNumber))
			{
				throw new MonitoringPartialValidationException($"{value1} is not valid decimal value");
			}

			string result = valueFormatter.Format(valueToCompareNumber);

			if (isBetween)
			{
				if (!decimal.TryParse(value2, NumberStyles.Any, CultureInfo.InvariantCulture, out var valueToCompareNumber2))
				{
					throw new MonitoringPartialValidationException($"{value2} is not valid decimal value");
				}

				result += $" {andString.Value} {valueFormatter.Format(valueToCompareNumber2)}";
			}

			return result;
		}

		/// <summary>
		/// Decimal counterpart of the scaling overload: unparsable factors become 1. Example:
		/// column 2.5, Value1 "4" gives Format(10), plus " and " and Format(2.5 * factor2) for
		/// Between.
		/// </summary>
		private string DecimalToString(bool isBetween, decimal columnToCompareValue, string value1, string value2, PartialValidationAndString andString, IValueFormatter valueFormatter)
		{
			if (!decimal.TryParse(value1, NumberStyles.Any, CultureInfo.InvariantCulture, out var valueToCompareNumber))
			{
				valueToCompareNumber = 1;
			}

			if (!decimal.TryParse(value2, NumberStyles.Any, CultureInfo.InvariantCulture, out var valueToCompareNumber2))
			{
				valueToCompareNumber2 = 1;
			}

			string result = valueFormatter.Format(columnToCompareValue * valueToCompareNumber);

			if (isBetween)
			{
				result += $" {andString.Value} {valueFormatter.Format(columnToCompareValue * valueToCompareNumber2)}";
			}

			return result;
		}

		/// <summary>
		/// Fixed dates must be exactly eight digits in year-month-day order with no separators; any
		/// other shape throws before formatting.
		/// </summary>
		private string DateToString(bool isBetween, string value1, string value2, PartialValidationAndString andString, IValueFormatter valueFormatter)
		{
			if (!System.DateTime.TryParseExact(value1, "yyyyMMdd", null, DateTimeStyles.None, out var valueToCompareDate))
			{
				throw new MonitoringPartialValidationException($"{value1} is not valid date value");
			}

			string result = valueFormatter.Format(valueToCompareDate);

			if (isBetween)
			{
				if (!System.DateTime.TryParseExact(value2, "yyyyMMdd", null, DateTimeStyles.None, out var valueToCompareDate2))
				{
					throw new MonitoringPartialValidationException($"{value2} is not valid date value");
				}

				result += $" {andString.Value} {valueFormatter.Format(valueToCompareDate2)}";
			}

			return result;
		}

		private string DateToString(System.DateTime columnToCompareValue, IValueFormatter valueFormatter)
		{
			return valueFormatter.Format(columnToCompareValue);
		}

		/// <summary>
		/// bool.TryParse accepts "true"/"false" case-insensitively; "0" and "1" are then accepted
		/// as false and true, and every other value, including null, throws.
		/// </summary>
		private string LogicalToString(string value1, PartialValidationTrueString trueString, PartialValidationFalseString falseString)
		{
			if (!bool.TryParse(value1, out var valueToCompareBool))
			{
				if (value1 == "0" || value1 == "1")
				{
					valueToCompareBool = value1 == "1";
				}
				else
				{
					throw new MonitoringPartialValidationException($"{value1} is not valid bool value");
				}
			}

			string result;

			if (valueToCompareBool)
			{
				result = trueString.Value;
			}
			else
			{
				result = falseString.Value;
			}

			return result;
		}

		private string LogicalToString(bool columnToCompareValue, PartialValidationTrueString trueString, PartialValidationFalseString falseString)
		{
			string result;
			if (columnToCompareValue)
			{
				result = trueString.Value;
			}
			else
			{
				result = falseString.Value;
			}

			return result;
		}

		/// <summary>
		/// The parse result is ignored, so an unparsable Value1 leaves 0 and matches an option
		/// whose internal id is 0, if any. The first matching option wins; no match returns null.
		/// </summary>
		private string OneFromManyToString(string value1, IEnumerable<OneFromManyMonitoringQuestionOption> options)
		{
			string result = null;

			int.TryParse(value1, out var valueToCompareInt);

			foreach (OneFromManyMonitoringQuestionOption option in options)
			{
				if (option.MonitoringQuestionOptionInternalId == valueToCompareInt)
				{
					result = option.Value;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the option's display value; a null option throws NullReferenceException.
		/// </summary>
		private string OneFromManyToString(OneFromManyMonitoringQuestionOption columnToCompareValue)
		{
			return columnToCompareValue.Value;
		}

		#endregion

		/// <summary>
		/// Searches the campaign's product groups in order, loading each collection before
		/// enumerating it, and stops at the first group that contains this product's internal id.
		/// The whole search runs inside the scheduled work and returns null when _campaign is null
		/// or nothing matches.
		/// </summary>
		private async Task<CampaignProduct> GetCampaignProduct()
		{
			CampaignProduct result = null;

			if (_campaign != null)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					CampaignProductGroupCollection campaignProductGroups = _campaign.CampaignProductGroups;
					// The groups are loaded before the foreach enumerates them, and each group's
					// products are loaded before GetCampaignProduct searches them.
					campaignProductGroups.LoadItems();

					foreach (CampaignProductGroup campaignProductGroup in campaignProductGroups)
					{
						CampaignProductCollection campaignProducts = campaignProductGroup.CampaignProducts;
						campaignProducts.LoadItems();
						result = campaignProducts.GetCampaignProduct(_editableMonitoringProduct.ProductInternalId);

						if (result != null)
						{
							break;
						}
					}
				});
			}
			return result;
		}
		#endregion
	}
}
