/*
 * Editable one-from-many location question. The caller picks an option from GetAnswerOptionsAsync
 * and passes it to SetAnswer, which stores the underlying business-layer option on the wrapped
 * question.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
	public class EditableOneFromManyLocationQuestion : OneFromManyLocationQuestion
	{
		private readonly Ixritec.BusinessLayer.Locations.OneFromManyLocationQuestion _oneFromManyLocationQuestion;

		internal EditableOneFromManyLocationQuestion(Ixritec.BusinessLayer.Locations.OneFromManyLocationQuestion oneFromManyLocationQuestion)
			: base(oneFromManyLocationQuestion)
		{
			_oneFromManyLocationQuestion = oneFromManyLocationQuestion;
		}

		public void SetAnswer(OneFromManyLocationQuestionAnswerOption answerOption)
		{
			// Null clears the selection. Otherwise the wrapper is unwrapped so that the
			// business-layer question receives its own option type, not the application wrapper.
			if (answerOption == null)
				_oneFromManyLocationQuestion.Answer = null;
			else
				_oneFromManyLocationQuestion.Answer = answerOption.BlIOneFromManyLocationQuestionAnswerOption;
		}

		public async Task<CollectionPresenter<OneFromManyLocationQuestionAnswerOption>> GetAnswerOptionsAsync()
		{
			// Built fresh on every call; nothing is cached here.
			var options = new List<OneFromManyLocationQuestionAnswerOption>();

			await CustomTaskScheduler.Schedule(() =>
			{
				foreach (var answerOption in _oneFromManyLocationQuestion.AnswerOptions)
				{
					options.Add(new OneFromManyLocationQuestionAnswerOption(answerOption));
				}
			});

			return new CollectionPresenter<OneFromManyLocationQuestionAnswerOption>(options);
		}
	}
}
