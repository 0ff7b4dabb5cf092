/*
 * Editable form of a decimal location question. It writes answers straight into the wrapped
 * business-layer question and can re-express a quantity in every other package of the question's
 * product. ConvertAnswerToPackages first loads all packages through GetProductPackages, then
 * computes an exact decimal equivalent for each package that is not the source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
	public class EditableDecimalLocationQuestion : DecimalLocationQuestion
	{
		private readonly Ixritec.BusinessLayer.Locations.DecimalLocationQuestion _decimalLocationQuestion;
		private readonly Ixritec.BusinessLayer.Products.Product _product;

		internal EditableDecimalLocationQuestion(Ixritec.BusinessLayer.Locations.DecimalLocationQuestion decimalLocationQuestion, Ixritec.BusinessLayer.Products.Product product)
			: base(decimalLocationQuestion)
		{
			_decimalLocationQuestion = decimalLocationQuestion;
			_product = product;
		}

		/// <summary>
		/// Writes through immediately; null clears the answer.
		/// </summary>
		public void SetAnswer(Decimal? anser)
		{
			_decimalLocationQuestion.Answer = anser;
		}

		public async Task<CollectionPresenter<ProductPackage>> GetProductPackages()
		{
			var packages = new List<ProductPackage>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var blPackages = _product.GetAllPackages();
				// LoadItems is called before the collection is enumerated, the same pattern used
				// for every business-layer collection in these classes.
				blPackages.LoadItems();

				foreach (var blPackage in blPackages)
				{
					packages.Add(new ProductPackage(blPackage));
				}
			});

			return new CollectionPresenter<ProductPackage>(packages);
		}

		public async Task<CollectionPresenter<DecimalLocationQuestionPackage>> ConvertAnswerToPackages(Decimal sourceQty, ProductPackage sourcePackage)
		{
			var questionPackages = new List<DecimalLocationQuestionPackage>();

			var packages = await GetProductPackages();

			foreach (var destinationPackage in packages)
			{
				if (!destinationPackage.Equals(sourcePackage))
				{
					// Converts through the source package's size without rounding: 5 units of a
					// size-6 package in a size-4 package gives 5 * 6 / 4 = 7.5.
					var destinationPackageQty = sourceQty * (Decimal)sourcePackage.Qty / (Decimal)destinationPackage.Qty;

					questionPackages.Add(new DecimalLocationQuestionPackage(
						sourcePackage,
						destinationPackage,
						sourceQty,
						destinationPackageQty));
				}
			}
			
			return new CollectionPresenter<DecimalLocationQuestionPackage>(questionPackages);
		}
	}
}
