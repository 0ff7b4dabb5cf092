/*
 * Summarises one quest's progress across customers, held in a dictionary keyed by customer
 * internal id. The constructor works out the headline counts once. The async methods then pair
 * progress entries with customers. One loads the whole customer collection on the custom task
 * scheduler and matches every entry; the other looks up only the customer of the current activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class CustomerQuestProgressionData
    {
		private Dictionary<int, CustomerQuestProgress> _customersProgress;

        public CustomerQuestProgressionData(string questName, 
            Dictionary<int, CustomerQuestProgress> customersProgress, decimal target, decimal? questCap)
        {
            QuestName = questName;
            _customersProgress = customersProgress;
            // A missing or non-positive cap means no cap. Example: a cap of 5 with 8 entries gives
            // 5, a cap of 0 gives 8, and a cap of 2.7 is truncated by the cast to 2.
            if (questCap == null || questCap <= 0)
                CustomersCount = _customersProgress.Count;
            else
                CustomersCount = Math.Min((int)questCap.Value, _customersProgress.Count);
            Target = target;
            // Completions are counted over every entry, not just the capped number. With a cap of
            // 5, 8 entries and 7 completed, this is 7 while CustomersCount is 5.
            FinishedCustomersCount = _customersProgress.Values.Count(progress => progress.IsCompleted(Target));
        }

        public int CustomersCount { get; }
        public int FinishedCustomersCount { get; }
        public decimal Target { get; }
		public string QuestName { get; }

        public async Task<List<CustomerQuestProgressData>> GetCustomersProgressesAsync()
        {
            var result = new List<CustomerQuestProgressData>();
            await CustomTaskScheduler.Schedule(() =>
            {
				// The collection is created and loaded inside the scheduled work, so the load
				// happens on the scheduler for each call.
				var customerCollection = new BusinessLayer.Customers.CustomerCollection();
				customerCollection.LoadItems();
				foreach (var questProgress in _customersProgress.Values)
				{
					var customer = customerCollection.GetCustomerByInternalId(questProgress.CustomerId);
                    // Progress entries whose customer id is not in the loaded collection are
                    // skipped, so the list can be shorter than the dictionary.
                    if (customer != null)
                    {
						result.Add(new CustomerQuestProgressData(questProgress, new Customer(customer)));
					}
				}
			});

            return result;
        }

        public async Task<CustomerQuestProgressData> GetCustomerProgressForVisitedCustomerAsync()
        {
            CustomerQuestProgressData result = null;
            // Throws when no customer activity is open instead of returning null; null is kept for
            // a visited customer with no entry.
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity == null)
            {
                throw new InvalidOperationException("Calling current customer outside activity");
            }

            var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();
            if (_customersProgress.TryGetValue(customer.CustomerInternalId,out CustomerQuestProgress questProgress))
            {
                result = new CustomerQuestProgressData(questProgress, customer);
			}

			return result;
        }
    }
}
