/*
 * Read-only view of an integer-typed location question that forwards the answer and a scanner flag
 * from the business-layer object.
 */
using System;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
	public class NumericLocationQuestion : LocationQuestion
	{
		private readonly Ixritec.BusinessLayer.Locations.NumericLocationQuestion _numericLocationQuestion;

		internal NumericLocationQuestion(Ixritec.BusinessLayer.Locations.NumericLocationQuestion numericLocationQuestion)
			: base(numericLocationQuestion)
		{
			_numericLocationQuestion = numericLocationQuestion;
		}

		/// <summary>
		/// Declares the largest answer accepted, which lies within Int32 range.
		/// </summary>
		[MaxAllowedPropertyValue(999999999)]
		public Int32? Answer { get { return _numericLocationQuestion.Answer; } }

		/// <summary>
		/// Null means unanswered; zero counts as answered.
		/// </summary>
		public override bool HasAnswer { get { return Answer.HasValue; } }

		public Boolean AnswerByScanner { get { return _numericLocationQuestion.AnswerByScanner; } }
	}
}
