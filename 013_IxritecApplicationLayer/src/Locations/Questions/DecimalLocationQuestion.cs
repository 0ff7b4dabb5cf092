/*
 * Read-only view of a decimal-typed location question that forwards its answer from the
 * business-layer object.
 */
using System;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
	public class DecimalLocationQuestion : LocationQuestion
	{
		private readonly Ixritec.BusinessLayer.Locations.DecimalLocationQuestion _decimalLocationQuestion;

		internal DecimalLocationQuestion(Ixritec.BusinessLayer.Locations.DecimalLocationQuestion decimalLocationQuestion)
			: base(decimalLocationQuestion)
		{
			_decimalLocationQuestion = decimalLocationQuestion;
		}

		/// <summary>
		/// Declares the largest value accepted for this answer.
		/// </summary>
		[MaxAllowedPropertyValue(9999999999.9999)]
		public Decimal? Answer { get { return _decimalLocationQuestion.Answer; } }

		/// <summary>
		/// A null answer means unanswered; zero counts as answered.
		/// </summary>
		public override bool HasAnswer { get { return Answer.HasValue; } }
	}
}
