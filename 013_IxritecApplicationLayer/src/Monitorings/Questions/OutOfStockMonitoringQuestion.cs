using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlOutOfStockMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion;
using BlOutOfStockMonitoringTargetException = Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringTargetException;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Represents presentation out of stock monitoring question.
    /// </summary>
	public class OutOfStockMonitoringQuestion : MonitoringQuestion
	{
        /// <summary>
        /// The same instance that the base class holds, kept with its specific type for the
        /// properties below.
        /// </summary>
        readonly BlOutOfStockMonitoringQuestion _outOfStockMonitoringQuestion;

        /// <summary>
        /// Constructor for paring BL oos monitoring question to AL oos monitoring question
        /// </summary>
        /// <param name="outOfStockMonitoringQuestion">BL oos monitoring question</param>
        internal OutOfStockMonitoringQuestion(BlOutOfStockMonitoringQuestion outOfStockMonitoringQuestion)
			: base(outOfStockMonitoringQuestion)
		{
            // Not checked for null; the base constructor receives the same reference.
            _outOfStockMonitoringQuestion = outOfStockMonitoringQuestion;
        }

        /// <summary>
        /// Gets information whether positive value is positive
        /// </summary>
        public bool PositiveValue { get { return _outOfStockMonitoringQuestion.PositiveValue; } }

        /// <summary>
        /// Gets referenced BL oos monitoring question
        /// </summary>
        internal BlOutOfStockMonitoringQuestion BlOutOfStockMonitoringQuestion { get { return _outOfStockMonitoringQuestion; } }

        /// <summary>
        /// Gets list of user action values
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            List<CodelistItem> userActions = new List<CodelistItem>();
            // The codelist is reached through a static member. Its items are loaded and copied
            // inside the scheduled work, before the new list is returned.
            await CustomTaskScheduler.Schedule(() =>
                    {
                        var oosTargetException = BlOutOfStockMonitoringTargetException.AvailableUserActions;
                        // The items are loaded before they are enumerated, so the loop sees the
                        // full codelist.
                        oosTargetException.LoadItems();
                        foreach (var userAction in oosTargetException)
                            userActions.Add(new CodelistItem(userAction));
                    });
            return new CollectionPresenter<CodelistItem>(userActions);
        }

        /// <summary>
        /// Gets monitoring question sortability
        /// </summary>
        public override bool IsSortable { get { return true; } }

        /// <summary>
        /// The answer is a nullable value. It counts as answered only when it has a value, so a
        /// false or zero answer still counts as answered.
        /// </summary>
        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            return (await product.GetAnswerAsync(this)).HasValue;
        }
    }
}
