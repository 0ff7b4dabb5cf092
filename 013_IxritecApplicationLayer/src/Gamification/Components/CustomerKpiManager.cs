/*
 * Caches the current user's customer quest progress, stored as JSON in a per-user configuration
 * item. GetCustomerQuestDataAsync reads storage on first use and always returns a non-null object,
 * creating an empty one when nothing is stored or the stored JSON cannot be read. The result stays
 * cached until Invalidate(true). GetProgressForKpiAsDictionaryAsync builds its per-KPI dictionary
 * on the scheduler. SaveToDatabase writes whatever object it receives, passing null through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using static Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config.CustomerQuestData;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
	internal class CustomerKpiManager
	{
		private const string ConfigurationItemCustomerQuestData = "GamificationCustomerData";
		private readonly JsonConfigurationRepository _configurationRepository;
		private CustomerQuestData _customerQuestsData;
		private bool _appointmentQuestsDataLoaded;

		internal CustomerKpiManager()
		{
			_configurationRepository = new JsonConfigurationRepository();
		}

		internal async Task<CustomerQuestData> GetCustomerQuestDataAsync()
		{
			CustomerQuestData customerQuestDataAsync;
			if (!_appointmentQuestsDataLoaded)
			{
				customerQuestDataAsync = await LoadFromDatabase();
			}
			else
			{
				customerQuestDataAsync = _customerQuestsData;
			}

			// Missing or unreadable stored data becomes an empty object, so callers never receive
			// null.
			if (customerQuestDataAsync == null)
			{
				customerQuestDataAsync = new CustomerQuestData();
			}

			_customerQuestsData = customerQuestDataAsync;
			_appointmentQuestsDataLoaded = true;

			return customerQuestDataAsync;
		}

		public async Task<Dictionary<int, CustomerQuestProgress>> GetProgressForKpiAsDictionaryAsync(int gameKpiId)
		{
			var customerQuestDataAsync = await GetCustomerQuestDataAsync();
			var dictionary = new Dictionary<int, CustomerQuestProgress>();
			await CustomTaskScheduler.Schedule(() =>
			{
				// The dictionary is replaced inside the scheduled callback and read only after the
				// await completes.
				dictionary = customerQuestDataAsync.GetProgressForKpiAsDictionary(gameKpiId);
			});
			return dictionary;
		}

		internal void Invalidate(bool fullInvalidate)
		{
			if (fullInvalidate)
			{
				_customerQuestsData = null;
				_appointmentQuestsDataLoaded = false;
			}
		}

		internal async Task SaveToDatabase(CustomerQuestData customerQuestData)
		{
			await CustomTaskScheduler.Schedule(() =>
			{
				var currentUser = ApplicationSessionContext.Instance.CurrentUser;
				// A null argument is handed to the repository as null JSON instead of being
				// serialized.
				var json = customerQuestData == null ? null : JsonConvert.SerializeObject(customerQuestData);
				_configurationRepository.SaveConfigurationForUser(ConfigurationItemCustomerQuestData, currentUser.BlUser, json);
			});
		}

		private async Task<CustomerQuestData> LoadFromDatabase()
		{
			CustomerQuestData customerQuestData = null;
			var json = string.Empty;
			await CustomTaskScheduler.Schedule(() =>
			{
				var currentUser = ApplicationSessionContext.Instance.CurrentUser;
				_configurationRepository.InitConfigurationForUser(ConfigurationItemCustomerQuestData, currentUser.BlUser, out json);
			});
			if (!string.IsNullOrEmpty(json))
			{
				try
				{
					customerQuestData = JsonConvert.DeserializeObject<CustomerQuestData>(json);
					// JSON without the progress map leaves this field null, so an empty map is set
					// and later lookups can use it directly.
					if (customerQuestData.customerKpiProgressData == null)
					{
						customerQuestData.customerKpiProgressData = new Dictionary<int, List<CustomerQuestProgress>>();
					}
				}
				catch (Exception ex)
				{
					// After logging, null is returned, and GetCustomerQuestDataAsync replaces it
					// with an empty object.
					await ApplicationSessionContext.Instance.Logger.LogErrorAsync("Could not deserialize gamification CustomerQuestData: " + ex);
				}
			}

			return customerQuestData;
		}
	}
}
