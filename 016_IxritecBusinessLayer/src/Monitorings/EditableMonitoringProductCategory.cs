/*
 * Represents one product category inside an editable monitoring answer and routes its reads and
 * writes to repositories and to the answer's storage proxy. Writes (answers, user actions, digital
 * merchandising values) first require the answer to be open for editing. They then go through the
 * lazily created category repository. Reads such as answers, sums, targets and validation results
 * skip that check. Target-exception counts use the answer's own repository instead. Child
 * categories load on first access as a collection scoped to this category's id and the same
 * answer.
 */
using System;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class EditableMonitoringProductCategory : ProductCategory
  {

    #region Fields

    /// <summary>
    /// Created on the first read of MonitoringProductCategoryChildren and reused afterwards. It
    /// queries only categories whose parent is this category.
    /// </summary>
    private readonly Lazy<EditableMonitoringProductCategoryCollection> _monitoringProductCategoryCollection;
    /// <summary>
    /// Created once on first use and shared by the setters and most getters.
    /// </summary>
    private readonly Lazy<MonitoringProductCategoryRepository> _monitoringProductCategoryRepository;
    /// <summary>
    /// Taken from the answer at construction, unlike the category repository. Only the
    /// target-exception counts use it.
    /// </summary>
    private readonly MonitoringAnswerRepository _monitoringAnswerRepository;

    /// <summary>
    /// Supplies the storage proxy and the edit-mode state checked before writes.
    /// </summary>
    private readonly EditableMonitoringAnswer _monitoringAnswer;

    #endregion

    #region Constructor

    internal EditableMonitoringProductCategory(int productCategoryInternalId, EditableMonitoringAnswer monitoringAnswer)
      : base(productCategoryInternalId)
    {
      _monitoringProductCategoryCollection = new Lazy<EditableMonitoringProductCategoryCollection>(
        () => new EditableMonitoringProductCategoryCollection(monitoringAnswer, productCategoryInternalId));
      _monitoringAnswer = monitoringAnswer;

      _monitoringProductCategoryRepository = new Lazy<MonitoringProductCategoryRepository>(() => new MonitoringProductCategoryRepository());
      _monitoringAnswerRepository = monitoringAnswer.GetMonitoringAnswerRepository();
    }

    #endregion

    #region Properties
    
    public EditableMonitoringProductCategoryCollection MonitoringProductCategoryChildren => _monitoringProductCategoryCollection.Value;

    internal MonitoringProductCategoryRepository MonitoringProductCategoryRepository => _monitoringProductCategoryRepository.Value;

    #endregion

    #region Internals

    /// <summary>
    /// Fetched from the answer on each access rather than cached, so every call uses whatever proxy
    /// the answer returns at that moment.
    /// </summary>
    internal EditableMonitoringAnswerStorageProxy MonitoringAnswerStorageProxy => _monitoringAnswer.GetMonitoringEditableAnswerStorageProxy();

    /// <summary>
    /// Throws InvalidOperationException when the answer is not open for editing, before the
    /// repository is created or called.
    /// </summary>
    internal void SetAnswerFromDigitalMerchandising(ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
    {
      CheckIsOpenEditMonitoringAnswer();

      _monitoringProductCategoryRepository.Value.SetAnswerFromDigitalMerchandising(MonitoringAnswerStorageProxy, ProductCategoryInternalId, question, answer);
    }
    #endregion

    #region Public functions

    /// <summary>
    /// A null answer is passed to the repository as is. The edit-mode check runs first, so a closed
    /// answer throws before anything is written.
    /// </summary>
    public void SetAnswer(FacingsMonitoringQuestion question, int? answer)
    {
      CheckIsOpenEditMonitoringAnswer();

      _monitoringProductCategoryRepository.Value.SetAnswer(MonitoringAnswerStorageProxy, this, question, answer);
    }

    public void SetAnswer(LinearSpaceMonitoringQuestion question, decimal? answer)
    {
      CheckIsOpenEditMonitoringAnswer();

      _monitoringProductCategoryRepository.Value.SetAnswer(MonitoringAnswerStorageProxy, this, question, answer);
    }

    /// <summary>
    /// Targets are read straight from the storage proxy without the edit-mode check, so they are
    /// available while the answer is not open.
    /// </summary>
    public ShareOfShelfMonitoringTarget GetTarget(ShareOfShelfMonitoringCategoryQuestion question)
    {
      return MonitoringAnswerStorageProxy.GetShareOfShelfMonitoringTarget(this, question);
    }


    public OutOfStockMonitoringTarget GetTarget(OutOfStockMonitoringQuestion question)
    {
      return MonitoringAnswerStorageProxy.GetOutOfStockMonitoringTarget(this, question);
    }

    public DistributionMonitoringTarget GetTarget(DistributionMonitoringQuestion question)
    {
      return MonitoringAnswerStorageProxy.GetDistributionMonitoringTarget(this, question);
    }

    /// <summary>
    /// The question comes from the exception object, so the user action is stored against the
    /// question that exception carries, for this category's id.
    /// </summary>
    public void SetUserAction(ShareOfShelfMonitoringTargetException monitoringTargetException, Codelists.CodelistItem userAction)
    {
      CheckIsOpenEditMonitoringAnswer();

      _monitoringProductCategoryRepository.Value.SetUserAction(MonitoringAnswerStorageProxy, ProductCategoryInternalId, monitoringTargetException.ShareOfShelfMonitoringCategoryQuestion, userAction);
    }

    public void SetUserAction(DistributionMonitoringTargetException monitoringTargetException, Codelists.CodelistItem userAction)
    {
      CheckIsOpenEditMonitoringAnswer();

      _monitoringProductCategoryRepository.Value.SetUserAction(MonitoringAnswerStorageProxy, ProductCategoryInternalId, monitoringTargetException.DistributionMonitoringQuestion, userAction);
    }

    public void SetUserAction(OutOfStockMonitoringTargetException monitoringTargetException, Codelists.CodelistItem userAction)
    {
      CheckIsOpenEditMonitoringAnswer();
      _monitoringProductCategoryRepository.Value.SetUserAction(MonitoringAnswerStorageProxy, ProductCategoryInternalId, monitoringTargetException.OutOfStockMonitoringQuestion, userAction);
    }

    /// <summary>
    /// Asks the repository for a sum over bool answers equal to the answer argument, chosen by the
    /// preferred answer type. The result is nullable, so callers must handle null.
    /// </summary>
    public int? GetAnswerSum(DistributionMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool answer)
    {
      return _monitoringProductCategoryRepository.Value.GetBoolAnswerSum(MonitoringAnswerStorageProxy, this, question, preferedMonitoringAnswerType, answer);
    }

    public int? GetAnswerSum(OutOfStockMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool answer)
    {
      return _monitoringProductCategoryRepository.Value.GetBoolAnswerSum(MonitoringAnswerStorageProxy, this, question, preferedMonitoringAnswerType, answer);
    }

    public int? GetAnswerSum(FacingsMonitoringQuestion question, PreferedMonitoringAnswerType preferedMonitoringAnswerType)
    {
      return _monitoringProductCategoryRepository.Value.GetIntAnswerSum(MonitoringAnswerStorageProxy, this, question, preferedMonitoringAnswerType);
    }

    /// <summary>
    /// Reads the stored value for this category id. No edit-mode check applies to reads.
    /// </summary>
    public decimal? GetAnswer(DistributionMonitoringQuestion question)
    {
      return _monitoringProductCategoryRepository.Value.GetAnswer(MonitoringAnswerStorageProxy, ProductCategoryInternalId, question);
    }

    public decimal? GetAnswer(OutOfStockMonitoringQuestion question)
    {
      return _monitoringProductCategoryRepository.Value.GetAnswer(MonitoringAnswerStorageProxy, ProductCategoryInternalId, question);
    }

    public decimal? GetAnswer(ShareOfShelfMonitoringCategoryQuestion question)
    {
      return _monitoringProductCategoryRepository.Value.GetAnswer(MonitoringAnswerStorageProxy, ProductCategoryInternalId, question);
    }

    public int? GetAnswer(FacingsMonitoringQuestion question)
    {
      return _monitoringProductCategoryRepository.Value.GetAnswer(MonitoringAnswerStorageProxy, ProductCategoryInternalId, question);
    }

    public decimal? GetAnswer(LinearSpaceMonitoringQuestion question)
    {
      return _monitoringProductCategoryRepository.Value.GetAnswer(MonitoringAnswerStorageProxy, ProductCategoryInternalId, question);
    }

    /// <summary>
    /// Counted by the answer repository from the question and this category id alone; the storage
    /// proxy is not involved.
    /// </summary>
    public int GetTargetExceptionCountOfSubtree(FacingsMonitoringQuestion question)
    {
      return _monitoringAnswerRepository.GetTargetExceptionCount(question, ProductCategoryInternalId);
    }

    public int GetTargetExceptionCountOfSubtree(ShareOfShelfMonitoringCategoryQuestion monitoringCategoryQuestion)
    {
      return _monitoringAnswerRepository.GetTargetExceptionCount(monitoringCategoryQuestion, ProductCategoryInternalId);
    }

    public int GetTargetExceptionCountOfSubtree(OutOfStockMonitoringQuestion question)
    {
      return _monitoringAnswerRepository.GetTargetExceptionCount(question, ProductCategoryInternalId);
    }

    public int GetTargetExceptionCountOfSubtree(DistributionMonitoringQuestion question)
    {
      return _monitoringAnswerRepository.GetTargetExceptionCount(question, ProductCategoryInternalId);
    }

    /// <summary>
    /// Passes the whole category object rather than only its id. The second overload also passes an
    /// answered flag and a question.
    /// </summary>
    public int GetProductCountOfSubtree()
    {
      return _monitoringProductCategoryRepository.Value.GetProductCountOfSubtree(MonitoringAnswerStorageProxy, this);
    }

    public int GetProductCountOfSubtree(bool isAnswered, MonitoringQuestion monitoringQuestion)
    {
      return _monitoringProductCategoryRepository.Value.GetProductCountOfSubtree(MonitoringAnswerStorageProxy, this, isAnswered, monitoringQuestion);
    }


    /// <summary>
    /// Validation results come from the storage proxy, keyed by category id; totalSpace is handed
    /// through unchanged.
    /// </summary>
    public MonitoringQuestionValidation Validate(MonitoringQuestion question, decimal totalSpace)
    {
      return MonitoringAnswerStorageProxy.GetQuestionCategoryValidationResult(question, ProductCategoryInternalId, totalSpace);
    }

    public MonitoringAnswerValidation GetCategoryValidationResult()
    {
      return MonitoringAnswerStorageProxy.GetCategoryNodeValidationResult(ProductCategoryInternalId);
    }

    public MonitoringAnswerValidation GetSubCategoriesValidationResult()
    {
      return MonitoringAnswerStorageProxy.GetCategorySubNodesValidationResult(ProductCategoryInternalId);
    }

    public MonitoringAnswerValidation GetCategoryProductsValidationResult()
    {
      return MonitoringAnswerStorageProxy.GetCategoryProductsValidationResult(ProductCategoryInternalId);
    }


    #endregion

    /// <summary>
    /// Guard shared by the writing methods. It reads IsOpenEdit through the proxy's answer and
    /// throws InvalidOperationException when that is false.
    /// </summary>
    private void CheckIsOpenEditMonitoringAnswer()
    {
      if (!MonitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
      { throw new InvalidOperationException("Monitoring answer is not in edit mode."); }
    }
  }
}
