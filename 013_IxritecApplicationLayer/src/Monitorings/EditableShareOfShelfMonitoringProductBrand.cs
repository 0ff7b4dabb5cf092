namespace Ixritec.ApplicationLayer.Monitorings
{
	using System.Linq;
	using System.Threading.Tasks;
	using Core.AyncSupport;
	using Core.Presenters;
	using Monitorings.CategoryQuestions;

	/// <summary>
	/// Represents a product brand for a share of shelf monitoring.
	/// </summary>
	internal class EditableShareOfShelfMonitoringProductBrand : IShareOfShelfMonitoringProductBrand
	{
		#region Private fields

		private readonly BusinessLayer.Monitorings.EditableMonitoringProductBrand _blBrand;
		private readonly ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;
		private readonly EditableMonitoringAnswer _answer;

		#endregion

		#region Constructor

		internal EditableShareOfShelfMonitoringProductBrand(
			BusinessLayer.Monitorings.EditableMonitoringProductBrand productBrand,
			ShareOfShelfMonitoringCategoryQuestion sosQuestion,
			EditableMonitoringAnswer editableAnswer)
		{
			this._blBrand = productBrand;
			this._shareOfShelfMonitoringCategoryQuestion = sosQuestion;
			this._answer = editableAnswer;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the unique identifier of this product brand.
		/// </summary>
		public int ProductBrandInternalId
		{
			get
			{
				return _blBrand.ProductBrandInternalId;
			}
		}

		/// <summary>
		/// Gets the name of this product brand.
		/// </summary>
		public string Name
		{
			get
			{
				return _blBrand.Name;
			}
		}

		/// <summary>
		/// Gets business layer of monitoring product brand.
		/// </summary>
		internal BusinessLayer.Monitorings.EditableMonitoringProductBrand BlMonitoringProductBrand
		{
			get
			{
				return this._blBrand;
			}
		}				

		#endregion

		#region Public methods

		/// <summary>
		/// Compares a pair of product brand.
		/// </summary>
		/// <param name="productBrand">The product brand to check with.</param>
		/// <returns>true if the brands are equal, false otherwise.</returns>
		public bool EqualsProductBrand(IShareOfShelfMonitoringProductBrand productBrand)
		{
			bool isEqual = false;

			if (productBrand is EditableShareOfShelfMonitoringProductBrand)
			{
				// Brands are equal by ProductBrandInternalId whether current or historical; any
				// other implementation is never equal.
				isEqual = ((EditableShareOfShelfMonitoringProductBrand)productBrand).BlMonitoringProductBrand.ProductBrandInternalId == this._blBrand.ProductBrandInternalId;
			}
			else if (productBrand is HistoricalShareOfShelfMonitoringProductBrand)
			{
				isEqual = ((HistoricalShareOfShelfMonitoringProductBrand)productBrand).BlMonitoringProductBrand.ProductBrandInternalId == this._blBrand.ProductBrandInternalId;
			}

			return isEqual;
		}

		/// <summary>
		/// Gets the answer for this product brand.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<decimal?> GetAnswerAsync()
		{
			decimal? result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				result = this._blBrand.GetAnswer(this._shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion);
			});

			return result;
		}

		/// <summary>
		/// Gets the historical answer for this product brand, or null if there is no historical answer for this product brand.
		/// </summary>
		/// <param name="historicalMonitoringAnswer">The corresponding historical monitoring answer.</param>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
		{
			decimal? result = null;
			// Finds the historical counterpart by brand id via EqualsProductBrand; no match gives
			// null.
			var historicalProductBrand = (await MonitoringProductBrandRepository.GetAllProductBrandsAsync(this._shareOfShelfMonitoringCategoryQuestion, historicalMonitoringAnswer)).FirstOrDefault(x => x.EqualsProductBrand(this));

			if (historicalProductBrand != null)
			{
				result = await historicalProductBrand.GetAnswerAsync();
			}

			return result;
		}

		/// <summary>
		/// Gets the child product brands under this product brand.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result; a populated collection if there are children, an empty collection otherwise.</returns>
		public async Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>> GetChildrenAsync()
		{
			// Children are read lazily through the delegate, so the repository decides when the
			// business collection is touched.
			return await MonitoringProductBrandRepository.GetProductBrandSubbrandsAsync(this._shareOfShelfMonitoringCategoryQuestion, this._answer, () => this.BlMonitoringProductBrand.MonitoringProductBrandChildren);
		}

		/// <summary>
		/// Gets the product count of this product brand and the whole subtree.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<int> GetProductCountOfSubtreeAsync()
		{
			var result = 0;

			await CustomTaskScheduler.Schedule(() =>
				{
					result = this._blBrand.GetProductCountOfSubtree();
				});

			return result;
		}

		/// <summary>
		/// Gets the answer trend of this product brand.
		/// </summary>
		/// <param name="historicalMonitoringAnswer">The historical monitoring answer from which we should take the historical answer (if exist).</param>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
		{
			var answer = await GetAnswerAsync();
			var historicalAnswer = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);

			// Missing values count as 0; e.g. share 30 now against 25 before gives 5, and no
			// history gives the full current share.
			return (answer ?? 0) - (historicalAnswer ?? 0);
		}

		#endregion
	}
}
