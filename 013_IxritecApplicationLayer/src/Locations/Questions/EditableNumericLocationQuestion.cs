/*
 * Integer counterpart of EditableDecimalLocationQuestion. Answers are written straight to the
 * wrapped business-layer numeric question. ConvertAnswerToPackages re-expresses a whole-number
 * quantity in each of the product's other packages. The conversion goes through double and rounds
 * up, so each target quantity is a whole number at least as large as the exact equivalent.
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
	public class EditableNumericLocationQuestion : NumericLocationQuestion
	{
		private readonly Ixritec.BusinessLayer.Locations.NumericLocationQuestion _numericLocationQuestion;
		private readonly Ixritec.BusinessLayer.Products.Product _product;

		internal EditableNumericLocationQuestion(Ixritec.BusinessLayer.Locations.NumericLocationQuestion numericLocationQuestion, Ixritec.BusinessLayer.Products.Product product)
			: base(numericLocationQuestion)
		{
			_numericLocationQuestion = numericLocationQuestion;
			_product = product;
		}

		/// <summary>
		/// Null clears the answer.
		/// </summary>
		public void SetAnswer(Int32? anser)
		{
			_numericLocationQuestion.Answer = anser;
		}

		public async Task<CollectionPresenter<ProductPackage>> GetProductPackages()
		{
			var packages = new List<ProductPackage>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var blPackages = _product.GetAllPackages();
				blPackages.LoadItems();

				foreach (var blPackage in blPackages)
				{
					packages.Add(new ProductPackage(blPackage));
				}
			});

			return new CollectionPresenter<ProductPackage>(packages);
		}

		public async Task<CollectionPresenter<NumericLocationQuestionPackage>> ConvertAnswerToPackages(Int32 sourceQty, ProductPackage sourcePackage)
		{
			var questionPackages = new List<NumericLocationQuestionPackage>();

			var packages = await GetProductPackages();

			foreach (var destinationPackage in packages)
			{
				// The source package itself is skipped, as decided by ProductPackage.Equals.
				if (!destinationPackage.Equals(sourcePackage))
				{
					// Rounds up, never down: 5 units of a size-6 package in a size-4 package gives
					// 30 / 4 = 7.5, stored as 8. The result is a long even though the source
					// quantity is an int.
					var destinationPackageQty = Convert.ToInt64(Math.Ceiling((Double)sourceQty * (Double)sourcePackage.Qty / destinationPackage.Qty));
					
					questionPackages.Add(new NumericLocationQuestionPackage(
						sourcePackage,
						destinationPackage,
						sourceQty,
						destinationPackageQty));
				}
			}
			
			return new CollectionPresenter<NumericLocationQuestionPackage>(questionPackages);
		}
	}
}
