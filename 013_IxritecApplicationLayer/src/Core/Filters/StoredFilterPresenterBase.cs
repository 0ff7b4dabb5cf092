/*
 * Keeps a user's named filter setups in one JSON document per ConfigurationName. The document
 * holds a "storedFilters" array of name, data and isPinned entries and a "lastUsed" object. It is
 * loaded lazily from JsonConfigurationRepository on CustomTaskScheduler the first time an
 * operation needs it, edited in place as a JObject, and written back whole after each change.
 * Subclasses supply the configuration name and three hooks that read and rewrite "lastUsed", which
 * maps each screen usage of type T to a filter name.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Globalization;

namespace Ixritec.ApplicationLayer.Core.Filters
{
  internal abstract class StoredFilterPresenterBase<T> where T : Enum
  {
    /// <summary>
    /// Used both to read filter data and to write hook results back into "lastUsed", so both share
    /// the same date format.
    /// </summary>
    protected readonly JsonSerializer JsonSerializer;
    /// <summary>
    /// Null until the first load. After that it always has a storedFilters array and a lastUsed
    /// object, because an invalid document is replaced.
    /// </summary>
    protected JObject Configuration;
    protected JsonConfigurationRepository JsonConfigurationRepository;

    protected abstract string ConfigurationName { get; }
    protected const string LastUsedKey = "lastUsed";
    protected const string StoredFilters = "storedFilters";
    protected const string Data = "data";
    protected const string Name = "name";
    protected const string Pinned = "isPinned";

    /// <summary>
    /// Each hook receives the current lastUsed object and returns an object that the caller
    /// serializes into a new lastUsed object. For a removed filter, newStoredFilterName is null.
    /// </summary>
    protected abstract object UpdateLastUsedSavedFilterNameAsync(string oldStoredFilterName, string newStoredFilterName, JObject lastUsedFilterJObject);
    protected abstract object SetLastUsedSavedFilterNameAsync(string storedFilterName, T[] storedFilterScreenUsages, JObject lastUsedFilterJObject);
    protected abstract string GetLastUsedStoredFilterName(T storedFilterScreenUsage, JObject lastUsedFilterJObject);

    protected StoredFilterPresenterBase()
    {
      // Dates in stored data use this fixed pattern with invariant month abbreviations, whatever
      // the user's culture.
      var settings = new JsonSerializerSettings
      {
        Converters = new List<JsonConverter> { new IsoDateTimeConverter { Culture = CultureInfo.InvariantCulture, DateTimeFormat = "MMM d, yyyy HH:mm:ss" } }
      };

      JsonSerializer = JsonSerializer.Create(settings);
    }

    protected async Task InitSavedFilterConfigurationRepositoryIfNeededAsync()
    {
      // Loads at most once per instance: later calls find Configuration set and return
      // immediately.
      if (Configuration == null)
      {
        JsonConfigurationRepository = new JsonConfigurationRepository();
        var isCorrectlyInitializedFromDb = true;
        await CustomTaskScheduler.Schedule(() =>
        {
          // The repository may yield no document. In that case Configuration stays null and the
          // validity check below replaces it.
          JsonConfigurationRepository.InitConfigurationForUser(ConfigurationName, ApplicationSessionContext.Instance.CurrentUser.BlUser, out var document);
          Configuration = null;
          if (document != null)
          {
            // Before parsing, rewrites every JSON string exactly equal to "MORE" or "LESS" to
            // "MORE_EQUALS" or "LESS_EQUALS", wherever it appears in the document.
            document = document.Replace(@"""MORE""", @"""MORE_EQUALS""").Replace(@"""LESS""", @"""LESS_EQUALS""");
            Configuration = JObject.Parse(document);
          }
          // The empty replacement is kept only in memory and is passed to the repository only by a
          // later save.
          if (!CheckIfConfigurationIsValid())
          {
            Configuration = CreateEmptyConfiguration();
            isCorrectlyInitializedFromDb = false;
          }
        });
      }
    }

    /// <summary>
    /// Needs Configuration loaded first, because it does not call the init method. Any entry with
    /// the same name is removed and the new one is appended with isPinned false. Saving under an
    /// existing name therefore moves it to the end and clears its pin.
    /// </summary>
    protected async Task AddNewStoredFilterAsyncInternal(string storedFilterName, JObject serializedFilters)
    {
      var storedFilterConfiguration = new JObject
      {
        {Name, storedFilterName},
        {Data, serializedFilters},
        {Pinned, false }
      };

      var storedFiltersJArray = (JArray)Configuration[StoredFilters];

      if (storedFiltersJArray.HasValues)
      {
        var storedFilterNames = GetStoredFilterNames();

        if (storedFilterNames.Contains(storedFilterName))
        {
          var name = storedFiltersJArray.First(x => x[Name].ToString() == storedFilterName);
          storedFiltersJArray.Remove(name);
        }
      }

      storedFiltersJArray.Add(storedFilterConfiguration);

      await SaveConfigurationAsync();
    }

    /// <summary>
    /// Returns default(TFilter) when no entry has the name or when deserialization throws. A
    /// failure is logged as a warning rather than rethrown.
    /// </summary>
    protected async Task<TFilter> GetDeserializedFilter<TFilter>(string configurationName)
    {
      var filters = default(TFilter);

      await InitSavedFilterConfigurationRepositoryIfNeededAsync();

      var serializedFilter = GetSerializedFilter(configurationName);

      if (serializedFilter != null)
      {
        try
        {
          filters = serializedFilter.ToObject<TFilter>(JsonSerializer);
        }
        catch (Exception exception)
        {
          await ApplicationSessionContext.Instance.Logger.LogWarningAsync("Deserialize {0} failed. ConfigurationName: {1} Details: {2}", typeof(TFilter), configurationName, exception);
        }
      }

      return filters;
    }

    /// <summary>
    /// A remembered name that no longer matches a stored entry yields null. A null or empty name is
    /// returned as it is.
    /// </summary>
    internal async Task<string> GetLastUsedSavedFilterNameAsync(T storedFilterScreenUsage)
    {
      await InitSavedFilterConfigurationRepositoryIfNeededAsync();

      var storedFilterName = GetLastUsedStoredFilterNameInternal(storedFilterScreenUsage);

      if (!string.IsNullOrEmpty(storedFilterName))
      {
        var storedFilterNames = GetStoredFilterNames();
        if (!storedFilterNames.Contains(storedFilterName))
        {
          storedFilterName = null;
        }
      }

      return storedFilterName;
    }

    internal async Task<IEnumerable<AvailableFilterConfiguration<AvailableFilterType>>> GetStoredFiltersAsync(T storedFilterScreenUsage)
    {
      await InitSavedFilterConfigurationRepositoryIfNeededAsync();

      return await GetExistingStoredFiltersAsync(storedFilterScreenUsage);
    }

    /// <summary>
    /// Returns null when no entry matches; the name comparison is ordinal and case-sensitive.
    /// </summary>
    internal async Task<AvailableFilterConfiguration<AvailableFilterType>> GetStoredFilterAsync(string configurationName, T storedFilterScreenUsage)
    {
      await InitSavedFilterConfigurationRepositoryIfNeededAsync();

      return (await GetStoredFiltersAsync(storedFilterScreenUsage)).FirstOrDefault(x => x.Name.Equals(configurationName));
    }

    /// <summary>
    /// The single usage is wrapped in an array because the hook can set the name for several usages
    /// at once.
    /// </summary>
    internal async Task SetLastUsedSavedFilterNameAsync(string configurationName, T storedFilterScreenUsage)
    {
      await InitSavedFilterConfigurationRepositoryIfNeededAsync();

      await SetLastUsedSavedFilterNameAsyncInternal(configurationName, new[] { storedFilterScreenUsage });
    }

    internal async Task RenameStoredFilterAsync(string configurationName, string newConfigurationName)
    {
      await InitSavedFilterConfigurationRepositoryIfNeededAsync();
      await RenameExistingStoredFilterAsync(configurationName, newConfigurationName);
    }

    internal async Task DiscardStoredFilterAsync(string configurationName)
    {
      await InitSavedFilterConfigurationRepositoryIfNeededAsync();
      await RemoveStoredFilterAsync(configurationName);
    }

    internal async Task ToggleFilterPinnedAsync(string configurationName)
    {
      await InitSavedFilterConfigurationRepositoryIfNeededAsync();
      await ToggleExistingFilterPinnedAsync(configurationName);
    }

    /// <summary>
    /// Lists every stored entry in array order, each typed Custom. LastUsed is true only for the
    /// entry whose name equals the last-used name for this usage.
    /// </summary>
    private async Task<IEnumerable<AvailableFilterConfiguration<AvailableFilterType>>> GetExistingStoredFiltersAsync(T storedFilterScreenUsage)
    {
      var result = new List<AvailableFilterConfiguration<AvailableFilterType>>();
      var lastUsedSavedFilterName = await GetLastUsedSavedFilterNameAsync(storedFilterScreenUsage);

      foreach (var token in (JArray)Configuration[StoredFilters])
      {
        result.Add(new AvailableFilterConfiguration<AvailableFilterType>
        {
          IsPinned = token[Pinned]?.ToObject<bool>() ?? false,
          Name = token[Name]?.ToString(),
          LastUsed = token[Name]?.ToString().Equals(lastUsedSavedFilterName) ?? false,
          Type = AvailableFilterType.Custom
        });
      }

      return result.AsEnumerable();
    }

    private string GetLastUsedStoredFilterNameInternal(T storedFilterScreenUsage)
    {
      string storedFilterName = null;
      var lastUsedFilter = (JObject)Configuration[LastUsedKey];
      if (lastUsedFilter != null)
      {
        storedFilterName = GetLastUsedStoredFilterName(storedFilterScreenUsage, lastUsedFilter);
      }
      return storedFilterName;
    }

    private IEnumerable<string> GetStoredFilterNames()
    {
      var storedFilterNames = new List<string>();

      foreach (var token in (JArray)Configuration[StoredFilters])
      {
        storedFilterNames.Add(token[Name].ToString());
      }

      return storedFilterNames;
    }

    /// <summary>
    /// Saves even when lastUsed is absent, so the write happens whether or not the hook ran.
    /// </summary>
    private async Task SetLastUsedSavedFilterNameAsyncInternal(string storedFilterName, T[] storedFilterScreenUsages)
    {
      var lastUsedFilter = (JObject)Configuration[LastUsedKey];
      if (lastUsedFilter != null)
      {
        var setLastUsedSavedFilterName = SetLastUsedSavedFilterNameAsync(storedFilterName, storedFilterScreenUsages, lastUsedFilter);
        Configuration[LastUsedKey] = JObject.FromObject(setLastUsedSavedFilterName, JsonSerializer);
      }

      await SaveConfigurationAsync();
    }

    private async Task ToggleExistingFilterPinnedAsync(string storedFilterName)
    {
      // Throws if no filter has this name. A missing "isPinned" counts as false, so toggling it
      // stores true.
      var storedFilter = ((JArray)Configuration[StoredFilters]).First(x => x[Name].ToString() == storedFilterName);
      storedFilter[Pinned] = !(storedFilter[Pinned]?.ToObject<bool>() ?? false);

      await SaveConfigurationAsync();
    }

    /// <summary>
    /// For example, {"storedFilters": [], "lastUsed": {}} is valid, while a missing key or
    /// "lastUsed": "x" makes it invalid.
    /// </summary>
    private bool CheckIfConfigurationIsValid()
    {
      bool isValid = false;
      if (Configuration != null)
      {
        var storedFiltersToken = Configuration[StoredFilters];
        var lastUsedSavedFilterNameToken = Configuration[LastUsedKey];

        if (storedFiltersToken != null && storedFiltersToken.Type == JTokenType.Array
          && lastUsedSavedFilterNameToken != null && lastUsedSavedFilterNameToken.Type == JTokenType.Object)
        {
          isValid = true;
        }
      }

      return isValid;
    }

    private JObject CreateEmptyConfiguration()
    {
      return new JObject
      {
        {LastUsedKey, new JObject() },
        {StoredFilters, new JArray() }
      };
    }

    /// <summary>
    /// Returns null when the array is empty or holds no entry with that name. Otherwise it returns
    /// the data of the first matching entry, cast to JObject.
    /// </summary>
    private JObject GetSerializedFilter(string storedFilterName)
    {
      JObject serializedFilter = null;
      var storedFiltersJArray = (JArray)Configuration[StoredFilters];

      if (storedFiltersJArray.HasValues)
      {
        var storedFilterNames = GetStoredFilterNames();
        if (storedFilterNames.Contains(storedFilterName))
        {
          serializedFilter = (JObject)storedFiltersJArray.First(x => x[Name].ToString() == storedFilterName)[Data];
        }
      }

      return serializedFilter;
    }

    /// <summary>
    /// Called by rename with the new name and by removal with null. It saves the whole document
    /// even when nothing changed.
    /// </summary>
    protected async Task UpdateLastUsedSavedFilterNameAsyncInternal(string oldStoredFilterName, string newStoredFilterName)
    {
      var lastUsedFilter = (JObject)Configuration[LastUsedKey];
      if (lastUsedFilter != null)
      {
        var updateLastUsedSavedFilterName = UpdateLastUsedSavedFilterNameAsync(oldStoredFilterName, newStoredFilterName, lastUsedFilter);
        Configuration[LastUsedKey] = JObject.FromObject(updateLastUsedSavedFilterName, JsonSerializer);
      }

      await SaveConfigurationAsync();
    }

    /// <summary>
    /// Updates lastUsed and saves before removing the first entry with this name, then saves again,
    /// so one removal writes twice.
    /// </summary>
    private async Task RemoveStoredFilterAsync(string storedFilterName)
    {
      await UpdateLastUsedSavedFilterNameAsyncInternal(storedFilterName, null);
      var storedFiltersJArray = (JArray)Configuration[StoredFilters];
      var filterToken = storedFiltersJArray.First(x => x[Name].ToString() == storedFilterName);
      storedFiltersJArray.Remove(filterToken);
      await SaveConfigurationAsync();
    }

    /// <summary>
    /// Same order as removal: lastUsed is updated and saved first, then only the first entry with
    /// the old name is renamed and saved.
    /// </summary>
    private async Task RenameExistingStoredFilterAsync(string storedFilterName, string newName)
    {
      await UpdateLastUsedSavedFilterNameAsyncInternal(storedFilterName, newName);

      ((JArray)Configuration[StoredFilters]).First(x => x[Name].ToString() == storedFilterName)[Name] = newName;

      await SaveConfigurationAsync();
    }

    private async Task SaveConfigurationAsync()
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        // Passes the entire document as its ToString text, together with the configuration name
        // and the current user.
        JsonConfigurationRepository.SaveConfigurationForUser(ConfigurationName, ApplicationSessionContext.Instance.CurrentUser.BlUser, Configuration.ToString());
      });
    }
  }
}
