/*
 * Read-only location product whose questions are wrapped by LocationQuestion.CreateQuestion, so it
 * yields read-only question types rather than editable ones.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations.Questions;

namespace Ixritec.ApplicationLayer.Locations
{
	public class ReadOnlyLocationProduct : LocationProduct
	{
		private readonly Ixritec.BusinessLayer.Locations.LocationProduct _readOnlyProduct;

		internal ReadOnlyLocationProduct(Ixritec.BusinessLayer.Locations.LocationProduct product)
			: base(product)
		{
			_readOnlyProduct = product;
		}

		public override bool IsReadOnly { get { return true; } }

		/// <summary>
		/// Not cached: each call reloads the questions and builds new wrappers. A question of an
		/// unhandled type makes CreateQuestion throw inside the scheduled work.
		/// </summary>
		public override async Task<CollectionPresenter<LocationQuestion>> GetQuestionsAsync()
		{
			var questions = new List<LocationQuestion>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var locationQuestions = _readOnlyProduct.Questions;
				locationQuestions.LoadItems();

				foreach (var locationQuestion in locationQuestions)
				{
					questions.Add(LocationQuestion.CreateQuestion(locationQuestion));
				}
			});

			return new CollectionPresenter<LocationQuestion>(questions);
		}
	}
}
