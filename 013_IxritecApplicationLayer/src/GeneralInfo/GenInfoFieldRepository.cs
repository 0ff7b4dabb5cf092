/*
 * Turns business-layer general-info entries into UI field objects and arranges them into display
 * groups. GetGenInfoGroups walks a collection and sends each entry through AddGenifoToGroup to
 * either GetReadOnlyField or GetField, which switch on the entry type to build a read-only or an
 * editable field. Editable fields get delegates that capture the business entry: a revert delegate
 * that writes the answer directly, a save delegate that writes it through CustomTaskScheduler,
 * and, for lookup types, a search or option-loading delegate. Edits therefore land in the same
 * objects that were passed in, while the class itself holds no fields between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Customers.Filters;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.GeneralInfo;

namespace Ixritec.ApplicationLayer.GeneralInfo
{
  class GenInfoFieldRepository
  {
    /// <summary>
    /// Consecutive entries with the same non-empty Group share one group, and a name that reappears
    /// after another group starts a separate group. For example, groups A, A, B, A, empty give
    /// A(2), B(1), A(1) and then the unnamed group(1). When isReadOnly is true every entry is
    /// read-only; otherwise each entry's own IsReadOnly flag decides.
    /// </summary>
    internal CollectionPresenter<FieldGroup> GetGenInfoGroups(GenInfoCollection loadedGenInfoCollection, bool isReadOnly = false)
    {
      var groups = new List<Tuple<string, List<FieldBase>>>();
      string previousGroupName = null;
      // Entries with a null or empty Group all collect here, wherever they appear in the input
      // order.
      var unnamedGroup = new Tuple<string, List<FieldBase>>(null, new List<FieldBase>());
      Tuple<string, List<FieldBase>> currentGroup = null;

      foreach (var genInfo in loadedGenInfoCollection)
      {
        if (string.IsNullOrEmpty(genInfo.Group))
        {
          this.AddGenifoToGroup(isReadOnly, genInfo, unnamedGroup);
        }
        else
        {
          // A new group is kept only if its first entry yields a field. If the read-only builder
          // returns null for an empty answer, previousGroupName is not updated, so the next entry
          // with that name starts a fresh group. For example, A(empty) followed by A(value) gives
          // one group A with one field.
          if (previousGroupName != genInfo.Group)
          {
            var newGroup = new Tuple<string, List<FieldBase>>(genInfo.Group, new List<FieldBase>());
            this.AddGenifoToGroup(isReadOnly, genInfo, newGroup);

            if (newGroup.Item2.Count > 0)
            {
              currentGroup = newGroup;
              groups.Add(currentGroup);
              previousGroupName = genInfo.Group;
            }
          }
          else
          {
            // currentGroup is non-null here because previousGroupName is only ever set in the same
            // step that assigns currentGroup.
            this.AddGenifoToGroup(isReadOnly, genInfo, currentGroup);
          }
        }
      }

      // The unnamed group is added only when it holds fields, and always after all named groups.
      if (unnamedGroup.Item2.Count > 0)
      {
        groups.Add(unnamedGroup);
      }

      // Each tuple becomes a FieldGroup whose name is null for the unnamed group. ToList builds
      // the whole list before the presenter receives it.
      return new CollectionPresenter<FieldGroup>(groups.Select(x =>
      {
        return new FieldGroup(x.Item1, new CollectionPresenter<FieldBase>(x.Item2));
      }).ToList());

    }

    /// <summary>
    /// Builds a read-only field even when the entry itself is editable, and returns null when the
    /// entry has no answer.
    /// </summary>
    internal FieldBase GetReadOnlyField(BusinessLayer.GeneralInfo.GenInfo geninfo)
    {
      return this.GetReadOnlyBaseField(geninfo);
    }

    /// <summary>
    /// Chooses by the entry's own IsReadOnly flag. A read-only entry may yield null, while an
    /// editable entry always yields a field.
    /// </summary>
    internal Core.Fields.FieldBase GetField(BusinessLayer.GeneralInfo.GenInfo geninfo)
    {
      FieldBase field;
      if (geninfo.IsReadOnly)
      {
        field = this.GetReadOnlyBaseField(geninfo);
      }
      else
      {
        field = this.GetEditableBaseField(geninfo);
      }

      return field;
    }

    /// <summary>
    /// The cast in each case assumes Type matches the entry's concrete subclass. Each case returns
    /// null when there is nothing to show: null or empty text, no date, decimal or logical value,
    /// no customer, contact, product or option, or an empty ManyFromMany list. Any other type value
    /// throws NotSupportedException.
    /// </summary>
    private FieldBase GetReadOnlyBaseField(BusinessLayer.GeneralInfo.GenInfo geninfo)
    {
      FieldBase field;

      switch ((GenInfoType)geninfo.Type)
      {
        case GenInfoType.Text:
          var textValue = ((GenInfoOfTypeText)geninfo).Answer;
          field = string.IsNullOrEmpty(textValue) ? null : new TextField(textValue, TextFieldName.GenInfo);
          break;
        case GenInfoType.Date:
          var dateTimeValue = ((GenInfoOfTypeDate)geninfo).Answer;
          field = dateTimeValue.HasValue ? new DateField(dateTimeValue, DateFieldName.GenInfo) : null;
          break;
        case GenInfoType.Customer:
          var blCustomerValue = ((GenInfoOfTypeCustomer)geninfo).Answer;
          var customerValue = blCustomerValue != null ? new Customers.Customer(blCustomerValue) : null;
          field = customerValue != null ? new OneFromManyField<Customer>(customerValue, OneFromManyFieldName.CustomerGenInfo) : null;
          break;
        case GenInfoType.Contact:
          var blContactValue = ((GenInfoOfTypeContact)geninfo).Answer;
          var contactValue = blContactValue != null ? new CustomerContact(blContactValue, null) : null;
          field = contactValue != null ? new OneFromManyField<CustomerContact>(contactValue, OneFromManyFieldName.ContactGenInfo) : null;
          break;
        case GenInfoType.Product:
          var blProductValue = ((GenInfoOfTypeProduct)geninfo).Answer;
          var productValue = blProductValue != null ? new Products.Product(blProductValue) : null;
          field = productValue != null ? new OneFromManyField<Product>(productValue, OneFromManyFieldName.ProductGenInfo) : null;
          break;
        case GenInfoType.Decimal:
          var decimalValue = ((GenInfoOfTypeDecimal)geninfo).Answer;
          field = decimalValue.HasValue ? new DecimalField(decimalValue, DecimalFieldName.GenInfo) : null;
          break;
        case GenInfoType.ManyFromMany:
          List<GenInfoAnswerOption> answersValue = this.GetGenInfoAnswerOptions(((GenInfoOfTypeManyFromMany)geninfo).Answer);
          // GetGenInfoAnswerOptions returns an empty list for an empty answer, and the Any check
          // turns that into a null field.
          field = answersValue != null && answersValue.Any() ? new ManyFromManyField<GenInfoAnswerOption>(answersValue, ManyFromManyFieldName.GenInfo) : null;
          break;
        case GenInfoType.OneFromMany:
          var blGenInfoAnswerOptionValue = ((GenInfoOfTypeOneFromMany)geninfo).Answer;
          var genInfoAnswerOptionValue = blGenInfoAnswerOptionValue != null ? new GenInfoAnswerOption(blGenInfoAnswerOptionValue) : null;
          field = genInfoAnswerOptionValue != null ? new OneFromManyField<GenInfoAnswerOption>(genInfoAnswerOptionValue, OneFromManyFieldName.OneFromManyGenInfo) : null;
          break;
        case GenInfoType.Logical:
          var booleanValue = ((GenInfoOfTypeLogical)geninfo).Answer;
          field = booleanValue.HasValue ? new LogicalField(booleanValue, LogicalFieldName.GenInfo) : null;
          break;
        default:
          throw new System.NotSupportedException($"No supported geninfo type {geninfo.Type}");
      }

      // Label and Id are copied only when a field was built, because a null result means the entry
      // is skipped.
      if (field != null)
      {
        field.Label = geninfo.Description;
        field.Id = geninfo.GenInfoInternalId;
      }

      return field;
    }

    /// <summary>
    /// Unlike the read-only builder, this always returns a field, even when the answer is empty, so
    /// editable entries always appear in their group. Each field receives the current answer, a
    /// field name, null, a revert delegate, a save delegate and type-specific extras.
    /// </summary>
    private FieldBase GetEditableBaseField(BusinessLayer.GeneralInfo.GenInfo geninfo)
    {
      FieldBase field;
      switch ((GenInfoType)geninfo.Type)
      {
        case GenInfoType.Text:
          var genInfoOfTypeText = ((GenInfoOfTypeText)geninfo);
          // MaxLength from the business entry is passed on to the text field.
          field = new TextEditableField(genInfoOfTypeText.Answer, TextFieldName.GenInfo, null, value => RevertTextGenInfo(genInfoOfTypeText, value), value => this.SaveTextGenInfo(genInfoOfTypeText, value), genInfoOfTypeText.MaxLength);
          break;
        case GenInfoType.Date:
          var genInfoOfTypeDate = ((GenInfoOfTypeDate)geninfo);
          field = new DateEditableField(genInfoOfTypeDate.Answer, DateFieldName.GenInfo, null, value => RevertDateGenInfo(genInfoOfTypeDate, value), value => this.SaveDateGenInfo(genInfoOfTypeDate, value), true);
          break;
        case GenInfoType.Customer:
          var genInfoOfTypeCustomer = ((GenInfoOfTypeCustomer)geninfo);
          // The current business customer is wrapped for display. The search delegate forwards
          // text, start index and length to GetCustomerPossibleValuesAsync.
          field = new OneFromManySearchEditableField<Customer>(genInfoOfTypeCustomer.Answer != null ? new Customer(genInfoOfTypeCustomer.Answer) : null, OneFromManyFieldName.CustomerGenInfo, OneFromManySearchFieldName.CustomerGenInfo, null, value => RevertCustomerGenInfo(genInfoOfTypeCustomer, value), value => this.SaveCustomerGenInfo(genInfoOfTypeCustomer, value), (searchText, startIndex, length) => this.GetCustomerPossibleValuesAsync(searchText, startIndex, length));
          break;
        case GenInfoType.Contact:
          var genInfoOfTypeContact = ((GenInfoOfTypeContact)geninfo);
          field = new OneFromManySearchEditableField<CustomerContact>(genInfoOfTypeContact.Answer != null ? new CustomerContact(genInfoOfTypeContact.Answer, null) : null, OneFromManyFieldName.ContactGenInfo, OneFromManySearchFieldName.ContactGenInfo, null, value => RevertCustomerContactGenInfo(genInfoOfTypeContact, value), value => this.SaveCustomerContactGenInfo(genInfoOfTypeContact, value), (searchText, startIndex, length) => this.GetCustomerContactPossibleValuesAsync(searchText, startIndex, length));
          break;
        case GenInfoType.Product:
          var genInfoOfTypeProduct = ((GenInfoOfTypeProduct)geninfo);
          field = new OneFromManySearchEditableField<Product>(genInfoOfTypeProduct.Answer != null ? new Product(genInfoOfTypeProduct.Answer) : null, OneFromManyFieldName.ProductGenInfo, OneFromManySearchFieldName.ProductGenInfo, null, value => RevertProductGenInfo(genInfoOfTypeProduct, value), value => this.SaveProductGenInfo(genInfoOfTypeProduct, value), (searchText, startIndex, length) => this.GetProductPossibleValuesAsync(searchText, startIndex, length));
          break;
        case GenInfoType.Decimal:
          var genInfoOfTypeDecimal = ((GenInfoOfTypeDecimal)geninfo);
          // Digit count, decimal places and allowed ranges come from the business entry. The
          // ranges are converted eagerly by GetAllowedRanges.
          field = new DecimalEditableField(genInfoOfTypeDecimal.Answer, DecimalFieldName.GenInfo, null, value => RevertDecimalGenInfo(genInfoOfTypeDecimal, value), value => this.SaveDecimalGenInfo(genInfoOfTypeDecimal, value), genInfoOfTypeDecimal.NumberOfDigits, genInfoOfTypeDecimal.NumberOfDecimalPlaces, true, GetAllowedRanges(genInfoOfTypeDecimal));
          break;
        case GenInfoType.ManyFromMany:
          var genInfoOfTypeManyFromMany = ((GenInfoOfTypeManyFromMany)geninfo);
          // The selected options are converted now, while the full option list is loaded lazily
          // through GetManyFromManyOptions only when the field asks for it.
          field = new ManyFromManyEditableField<GenInfoAnswerOption>(this.GetGenInfoAnswerOptions(genInfoOfTypeManyFromMany.Answer), ManyFromManyFieldName.GenInfo, null, value => RevertManyFromManyGenInfo(genInfoOfTypeManyFromMany, value), value => this.SaveManyFromManyGenInfo(genInfoOfTypeManyFromMany, value), () => this.GetManyFromManyOptions(genInfoOfTypeManyFromMany));
          break;
        case GenInfoType.OneFromMany:
          var genInfoOfTypeOneFromMany = ((GenInfoOfTypeOneFromMany)geninfo);
          var blGenInfoAnswerOption = genInfoOfTypeOneFromMany.Answer;
          // Possible answers are loaded on demand through GetOneFromManyGenInfoPossibleAnswers
          // rather than at build time.
          field = new OneFromManyEditableField<GenInfoAnswerOption>(blGenInfoAnswerOption != null ? new GenInfoAnswerOption(blGenInfoAnswerOption) : null, OneFromManyFieldName.OneFromManyGenInfo, null, value => RevertOneFromManyGenInfo(genInfoOfTypeOneFromMany, value), value => this.SaveOneFromManyGenInfo(genInfoOfTypeOneFromMany, value), () => this.GetOneFromManyGenInfoPossibleAnswers(genInfoOfTypeOneFromMany));
          break;
        case GenInfoType.Logical:
          var genInfoOfTypeLogical = ((GenInfoOfTypeLogical)geninfo);
          field = new LogicalEditableField(genInfoOfTypeLogical.Answer, LogicalFieldName.GenInfo, null, value => RevertLogicalGenInfo(genInfoOfTypeLogical, value), value => this.SaveLogicalGenInfo(genInfoOfTypeLogical, value), true);
          break;
        default:
          throw new NotSupportedException($"No supported geninfo type {geninfo.Type}");
      }

      field.Label = geninfo.Description;
      field.Id = geninfo.GenInfoInternalId;

      return field;
    }

    /// <summary>
    /// Wraps each business range in an Infrastructure.Range. ToList evaluates them immediately, so
    /// later changes to AllowedRanges are not seen by the field.
    /// </summary>
    private static CollectionPresenter<Infrastructure.Range<decimal>> GetAllowedRanges(GenInfoOfTypeDecimal genInfoOfTypeDecimal)
    {
      return new CollectionPresenter<Infrastructure.Range<decimal>>(genInfoOfTypeDecimal.AllowedRanges.Select(x => new Infrastructure.Range<decimal>(x)).ToList());
    }

    /// <summary>
    /// The save methods convert the presentation value back to its business object, with null
    /// clearing the answer, and perform the assignment inside CustomTaskScheduler.Schedule before
    /// the returned task completes.
    /// </summary>
    private async Task SaveOneFromManyGenInfo(GenInfoOfTypeOneFromMany genInfo, GenInfoAnswerOption option)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = option != null ? option.BlGenInfoAnswerOption : null;
      });
    }

    private async Task SaveManyFromManyGenInfo(GenInfoOfTypeManyFromMany genInfo, IEnumerable<GenInfoAnswerOption> options)
    {
      IEnumerable<BusinessLayer.GeneralInfo.GenInfoAnswerOption> blOptions = null;
      if (options != null)
      {
        // Select is deferred, so Answer receives a query over options that is evaluated when it is
        // enumerated. The revert path materializes its result with ToList instead.
        blOptions = options.Select(x => x.BlGenInfoAnswerOption);
      }

      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = blOptions;
      });
    }

    private async Task SaveTextGenInfo(GenInfoOfTypeText genInfo, string text)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = text;
      });
    }

    private async Task SaveCustomerGenInfo(GenInfoOfTypeCustomer genInfo, Customer customer)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = customer != null ? customer.BlCustomer : null;
      });
    }

    private async Task SaveCustomerContactGenInfo(GenInfoOfTypeContact genInfo, CustomerContact customerContact)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = customerContact != null ? customerContact.BlCustomerContact : null;
      });
    }

    private async Task SaveProductGenInfo(GenInfoOfTypeProduct genInfo, Product product)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = product != null ? product.BlProduct : null;
      });
    }

    private async Task SaveDateGenInfo(GenInfoOfTypeDate genInfo, DateTime? date)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = date;
      });
    }

    private async Task SaveDecimalGenInfo(GenInfoOfTypeDecimal genInfo, decimal? number)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = number;
      });
    }

    private async Task SaveLogicalGenInfo(GenInfoOfTypeLogical genInfo, bool? value)
    {
      await CustomTaskScheduler.Schedule(() =>
      {
        genInfo.Answer = value;
      });
    }

    /// <summary>
    /// PossibleAnswers is read and wrapped inside the scheduled work. The empty list created first
    /// is replaced by that result before the presenter is built.
    /// </summary>
    private async Task<CollectionPresenter<GenInfoAnswerOption>> GetOneFromManyGenInfoPossibleAnswers(GenInfoOfTypeOneFromMany genInfo)
    {
      var options = new List<GenInfoAnswerOption>();
      await CustomTaskScheduler.Schedule(() =>
      {
        options = genInfo.PossibleAnswers.Select(genInfoAnswerOption => new GenInfoAnswerOption(genInfoAnswerOption)).ToList();
      });

      return new CollectionPresenter<GenInfoAnswerOption>(options);
    }

    /// <summary>
    /// Wraps each business option one by one, and an empty answer gives an empty list. The answer
    /// must not be null, because foreach enumerates it directly.
    /// </summary>
    private List<GenInfoAnswerOption> GetGenInfoAnswerOptions(IEnumerable<BusinessLayer.GeneralInfo.GenInfoAnswerOption> answer)
    {
      var answerOptions = new List<GenInfoAnswerOption>();
      foreach (var a in answer)
      {
        answerOptions.Add(new GenInfoAnswerOption(a));
      }
      return answerOptions;
    }

    /// <summary>
    /// A fresh presenter is created for every search, filtered by full text, with no user. A null
    /// startIndex becomes 0 and a null length becomes the whole count, so with 40 customers and
    /// both null the call requests (0, 40).
    /// </summary>
    private async Task<CollectionPresenter<Customer>> GetCustomerPossibleValuesAsync(string searchText, int? startIndex, int? length)
    {
      var customerPresenter = new CustomerPresenter();
      customerPresenter.SetCustomerFulltext(searchText);
      var customers = await customerPresenter.GetAvailableCustomersAsync((Users.User)null);
      return await customers.GetCustomersAsync(startIndex ?? 0, length ?? customers.Count);
    }

    /// <summary>
    /// The contact filter is set with the search text and an empty filter list before contacts are
    /// fetched. Paging defaults work as in the customer search.
    /// </summary>
    private async Task<CollectionPresenter<CustomerContact>> GetCustomerContactPossibleValuesAsync(string searchText, int? startIndex, int? length)
    {
      var customerContactPresenter = new CustomerContactPresenter();
      await customerContactPresenter.SetCustomerContactFilterAsync(searchText, new List<CustomerContactFilter>());
      var customerContacts = await customerContactPresenter.GetCustomerContactsAsync(false);
      return await customerContacts.GetCustomerContactsAsync(startIndex ?? 0, length ?? customerContacts.Count);
    }

    /// <summary>
    /// All available product filters are loaded first and then applied together with the search
    /// text. The page defaults to the full filtered count.
    /// </summary>
    private async Task<CollectionPresenter<Product>> GetProductPossibleValuesAsync(string searchText, int? startIndex, int? length)
    {
      var productPresenter = new ProductPresenter();
      var filters = await productPresenter.GetAvailableProductFiltersAsync();
      await productPresenter.SetProductsFiltersAsync(searchText, filters);
      var totalProducts = await productPresenter.GetProductCollectionAsync();
      return await totalProducts.GetProductsAsync(startIndex ?? 0, length ?? totalProducts.Count);
    }

    /// <summary>
    /// Builds the option list the same way as GetOneFromManyGenInfoPossibleAnswers, but from a
    /// ManyFromMany entry.
    /// </summary>
    private async Task<CollectionPresenter<GenInfoAnswerOption>> GetManyFromManyOptions(GenInfoOfTypeManyFromMany genInfo)
    {
      var options = new List<GenInfoAnswerOption>();
      await CustomTaskScheduler.Schedule(() =>
      {
        options = genInfo.PossibleAnswers.Select(genInfoAnswerOption => new GenInfoAnswerOption(genInfoAnswerOption)).ToList();
      });

      return new CollectionPresenter<GenInfoAnswerOption>(options);
    }

    /// <summary>
    /// The revert methods are static and assign synchronously without the scheduler. They use the
    /// same null-to-null conversions as the matching save methods.
    /// </summary>
    private static void RevertOneFromManyGenInfo(GenInfoOfTypeOneFromMany geninfo, GenInfoAnswerOption value)
    {
      geninfo.Answer = value != null ? value.BlGenInfoAnswerOption : null;
    }

    private static void RevertManyFromManyGenInfo(GenInfoOfTypeManyFromMany geninfo, IEnumerable<GenInfoAnswerOption> values)
    {
      List<BusinessLayer.GeneralInfo.GenInfoAnswerOption> blValues = null;
      if (values != null)
      {
        // ToList materializes the selection, so the business answer no longer depends on the
        // caller's sequence.
        blValues = values.Select(x => x.BlGenInfoAnswerOption).ToList();
      }

      geninfo.Answer = blValues;
    }

    private static void RevertTextGenInfo(GenInfoOfTypeText geninfo, string value)
    {
      geninfo.Answer = value;
    }

    private static void RevertDecimalGenInfo(GenInfoOfTypeDecimal geninfo, decimal? value)
    {
      geninfo.Answer = value;
    }

    private static void RevertDateGenInfo(GenInfoOfTypeDate geninfo, DateTime? value)
    {
      geninfo.Answer = value;
    }

    private static void RevertLogicalGenInfo(GenInfoOfTypeLogical geninfo, bool? value)
    {
      geninfo.Answer = value;
    }

    private static void RevertCustomerGenInfo(GenInfoOfTypeCustomer geninfo, Customer value)
    {
      geninfo.Answer = value != null ? value.BlCustomer : null;
    }

    private static void RevertCustomerContactGenInfo(GenInfoOfTypeContact geninfo, CustomerContact value)
    {
      geninfo.Answer = value != null ? value.BlCustomerContact : null;
    }

    private static void RevertProductGenInfo(GenInfoOfTypeProduct geninfo, Product value)
    {
      geninfo.Answer = value != null ? value.BlProduct : null;
    }

    /// <summary>
    /// Fields that come back null are dropped, which only happens on the read-only path when an
    /// entry has no answer.
    /// </summary>
    private void AddGenifoToGroup(bool isReadOnly, BusinessLayer.GeneralInfo.GenInfo genInfo, Tuple<string, List<FieldBase>> group)
    {
      var field = isReadOnly ? this.GetReadOnlyField(genInfo) : this.GetField(genInfo);
      if (field != null)
      {
        group.Item2.Add(field);
      }
    }
  }
}
