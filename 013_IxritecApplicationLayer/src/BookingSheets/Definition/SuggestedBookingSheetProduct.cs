/*
 * Wraps a business-layer suggested booking-sheet product. It adds budget data that is loaded
 * lazily and cached after the first successful read.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class SuggestedBookingSheetProduct : BookingSheetProduct
    {
        /// <summary>
        /// Null until budget data is first found. It stays null when the business-layer product has
        /// none.
        /// </summary>
        private Budgets.BudgetData _budgetData;
        private Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetProduct
            _suggestedBookingSheetProduct;

        private SuggestedBookingSheetProduct(Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetProduct suggestedBookingSheetProduct,
            BookingSheetDefinition bookingSheetDefinition) : base(suggestedBookingSheetProduct, bookingSheetDefinition)
        {
            _suggestedBookingSheetProduct = suggestedBookingSheetProduct;
        }
        
        /// <summary>
        /// When the business-layer product has no budget data, the cache stays null and every later
        /// call schedules the check again.
        /// </summary>
        public async Task<BudgetData> GetBudgetDataAsync()
        {
            if (_budgetData == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_suggestedBookingSheetProduct.BudgetData != null)
                    {
                        _budgetData = BudgetData.Create(_suggestedBookingSheetProduct.BudgetData);
                    }
                });
            }
            
            return _budgetData;
        }

        /// <summary>
        /// Must run under the scheduler. InitBaseProperties runs after construction so that the
        /// base properties are filled before the instance is returned.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static SuggestedBookingSheetProduct Create(BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetProduct suggestedBookingSheetProduct, BookingSheetDefinition bookingSheetDefinition)
        {
            var suggestedBookingSheetProduct2 = new SuggestedBookingSheetProduct(suggestedBookingSheetProduct, bookingSheetDefinition);

            suggestedBookingSheetProduct2.InitBaseProperties();

            return suggestedBookingSheetProduct2;
        }
    }
}
