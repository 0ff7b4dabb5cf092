/*
 * Abstract application-layer base for location questions that forwards the common fields from a
 * business-layer question and leaves HasAnswer to each subtype. Its two factory methods choose the
 * matching wrapper from the business-layer question's Type. CreateQuestion returns read-only
 * wrappers. CreateEditableQuestion returns editable ones and passes the product only to the
 * decimal and numeric kinds, which use it for package conversion. Any other type raises an
 * exception.
 */
using System;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
	public abstract class LocationQuestion
	{
		private readonly Ixritec.BusinessLayer.Locations.LocationQuestion _locationQuestion;

		internal LocationQuestion(Ixritec.BusinessLayer.Locations.LocationQuestion locationQuestion)
		{
			_locationQuestion = locationQuestion;
		}

		/// <summary>
		/// Casts between two enums by underlying value, so both must keep the same numbering.
		/// </summary>
		public LocationQuestionType Type { get { return (LocationQuestionType)_locationQuestion.Type; } }

		public String QuestionText { get { return _locationQuestion.QuestionText; } }

		public Boolean IsMandatory { get { return _locationQuestion.IsMandatory; } }

		public Boolean IsReadOnly { get { return _locationQuestion.IsReadOnly; } }
		
		public String TextField { get { return _locationQuestion.TextField; } }
		
		public Int32? IntegerField { get { return _locationQuestion.IntegerField; } }
		
		public Decimal? DecimalField { get { return _locationQuestion.DecimalField; } }

		/// <summary>
		/// Each subtype decides what counts as answered, for example a non-null Answer.
		/// </summary>
		public abstract Boolean HasAnswer { get; }

		internal static LocationQuestion CreateQuestion(Ixritec.BusinessLayer.Locations.LocationQuestion locationQuestion)
		{
			// The cast in each branch relies on Type agreeing with the runtime class; a mismatch
			// throws InvalidCastException.
			if (locationQuestion.Type == Ixritec.BusinessLayer.Locations.LocationQuestionType.Decimal)
			{
				return new Ixritec.ApplicationLayer.Locations.Questions.DecimalLocationQuestion(
					(Ixritec.BusinessLayer.Locations.DecimalLocationQuestion)locationQuestion);
			}
			else if (locationQuestion.Type == Ixritec.BusinessLayer.Locations.LocationQuestionType.Numeric)
			{
				return new Ixritec.ApplicationLayer.Locations.Questions.NumericLocationQuestion(
					(Ixritec.BusinessLayer.Locations.NumericLocationQuestion)locationQuestion);
			}
			else if (locationQuestion.Type == Ixritec.BusinessLayer.Locations.LocationQuestionType.OneFromMany)
			{
				return new Ixritec.ApplicationLayer.Locations.Questions.OneFromManyLocationQuestion(
					(Ixritec.BusinessLayer.Locations.OneFromManyLocationQuestion)locationQuestion);
			}
			else
			{
				// Raised for any Type value outside the three handled kinds.
				throw new Exception("Invalid location question desk type");
			}
		}

		internal static LocationQuestion CreateEditableQuestion(Ixritec.BusinessLayer.Locations.LocationQuestion locationQuestion, Ixritec.BusinessLayer.Products.Product product)
		{
			// Same dispatch as CreateQuestion, but the result is typed as the base class, so
			// callers must downcast to reach SetAnswer.
			if (locationQuestion.Type == Ixritec.BusinessLayer.Locations.LocationQuestionType.Decimal)
			{
				return new EditableDecimalLocationQuestion((Ixritec.BusinessLayer.Locations.DecimalLocationQuestion)locationQuestion, product);
			}
			else if (locationQuestion.Type == Ixritec.BusinessLayer.Locations.LocationQuestionType.Numeric)
			{
				return new EditableNumericLocationQuestion((Ixritec.BusinessLayer.Locations.NumericLocationQuestion)locationQuestion, product);
			}
			else if (locationQuestion.Type == Ixritec.BusinessLayer.Locations.LocationQuestionType.OneFromMany)
			{
				return new EditableOneFromManyLocationQuestion((Ixritec.BusinessLayer.Locations.OneFromManyLocationQuestion)locationQuestion);
			}
			else
			{
				throw new Exception("Invalid location question desk type");
			}
		}
	}
}
