/*
 * Pairs one customer's quest progress record with its Customer object so callers get both
 * together; the constructor stores each value as given, without checks.
 */
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class CustomerQuestProgressData
    {
        public CustomerQuestProgressData(CustomerQuestProgress customerQuest, Customer customer)
        {
            ProgressData = customerQuest;
            Customer = customer;
        }
        public CustomerQuestProgress ProgressData { get; }
        public Customer Customer { get; }
    }
}
