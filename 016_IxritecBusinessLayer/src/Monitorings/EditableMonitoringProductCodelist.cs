/*
 * Exposes one codelist item within an editable monitoring answer: its answers, validation results
 * and product counts. Reads go through a lazily created codelist repository or the answer's
 * storage proxy. Writes first check that the answer is open for editing and throw otherwise. Calls
 * identify the item by the inherited CodelistInternalId and CodelistItemInternalId.
 */
using System;
using Ixritec.BusinessLayer.Monitorings.Repository;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class EditableMonitoringProductCodelist : Codelists.CodelistItem
  {

    #region Fields

    /// <summary>
    /// Created on first use and reused for every later call.
    /// </summary>
    private readonly Lazy<MonitoringProductCodelistRepository> _repository;
    private readonly EditableMonitoringAnswer _monitoringAnswer;

    #endregion

    #region Constructor

    internal EditableMonitoringProductCodelist(int clId, int clKey, EditableMonitoringAnswer answer)
      : base(clId, clKey)
    {
      _repository = new Lazy<MonitoringProductCodelistRepository>(() => new MonitoringProductCodelistRepository());
      _monitoringAnswer = answer;
    }

    #endregion

    #region Internals

    /// <summary>
    /// Fetched again from the answer on every access.
    /// </summary>
    internal EditableMonitoringAnswerStorageProxy MonitoringAnswerStorageProxy => _monitoringAnswer.GetMonitoringEditableAnswerStorageProxy();

    #endregion

    #region Methods

    public decimal? GetAnswer(ShareOfShelfMonitoringCategoryQuestion question)
    {
      return _repository.Value.GetAnswer(MonitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question);
    }

    public int? GetAnswer(FacingsMonitoringQuestion question)
    {
      return _repository.Value.GetAnswer(MonitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question);
    }

    public decimal? GetAnswer(LinearSpaceMonitoringQuestion question)
    {
      return _repository.Value.GetAnswer(MonitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question);
    }

    /// <summary>
    /// The edit-mode check runs before the repository is created or called, so a closed answer
    /// leaves storage untouched.
    /// </summary>
    public void SetAnswer(FacingsMonitoringQuestion question, int? answer)
    {
      CheckIsOpenEditMonitoringAnswer();

      _repository.Value.SetAnswer(MonitoringAnswerStorageProxy, this, question, answer);
    }

    public void SetAnswer(LinearSpaceMonitoringQuestion question, decimal? answer)
    {
      CheckIsOpenEditMonitoringAnswer();

      _repository.Value.SetAnswer(MonitoringAnswerStorageProxy, this, question, answer);
    }

    /// <summary>
    /// Read from the proxy using both ids; totalSpaceValue is handed through unchanged.
    /// </summary>
    public MonitoringQuestionValidation Validate(MonitoringQuestion question, decimal totalSpaceValue)
    {
      return MonitoringAnswerStorageProxy.GetQuestionCodelistValidationResult(question, CodelistInternalId, CodelistItemInternalId, totalSpaceValue);
    }

    public MonitoringAnswerValidation GetSubCodelistsValidationResult()
    {
      return MonitoringAnswerStorageProxy.GetCodelistSubNodesValidationResult(CodelistInternalId, CodelistItemInternalId);
    }

    public MonitoringAnswerValidation GetCodelistProductsValidationResult()
    {
      return MonitoringAnswerStorageProxy.GetCodelistProductsValidationResult(CodelistInternalId, CodelistItemInternalId);
    }

    public int GetProductCountOfSubtree()
    {
      return _repository.Value.GetProductCountOfSubtree(MonitoringAnswerStorageProxy, this);
    }

    /// <summary>
    /// Follows the same edit-mode rule as the public setters, but is callable only within the
    /// assembly.
    /// </summary>
    internal void SetAnswerFromDigitalMerchandising(ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
    {
      CheckIsOpenEditMonitoringAnswer();

      _repository.Value.SetAnswerFromDigitalMerchandising(MonitoringAnswerStorageProxy, CodelistInternalId, CodelistItemInternalId, question, answer);
    }

    /// <summary>
    /// Throws InvalidOperationException when the proxy's answer is not open for editing.
    /// </summary>
    private void CheckIsOpenEditMonitoringAnswer()
    {
      if (!MonitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
      { throw new InvalidOperationException("Monitoring answer is not in edit mode."); }
    }

    #endregion

  }
}
