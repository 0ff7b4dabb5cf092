namespace Ixritec.ApplicationLayer.Monitorings
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Threading.Tasks;
  using Core.AyncSupport;
  using Core;
  using Core.Presenters;
  using Data;
  using Ixritec.ApplicationLayer.Campaigns;
  using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
  using Ixritec.ApplicationLayer.Monitorings.Data;
  using Ixritec.ApplicationLayer.Monitorings.Hierarchies;
  using Ixritec.ApplicationLayer.Monitorings.Questions;
  using Ixritec.ApplicationLayer.SalesTeams;
  using MonitoringHierarchyNodeType = Ixritec.ApplicationLayer.Monitorings.Hierarchies.MonitoringHierarchyNodeType;
  using MonitoringHierarchyType = Ixritec.ApplicationLayer.Monitorings.Hierarchies.MonitoringHierarchyType;
  using BusinessLayer = Ixritec.BusinessLayer;

  /// <summary>
  /// Represents application side definition of monitoring.
  /// </summary>
  public class MonitoringDefinition
  {
    private const string ProductColumnSizeKey = "MonitoringsProductColumnSize";
    /// <summary>
    /// A single key for all definitions, so the hierarchy stored by SetLastUsedHierarchyType
    /// applies to every monitoring definition, not only this one.
    /// </summary>
    private const string DefaultHierarchySetting = "MonitoringDefaultHierarchy";
    /// <summary>
    /// Created once, when the type is first used, and shared by every instance. The setting keys
    /// below are therefore application-wide: one monitoring definition's stored value is read by
    /// all the others.
    /// </summary>
    private readonly static IApplicationSettings ApplicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();

    private readonly BusinessLayer.Monitorings.MonitoringDefinition _monitoringDefinition;
    private readonly BusinessLayer.Customers.Customer _customer;
    /// <summary>
    /// Filled only as a side effect of GetQuestionsWithAdditionalColumnsAsync.
    /// GetAdditionalColumsAsync triggers that call so callers never see it unfilled.
    /// </summary>
    private readonly MonitoringStaticColumnAssignment _aditionalColumns;
    /// <summary>
    /// These caches are built on first request and kept for the life of the instance. A change to
    /// the underlying definition afterwards is not picked up.
    /// </summary>
    private CollectionPresenter<Questions.MonitoringQuestion> _questions;
    private CollectionPresenter<AdditionalColumn> _independAntadditionalColumns;
    private CollectionPresenter<Questions.MonitoringQuestion> _questionWithStaticColumns;
    private CollectionPresenter<MonitoringCategoryQuestion> _categoryQuestion;
    /// <summary>
    /// Stays null when the definition has no share-of-shelf question, so in that case every call to
    /// GetShareOfShelfCalculationQuestionAsync queries the business layer again.
    /// </summary>
    private Questions.MonitoringQuestion _sosCalculationQuestion;

    internal MonitoringDefinition(BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition, BusinessLayer.Customers.Customer customer)
    {
      _monitoringDefinition = monitoringDefinition;
      _customer = customer;
      _aditionalColumns = new MonitoringStaticColumnAssignment();
    }

    internal BusinessLayer.Monitorings.MonitoringDefinition MonitoringDefinitionBl
    {
      get { return _monitoringDefinition; }
    }

    /// <summary>
    /// Gets value indicating whether the current monitoring definition is a master for an active deployment.
    /// </summary>
    public bool IsActiveDeployment
    {
      // The definition counts as an active deployment master exactly when the business object
      // carries a deployment internal id.
      get { return _monitoringDefinition.ActiveDeploymentInternalId.HasValue; }
    }

    /// <summary>
    /// Specifies the priority for monitoring definition filling.
    /// </summary>
    public SLAPriority? SLA
    {
      get
      {
        var sla = _monitoringDefinition.SLA;
        if (!sla.HasValue)
        {
          return null;
        }

        // The enum cast keeps the underlying number, so SLAPriority must keep the same numeric
        // values as the business-layer priority.
        return (SLAPriority)sla.Value;
      }
    }

    /// <summary>
    /// Gets monitoring definition name.
    /// </summary>
    public string Name
    {
      get { return _monitoringDefinition.Name; }
    }

    /// <summary>
    /// Gets monitoring definition id.
    /// </summary>
    public string Id
    {
      get { return _monitoringDefinition.Id; }
    }

    /// <summary>
    /// Gets monitoring definition valid from date.
    /// </summary>
    public DateTime? ValidFrom
    {
      get { return _monitoringDefinition.ValidFrom; }
    }

    /// <summary>
    /// Gets monitoring definition valid till date.
    /// </summary>
    public DateTime? ValidTill
    {
      get { return _monitoringDefinition.ValidTill; }
    }

    /// <summary>
    /// Gets value indicating whether monitoring definition should be treated as mandatory for activity.
    /// </summary>
    public bool MandatoryForActivity
    {
      get { return _monitoringDefinition.MandatoryForActivity; }
    }

    /// <summary>
    /// Gets monitoring definition note.
    /// </summary>
    public string Note
    {
      get { return _monitoringDefinition.Note; }
    }

    /// <summary>
    /// Gets value indicating whether monitoring definition was structured as a digital merchandising monitoring.
    /// </summary>
    public bool IsDigitalMerchandising
    {
      get { return _monitoringDefinition.IsDigitalMerchandising; }
    }

    /// <summary>
    /// Gets value indicating whether monitoring definition can be chosen for filling.
    /// </summary>
    public bool Enabled
    {
      get { return _monitoringDefinition.Enabled; }
    }

    /// <summary>
    /// Gets message that will be displayed when one will try to choose disabled monitoring for filling.
    /// </summary>
    public string DisabledMessage
    {
      get { return _monitoringDefinition.DisabledMessage; }
    }

    /// <summary>
    /// Gets monitoring definition internal id.
    /// </summary>
    public int MonitoringDefinitionInternalId
    {
      get { return _monitoringDefinition.MonitoringDefinitionInternalId; }
    }

    /// <summary>
    /// Gets value indicating whether monitoring is avaliable for preview.
    /// </summary>
    public bool PreviewMode
    {
      get { return _monitoringDefinition.PreviewMode; }
    }

    /// <summary>
    /// Gets default value for text field in monitoring.
    /// </summary>
    public string TextField
    {
      get { return _monitoringDefinition.TextField; }
    }

    /// <summary>
    /// Gets default value for integer field in monitoring.
    /// </summary>
    public int? IntegerField
    {
      get { return _monitoringDefinition.IntegerField; }
    }

    /// <summary>
    /// Gets default value for decimal field in monitoring.
    /// </summary>
    public decimal? DecimalField
    {
      get { return _monitoringDefinition.DecimalField; }
    }

    internal BusinessLayer.Customers.Customer Customer
    {
      get { return _customer; }
    }

    internal BusinessLayer.Monitorings.MonitoringSceneTypeCollection MonitoringSceneTypes
    {
      get { return _monitoringDefinition.MonitoringSceneTypes; }
    }

    /// <summary>
    /// Gets value indicating whether monitoring definition is standard monitoring
    /// or has been structured as a digital merchandising monitoring, with scene types.
    /// </summary>
    public async Task<bool> IsDigitalMerchandisingAllowedAsync()
    {
      // Starts from the flag, so a definition not marked as digital merchandising returns false
      // without loading scene types.
      bool result = IsDigitalMerchandising;

      if (IsDigitalMerchandising)
      {
        // As throughout this class, business-layer access runs inside
        // CustomTaskScheduler.Schedule. Results leave through captured locals that are read only
        // after the await.
        await CustomTaskScheduler.Schedule(() =>
        {
          var monitoringSceneTypes = _monitoringDefinition.MonitoringSceneTypes;
          // Marked definitions still report false when they have no scene types.
          result = monitoringSceneTypes.LoadItems().Any();
        });
      }

      return result;
    }

    /// <summary>
    /// Gets historical monitoring answers.
    /// </summary>
    /// <param name="onlyMyAnswers">Value indicating whether answers of all monitorings, or only the answers of user on the behalf of whom method was called should be loaded.</param>
    /// <param name="dateFrom">Date to filter the answers since that time</param>
    /// <param name="dateTill">Date to filter the answers till that time</param>
    /// <returns>Collection of historical monitoring answers.</returns>
    public async Task<CollectionPresenter<HistoricalMonitoringAnswer>> GetHistoricalMonitoringAnswersAsync(bool onlyMyAnswers = false, DateTime? dateFrom = null, DateTime? dateTill = null)
    {
      var filter = CreateHistoricalMonitoringAnswerCollectionFilter(onlyMyAnswers);
      // The date filter is added only when at least one bound is given. A single bound is passed
      // with the other left null.
      if (dateFrom.HasValue || dateTill.HasValue)
      {
        filter.FilterMonitoringAnswersWhereAnsweredDateIsBetween(dateFrom, dateTill);
      }

      var historicalMonitoringAnswes = new List<HistoricalMonitoringAnswer>();
      // Not cached: every call reloads historical answers with the given filter and returns a new
      // collection.
      await CustomTaskScheduler.Schedule(() =>
      {
        var historicalAnswers = _monitoringDefinition.HistoricalAnswers;
        historicalAnswers.LoadItems(filter);
        foreach (var historicalAnswer in historicalAnswers)
        {
          historicalMonitoringAnswes.Add(new HistoricalMonitoringAnswer(historicalAnswer, this));
        }
      });

      return new CollectionPresenter<HistoricalMonitoringAnswer>(historicalMonitoringAnswes);
    }

    /// <summary>
    /// Creates new monitoring answer based on monitoring definition.
    /// </summary>
    /// <returns>Editable monitoring answer of this monitoring definition.</returns>
    /// <exception cref="InvalidOperationException">If monitoring cannot be filled by user.</exception>
    public async Task<EditableMonitoringAnswer> FillMonitoringAsync()
    {
      // The permission check runs before the enabled check, so a user without permission gets the
      // exception even for a disabled monitoring.
      if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewMonitoringsAndShelfAuditsAsync())
      {
        throw new InvalidOperationException();
      }

      // Preview mode overrides the disabled flag: a disabled definition can still be filled while
      // PreviewMode is true.
      if (!Enabled && !PreviewMode)
      {
        throw new InvalidOperationException("Monitoring is disabled");
      }

      EditableMonitoringAnswer result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        var answer = _monitoringDefinition.FillMonitoring();
        result = new EditableMonitoringAnswer(answer, this);
      });

      return result;
    }

    /// <summary>
    /// Gets filling of this monitoring definition created by user on the behalf of which current session was established.
    /// </summary>
    /// <returns>Current answer of this monitoring definition.</returns>
    public async Task<EditableMonitoringAnswer> GetCurrentAnswerAsync()
    {
      if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewMonitoringsAndShelfAuditsAsync())
      {
        throw new InvalidOperationException();
      }

      EditableMonitoringAnswer result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        // Returns null when the user has no current answer. No answer is created here.
        if (_monitoringDefinition.CurrentAnswer != null)
        {
          result = new EditableMonitoringAnswer(_monitoringDefinition.CurrentAnswer, this);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets label for codelist1 attributed to this monitoring definition.
    /// </summary>
    /// <returns>Label for codelist1 attributed to this monitoring definition.</returns>
    public async Task<string> GetCodelist1LabelAsync()
    {
      string result = null;
      // The label is a static business-layer value, so it is the same for every monitoring
      // definition.
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.Codelist1Label; });
      return result;
    }

    /// <summary>
    /// Gets label for codelist2 attributed to this monitoring definition.
    /// </summary>
    /// <returns>Label for codelist2 related with this monitoring definition.</returns>
    public async Task<string> GetCodelist2LabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.Codelist2Label; });
      return result;
    }

    /// <summary>
    /// Gets label for codelist3 attributed to this monitoring definition.
    /// </summary>
    /// <returns>Label for codelist3 related with this monitoring definition.</returns>
    public async Task<string> GetCodelist3LabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.Codelist3Label; });
      return result;
    }

    /// <summary>
    /// Gets label for codelist4 attributed to this monitoring definition.
    /// </summary>
    /// <returns>Label for codelist4 related with this monitoring definition.</returns>
    public async Task<string> GetCodelist4LabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.Codelist4Label; });
      return result;
    }

    /// <summary>
    /// Gets label for codelist5 attributed to this monitoring definition.
    /// </summary>
    /// <returns>Label for codelist5 related with this monitoring definition.</returns>
    public async Task<string> GetCodelist5LabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.Codelist5Label; });
      return result;
    }

    /// <summary>
    /// Gets label for codelist6 attributed to this monitoring definition.
    /// </summary>
    /// <returns>Label for codelist6 related with this monitoring definition.</returns>
    public async Task<string> GetCodelist6LabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.Codelist6Label; });
      return result;
    }

    /// <summary>
    /// Gets label for monitoring definition text field.
    /// </summary>
    /// <returns>The text of the label.</returns>
    public async Task<string> GetTextFieldLabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.TextFieldLabel; });
      return result;
    }

    /// <summary>
    /// Gets label for monitoring definition integer field.
    /// </summary>
    /// <returns>The text of the label.</returns>
    public async Task<string> GetIntegerFieldLabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.IntegerFieldLabel; });
      return result;
    }

    /// <summary>
    /// Gets label for monitoring definition decimal field.
    /// </summary>
    /// <returns>The text of the label.</returns>
    public async Task<string> GetDecimalFieldLabelAsync()
    {
      string result = null;
      await CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Monitorings.MonitoringDefinition.DecimalFieldLabel; });
      return result;
    }

    /// <summary>
    /// Gets value indicating whether this monitoring definition contains questions that needs to be answered manually.
    /// </summary>
    /// <returns>True if any of the questions need manual answer, otherwise false.</returns>
    public async Task<bool> ContainsManualQuestionAsync()
    {
      // Only plain questions count (static and action columns are excluded by GetQuestionsAsync).
      // A question is manual unless its data type is one of the five listed. An empty question
      // list gives false.
      return (await this.GetQuestionsAsync()).Any(x => x.DataType != MonitoringQuestionDataType.OutOfStock &&
                                                       x.DataType != MonitoringQuestionDataType.Facings &&
                                                       x.DataType != MonitoringQuestionDataType.Distribution &&
                                                       x.DataType != MonitoringQuestionDataType.ShelfLevelCompliance &&
                                                       x.DataType != MonitoringQuestionDataType.Price);
    }

    /// <summary>
    /// Gets the number of products that can be monitored.
    /// </summary>
    /// <returns>The number of products that can be monitored.</returns>
    public async Task<int> GetMonitoringProductsCountAsync()
    {
      int result = 0;
      await CustomTaskScheduler.Schedule(() => { result = _monitoringDefinition.GetMonitoringProductsCount(); });
      return result;
    }

    /// <summary>
    /// Builds list of available monitoring hierarchy types based on current metadata.
    /// </summary>
    /// <param name="formatter">Optional formatter to produce formatted monitoring hierarchy type elements.</param>
    /// <returns>List of available monitoring hierarchy types, never null.</returns>
    public async Task<List<MonitoringHierarchyTypeData>> GetAvailableHierarchyItemsAsync(IMonitoringHierarchyTypeFormatter formatter)
    {
      var factory = new Codelists.ProductCodelistsPresenterFactory();
      // The product codelist presenter supplies configured labels, which take priority over the
      // formatter's labels below.
      var productCodelistPresenter = await factory.CreateProductCodelistsPresenterAsync();
      // The user's configured default hierarchy decides which single codelist hierarchy, if any,
      // is offered.
      var defaultHierarchyType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();

      // None, Brand and Category are always offered. With a null formatter their labels are null,
      // which is how GetDefaultHierarchyTypeAsync calls this method, since it compares only the
      // types.
      var result = new List<MonitoringHierarchyTypeData> { new MonitoringHierarchyTypeData(MonitoringHierarchyType.None, formatter?.NoneLabel), new MonitoringHierarchyTypeData(MonitoringHierarchyType.Brand, formatter?.BrandLabel), new MonitoringHierarchyTypeData(MonitoringHierarchyType.Category, formatter?.CategoryLabel) };
      // At most one codelist entry is added. Any other configured type adds nothing, leaving just
      // the three fixed entries.
      switch (defaultHierarchyType)
      {
        case MonitoringHierarchyNodeType.Codelist1:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist1, productCodelistPresenter.Codelist1Label ?? formatter?.Codelist1Label));
          break;
        case MonitoringHierarchyNodeType.Codelist2:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist2, productCodelistPresenter.Codelist2Label ?? formatter?.Codelist2Label));
          break;
        case MonitoringHierarchyNodeType.Codelist3:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist3, productCodelistPresenter.Codelist3Label ?? formatter?.Codelist3Label));
          break;
        case MonitoringHierarchyNodeType.Codelist4:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist4, productCodelistPresenter.Codelist4Label ?? formatter?.Codelist4Label));
          break;
        case MonitoringHierarchyNodeType.Codelist5:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist5, productCodelistPresenter.Codelist5Label ?? formatter?.Codelist5Label));
          break;
        case MonitoringHierarchyNodeType.Codelist6:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist6, productCodelistPresenter.Codelist6Label ?? formatter?.Codelist6Label));
          break;
        case MonitoringHierarchyNodeType.Codelist7:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist7, productCodelistPresenter.Codelist7Label ?? formatter?.Codelist7Label));
          break;
        case MonitoringHierarchyNodeType.Codelist8:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist8, productCodelistPresenter.Codelist8Label ?? formatter?.Codelist8Label));
          break;
        case MonitoringHierarchyNodeType.Codelist9:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist9, productCodelistPresenter.Codelist9Label ?? formatter?.Codelist9Label));
          break;
        case MonitoringHierarchyNodeType.Codelist10:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist10, productCodelistPresenter.Codelist10Label ?? formatter?.Codelist10Label));
          break;
        case MonitoringHierarchyNodeType.Codelist11:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist11, productCodelistPresenter.Codelist11Label ?? formatter?.Codelist11Label));
          break;
        case MonitoringHierarchyNodeType.Codelist12:
          result.Add(new MonitoringHierarchyTypeData(MonitoringHierarchyType.Codelist12, productCodelistPresenter.Codelist12Label ?? formatter?.Codelist12Label));
          break;
      }

      return result;
    }

    /// <summary>
    /// Gets default type of hierarchy for this monitoring definition.
    /// </summary>
    /// <returns>Default type of hierarchy to be used for monitoring with this definition</returns>
    public async Task<MonitoringHierarchyType> GetDefaultHierarchyTypeAsync()
    {
      MonitoringHierarchyType selectedHierarchyType = MonitoringHierarchyType.None;
      // With no share-of-shelf question, the last hierarchy stored in settings is used. Otherwise
      // the user's configured default is used.
      if (await this.GetShareOfShelfCalculationQuestionAsync() == null)
      {
        string hierarchyTypeNumberAsString = ApplicationSettings.GetSettingAsString(DefaultHierarchySetting);
        if (!String.IsNullOrWhiteSpace(hierarchyTypeNumberAsString))
        {
          int hierarchyTypeNumber;
          // A blank or non-numeric setting keeps None. Any parsed integer is cast even if it names
          // no enum member; the availability check below catches that.
          if (int.TryParse(hierarchyTypeNumberAsString, out hierarchyTypeNumber))
          {
            selectedHierarchyType = (MonitoringHierarchyType)hierarchyTypeNumber;
          }
        }
      }
      else
      {
        var hierarchyType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();
        // The enum-to-enum cast keeps the underlying number, so MonitoringHierarchyNodeType and
        // MonitoringHierarchyType must keep matching values.
        selectedHierarchyType = (MonitoringHierarchyType)hierarchyType;
      }

      // Any choice not in the available list falls back to None. Example: a stored Codelist3 while
      // the user's configured default is Codelist5 is not offered, so None is returned.
      if ((await this.GetAvailableHierarchyItemsAsync(null)).FirstOrDefault(x => x.Type == selectedHierarchyType) == null)
      {
        selectedHierarchyType = MonitoringHierarchyType.None;
      }

      return selectedHierarchyType;
    }

    /// <summary>
    /// Marks current choice of hierarchy for this monitoring definition.
    /// </summary>
    /// <param name="hierarchyType">Hierarcy type to be stored.</param>
    public void SetLastUsedHierarchyType(MonitoringHierarchyType hierarchyType)
    {
      // Stored as the enum's integer text, which is the form GetDefaultHierarchyTypeAsync parses
      // back.
      string hierarchyTypeNumberAsString = ((int)hierarchyType).ToString();
      ApplicationSettings.SetSettingAsString(DefaultHierarchySetting, hierarchyTypeNumberAsString);
    }

    /// <summary>
    /// Gets the last chosen value of product column size.
    /// </summary>
    /// <returns>Last used value of product column size.</returns>
    public static int? GetProductColumnSize()
    {
      int productColumnSize;
      // A missing or non-numeric setting gives null rather than a default size.
      if (!int.TryParse(ApplicationSettings.GetSettingAsString(ProductColumnSizeKey), out productColumnSize))
      {
        return null;
      }

      return productColumnSize;
    }

    /// <summary>
    /// Sets the last chosen value of product column size for current monitoring answer.
    /// </summary>
    /// <param name="value">Last chosen value.</param>
    public static void SetProductColumnSize(int value)
    {
      ApplicationSettings.SetSettingAsString(ProductColumnSizeKey, value.ToString());
    }

    /// <summary>
    /// Gets monitoring question to calculate the share of shelf.
    /// </summary>
    /// <returns>Monitoring question to calculate the share of shelf</returns>
    public async Task<Questions.MonitoringQuestion> GetShareOfShelfCalculationQuestionAsync()
    {
      if (_sosCalculationQuestion == null)
      {
        Questions.MonitoringQuestion sosQuestion = null;
        // The decimal places are read before entering the scheduled delegate and passed into each
        // created question.
        int numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();
        await CustomTaskScheduler.Schedule(() =>
        {
          var blMonitoringQuestion = _monitoringDefinition.GetShareOfShelfCalculationQuestion();
          if (blMonitoringQuestion != null)
          {
            sosQuestion = Questions.MonitoringQuestion.Create(blMonitoringQuestion, numberOfDecimalPlaces);
          }
        });

        // Caches only a found question. A null result leaves the cache empty.
        _sosCalculationQuestion = sosQuestion;
      }

      return _sosCalculationQuestion;
    }

    /// <summary>
    /// Gets monotoring default value for codelist1.
    /// </summary>
    /// <returns>Monotoring default value for codelist1 if any, otherwise null.</returns>
    public async Task<Codelists.CodelistItem> GetCodelist1ValueAsync()
    {
      Codelists.CodelistItem result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        // Returns null when the definition has no default for this codelist.
        if (_monitoringDefinition.Codelist1Value != null)
        {
          result = new Codelists.CodelistItem(_monitoringDefinition.Codelist1Value);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets monotoring default value for codelist2.
    /// </summary>
    /// <returns>Monotoring default value for codelist2 if any, otherwise null.</returns>
    public async Task<Codelists.CodelistItem> GetCodelist2ValueAsync()
    {
      Codelists.CodelistItem result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        if (_monitoringDefinition.Codelist2Value != null)
        {
          result = new Codelists.CodelistItem(_monitoringDefinition.Codelist2Value);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets monotoring default value for codelist3.
    /// </summary>
    /// <returns>Monotoring default value for codelist3 if any, otherwise null.</returns>
    public async Task<Codelists.CodelistItem> GetCodelist3ValueAsync()
    {
      Codelists.CodelistItem result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        if (_monitoringDefinition.Codelist3Value != null)
        {
          result = new Codelists.CodelistItem(_monitoringDefinition.Codelist3Value);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets monotoring default value for codelist4.
    /// </summary>
    /// <returns>Monotoring default value for codelist4 if any, otherwise null.</returns>
    public async Task<Codelists.CodelistItem> GetCodelist4ValueAsync()
    {
      Codelists.CodelistItem result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        if (_monitoringDefinition.Codelist4Value != null)
        {
          result = new Codelists.CodelistItem(_monitoringDefinition.Codelist4Value);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets monotoring default value for codelist5.
    /// </summary>
    /// <returns>Monotoring default value for codelist5 if any, otherwise null.</returns>
    public async Task<Codelists.CodelistItem> GetCodelist5ValueAsync()
    {
      Codelists.CodelistItem result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        if (_monitoringDefinition.Codelist5Value != null)
        {
          result = new Codelists.CodelistItem(_monitoringDefinition.Codelist5Value);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets monotoring default value for codelist6.
    /// </summary>
    /// <returns>Monotoring default value for codelist6 if any, otherwise null.</returns>
    public async Task<Codelists.CodelistItem> GetCodelist6ValueAsync()
    {
      Codelists.CodelistItem result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        if (_monitoringDefinition.Codelist6Value != null)
        {
          result = new Codelists.CodelistItem(_monitoringDefinition.Codelist6Value);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets campaign information for current monitoring.
    /// </summary>
    /// <returns>Campaign information for current monitoring or null.</returns>
    public async Task<Campaign> GetCampaignAsync()
    {
      Campaign result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        // Returns null when no campaign is attached.
        if (_monitoringDefinition.Campaign != null)
        {
          result = new Campaign(_monitoringDefinition.Campaign);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets sales team information for current monitoring.
    /// </summary>
    /// <returns>Sales team information for current monitoring or null.</returns>
    public async Task<SalesTeam> GetSalesTeamAsync()
    {
      SalesTeam result = null;
      await CustomTaskScheduler.Schedule(() =>
      {
        // Returns null when no sales team is attached.
        if (_monitoringDefinition.SalesTeam != null)
        {
          result = new SalesTeam(_monitoringDefinition.SalesTeam);
        }
      });

      return result;
    }

    /// <summary>
    /// Gets collection of attachments for current monitoring.
    /// </summary>
    /// <returns>Collection of attachments for current monitoring.</returns>
    public async Task<CollectionPresenter<MonitoringAttachment>> GetAttachmentsAsync()
    {
      var attachments = new List<MonitoringAttachment>();
      // Not cached: attachments are reloaded and wrapped on every call.
      await CustomTaskScheduler.Schedule(() =>
      {
        var monitoringAttachments = _monitoringDefinition.Attachments;
        monitoringAttachments.LoadItems();
        foreach (var attachment in monitoringAttachments)
        {
          attachments.Add(new MonitoringAttachment(attachment));
        }
      });

      return new CollectionPresenter<MonitoringAttachment>(attachments);
    }

    /// <summary>
    /// Tests for equality to another object by monitoring definition internal id.
    /// </summary>
    /// <param name="obj">Another object.</param>
    /// <returns>True if equal, otherwise false.</returns>
    public override bool Equals(object obj)
    {
      bool equals = false;

      var toCompare = obj as MonitoringDefinition;
      if (toCompare != null)
      {
        // Starts from the inherited comparison. It is replaced by the internal id comparison only
        // when both sides have a business object. Non-MonitoringDefinition objects and null are
        // never equal.
        equals = base.Equals(obj);
        if (this.MonitoringDefinitionBl != null && toCompare.MonitoringDefinitionBl != null)
        {
          // Two wrappers around different business objects with the same internal id compare
          // equal.
          equals = this.MonitoringDefinitionBl.MonitoringDefinitionInternalId == toCompare.MonitoringDefinitionBl.MonitoringDefinitionInternalId;
        }
      }

      return equals;
    }

    /// <summary>
    /// Enumerates questions for current monitoring definition.
    /// </summary>
    /// <returns>Questions for current monitoring definition.</returns>
    internal async Task<CollectionPresenter<Questions.MonitoringQuestion>> GetQuestionsAsync()
    {
      // Built once, from items of type Question only, in the order the business layer returns
      // them.
      if (_questions == null)
      {
        var questions = new List<Questions.MonitoringQuestion>();
        // Decimal places are read before the scheduled delegate because they are awaited
        // asynchronously.
        int numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();
        await CustomTaskScheduler.Schedule(() =>
        {
          var monitoringQuestions = _monitoringDefinition.MonitoringQuestions;
          monitoringQuestions.LoadItems();
          foreach (var monitoringQuestion in monitoringQuestions)
          {
            if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.Question)
            {
              questions.Add(Questions.MonitoringQuestion.Create(monitoringQuestion, numberOfDecimalPlaces));
            }
          }
        });

        _questions = new CollectionPresenter<Questions.MonitoringQuestion>(questions);
      }

      return _questions;
    }

    /// <summary>
    /// Enumerates indepandant additional columns for current monitoring definition.
    /// </summary>
    /// <returns>Indepandant additional columns for current monitoring definition.</returns>
    internal async Task<CollectionPresenter<AdditionalColumn>> GetIndependantAdditionalColumnsAsync()
    {
      // Independent columns are the non-question items that precede the first question.
      if (_independAntadditionalColumns == null)
      {
        int numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();

        var additionalColumns = new List<AdditionalColumn>();
        await CustomTaskScheduler.Schedule(() =>
        {
          var monitoringQuestions = _monitoringDefinition.MonitoringQuestions;
          monitoringQuestions.LoadItems();
          foreach (var monitoringQuestion in monitoringQuestions)
          {
            // Loading stops at the first question. Example: the order ProductInfo, Action,
            // Question, ProductInfo yields two columns, and the trailing ProductInfo is ignored.
            if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.Question)
            {
              break;
            }
            else if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.ProductInfo)
            {
              // One product-info item gives one column, while a historical-answer item may give
              // several.
              additionalColumns.Add(Questions.StaticColumns.StaticColumn.CreateProductInfoStaticColumn(monitoringQuestion, numberOfDecimalPlaces));
            }
            else if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.HistoricalAnswerInfo)
            {
              additionalColumns.AddRange(Questions.StaticColumns.StaticColumn.CreateStaticColumnsFromHistoricalAnswers(monitoringQuestion));
            }
            else if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.Action)
            {
              var blActionColumn = (BusinessLayer.Monitorings.ActionColumn)monitoringQuestion;
              // In preview mode, actions that complete the monitoring are left out, so a preview
              // cannot be completed. All other actions are always kept.
              if (!this.PreviewMode ||
                   (blActionColumn.ActionType != BusinessLayer.Monitorings.ActionColumnType.CompleteMonitoring &&
                    blActionColumn.ActionType != BusinessLayer.Monitorings.ActionColumnType.CompleteMonitoringWithoutConfirmation))
              {
                additionalColumns.Add(Questions.ActionColumns.ActionColumn.CreateActionColumn(blActionColumn));
              }
            }
          }
        });

        _independAntadditionalColumns = new CollectionPresenter<AdditionalColumn>(additionalColumns);
      }

      return _independAntadditionalColumns;
    }

    /// <summary>
    /// Enumerates questions and additional columns for current monitoring definition.
    /// </summary>
    /// <returns>Questions and additional columns for current monitoring definition.</returns>
    internal async Task<CollectionPresenter<Questions.MonitoringQuestion>> GetQuestionsWithAdditionalColumnsAsync()
    {
      // Produces one ordered list in which questions are interleaved with their static and action
      // columns, exactly as the business layer orders them.
      if (_questionWithStaticColumns == null)
      {
        var questions = new List<Questions.MonitoringQuestion>();
        int numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();
        await CustomTaskScheduler.Schedule(() =>
        {
          var monitoringQuestions = _monitoringDefinition.MonitoringQuestions;
          monitoringQuestions.LoadItems();
          // Cleared before refilling, so the assignment mirrors only the items loaded here.
          _aditionalColumns.Clear();
          foreach (var monitoringQuestion in monitoringQuestions)
          {
            if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.Question)
            {
              questions.Add(Questions.MonitoringQuestion.Create(monitoringQuestion, numberOfDecimalPlaces));
            }
            else
            {
              // The list also holds static and action columns, so the owner is the last real
              // question added so far. It is null for items that appear before any question.
              var question = questions.LastOrDefault(x => x.BlMonitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.Question);
              // Each non-question item is recorded against its owning question. This happens even
              // for preview-skipped action columns and for item types not handled below.
              _aditionalColumns.Add(question?.BlMonitoringQuestion, monitoringQuestion);

              if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.ProductInfo)
              {
                questions.Add(Questions.StaticColumns.StaticColumn.CreateProductInfoStaticColumn(monitoringQuestion, numberOfDecimalPlaces));
              }
              else if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.HistoricalAnswerInfo)
              {
                questions.AddRange(Questions.StaticColumns.StaticColumn.CreateStaticColumnsFromHistoricalAnswers(monitoringQuestion));
              }
              else if (monitoringQuestion.Type == BusinessLayer.Monitorings.MonitoringQuestionType.Action)
              {
                // The Action type guarantees the business object is an ActionColumn. This cast
                // relies on that.
                var blActionColumn = (BusinessLayer.Monitorings.ActionColumn)monitoringQuestion;
                // Applies the same preview-mode exclusion of completing actions as
                // GetIndependantAdditionalColumnsAsync.
                if (!this.PreviewMode ||
                     (blActionColumn.ActionType != BusinessLayer.Monitorings.ActionColumnType.CompleteMonitoring &&
                      blActionColumn.ActionType != BusinessLayer.Monitorings.ActionColumnType.CompleteMonitoringWithoutConfirmation))
                {
                  questions.Add(Questions.ActionColumns.ActionColumn.CreateActionColumn(blActionColumn));
                }
              }
            }
          }
        });

        _questionWithStaticColumns = new CollectionPresenter<Questions.MonitoringQuestion>(questions);
      }

      return _questionWithStaticColumns;
    }

    /// <summary>
    /// Enumerates category questions for current monitoring definition.
    /// </summary>
    /// <returns>Category questions for current monitoring definition.</returns>
    internal async Task<CollectionPresenter<MonitoringCategoryQuestion>> GetCategoryQuestionsAsync()
    {
      // Built once per instance, keeping the business layer's order.
      if (_categoryQuestion == null)
      {
        var categoryQuestion = new List<MonitoringCategoryQuestion>();
        await CustomTaskScheduler.Schedule(() =>
        {
          var monitoringCategoryQuestion = _monitoringDefinition.MonitoringCategoryQuestions;
          monitoringCategoryQuestion.LoadItems();
          foreach (var monitoringCategoryQuestions in monitoringCategoryQuestion)
          {
            categoryQuestion.Add(MonitoringCategoryQuestion.Create(monitoringCategoryQuestions));
          }
        });

        _categoryQuestion = new CollectionPresenter<MonitoringCategoryQuestion>(categoryQuestion);
      }

      return _categoryQuestion;
    }

    /// <summary>
    /// Gets the additional columns.
    /// </summary>
    /// <returns>The <see cref="MonitoringStaticColumnAssignment"/> object</returns>
    internal async Task<MonitoringStaticColumnAssignment> GetAdditionalColumsAsync()
    {
      // Loading the question list is what fills _aditionalColumns, so it runs first when that list
      // has not been built yet.
      if (this._questionWithStaticColumns == null)
      {
        await this.GetQuestionsWithAdditionalColumnsAsync();
      }

      return this._aditionalColumns;
    }

    private BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollectionFilterBuilder CreateHistoricalMonitoringAnswerCollectionFilter(bool onlyMyAnswers)
    {
      var filter = new BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollectionFilterBuilder();
      // Without this flag, answers from all users are included.
      if (onlyMyAnswers)
      {
        filter.FilterMonitoringAnswersFilledBy(ApplicationSessionContext.Instance.CurrentUser.BlUser);
      }

      return filter;
    }
  }
}
