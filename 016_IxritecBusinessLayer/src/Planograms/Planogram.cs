/*
 * Loads one planogram together with this customer activity's compliance verdict for it, and lets
 * the caller record that verdict. The constructor runs one joined query, and
 * FillFieldsFromDataReader copies the row into properties. Codelist items, the sales team and the
 * customer group are kept as lazy lookups, while the fulfillment row id, the survey answer id and
 * the survey form id are held in private fields. MarkAsCompliant and MarkAsNonCompliant both
 * require CheckIfIsMarkable to pass, then in one transaction either update the existing
 * fulfillment row or insert a new one plus an EditablePlanograms entry.
 * GetFormToFillForNonCompliantPlanogram supplies the blank survey that MarkAsNonCompliant expects
 * back filled in.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Planograms 
{
  /// <summary>
  /// An instance is tied to one activity: every query and write uses that activity's id, and the
  /// verdict held in the private fields reflects only that activity.
  /// </summary>
  public class Planogram
  {
    /// <summary>
    /// Left outer joins keep the planogram row even when this activity has no fulfillment row or
    /// the sales team has no survey form. In that case Status, PlanogramFulfillmentInternalId,
    /// AnswerInternalId and FormId come back null, which FillFieldsFromDataReader turns into
    /// NotYetEvaluated and null private ids. The survey form is reached through the planogram's
    /// sales team via PlanogramCompSurvey2ST.
    /// </summary>
    const string SQlStatement = @"
          select Planogram.PLG_ID as PlangoramInternalId,
                Planogram.PLG_RealID as Id,
                Planogram.PLG_Name as Name,
                Planogram.PLG_ValidFrom as ValidFrom,
                Planogram.PLG_ValidTill as ValidTill,
                Planogram.PLG_TReserved as TextField,
                Planogram.PLG_LReserved as IntegerField,
                Planogram.PLG_NReserved as DecimalField,
                Planogram.PLG_CL1 as Codelist1Value,
                Planogram.PLG_CL2 as Codelist2Value,
                Planogram.PLG_CL3 as Codelist3Value,
                Planogram.PLG_CL4 as Codelist4Value,
                Planogram.PLG_CL5 as Codelist5Value,
                Planogram.PLG_CL6 as Codelist6Value,
                Planogram.PLG_Photo as Photo,
                Planogram.GRP_IDCus as CustomerGroupInternalId,
                Planogram.PLG_Thumbnail as PhotoThumbnail,
                Planogram.ST_ID as SalesTeamInternalId,
                Form.FRM_ID as FormId,
                PlanogramFulFillment.PLGF_ID as PlanogramFulfillmentInternalId,
                PlanogramFulFillment.PLGF_Status as Status,
                PlanogramFulFillment.FA_ID as AnswerInternalId                
          from Planogram
            left outer join PlanogramFulFillment
              on PlanogramFulFillment.PLG_ID = Planogram.PLG_ID
             and PlanogramFulFillment.APP_ID = @activityInternalId
            left outer join PlanogramCompSurvey2ST
              on PlanogramCompSurvey2ST.ST_ID = Planogram.ST_ID
            left outer join Form
              on Form.FRM_ID = PlanogramCompSurvey2ST.FRM_ID
          where Planogram.PLG_ID = @planogramInternalId ";

    /// <summary>
    /// Rewrites the verdict of an existing fulfillment row. MarkAsCompliant passes a null answer id
    /// here, which clears FA_ID.
    /// </summary>
    const string UpdateStatement = @"
          UPDATE PlanogramFulFillment
          SET PLGF_Status = @planogramStatus,
              FA_ID = @answerInternalId
          WHERE PLGF_ID = @planogramFulfillmentInternalId";

    /// <summary>
    /// Creates the fulfillment row for this planogram, activity, user and customer; its id is
    /// generated by DatabaseIdGenerator before the insert.
    /// </summary>
    const string InsertStatement = @"
         INSERT into PlanogramFulFillment
            (PLGF_ID,
             PLG_ID,
             PLGF_Status,
             PLGF_Created,
             APP_ID,
             USR_ID,
             CUS_ID,
             FA_ID)
            values
            (@planogramFulfillmentInternalId,
             @planogramInternalId,
             @planogramStatus,
             @planogramDateCreated,
             @activityInternalId,
             @userInternalId,
             @customerInternalId,
             @answerInternalId)";

    /// <summary>
    /// Stores the fulfillment row id, not the planogram id, in the PLG_ID column, paired with the
    /// activity id. CheckIfIsMarkableStatement looks it up with the same pairing, so a row written
    /// here keeps the verdict editable for that activity.
    /// </summary>
    const string InsertTemporaryStatement = @"
         INSERT into EditablePlanograms
            (PLG_ID,
             APP_ID)
            values
            (@planogramFulfillmentInternalId,
             @activityInternalId)";

    /// <summary>
    /// Yields a row only when the fulfillment row was inserted through this class within the same
    /// activity.
    /// </summary>
    const string CheckIfIsMarkableStatement = @"
         select 1
           from EditablePlanograms
          where EditablePlanograms.PLG_ID = @planogramFulfillmentInternalId
            and EditablePlanograms.APP_ID = @activityInternalId";
    
    /// <summary>
    /// Source of the activity id, user, device and customer used by every query and write.
    /// </summary>
    readonly CustomerActivity _activity;
    /// <summary>
    /// Lazy, so each codelist lookup runs only when the matching CodelistNValue property is first
    /// read; it resolves to null when the column was null.
    /// </summary>
    Lazy<CodelistItem> _codelistItem1;
    Lazy<CodelistItem> _codelistItem2;
    Lazy<CodelistItem> _codelistItem3;
    Lazy<CodelistItem> _codelistItem4;
    Lazy<CodelistItem> _codelistItem5;
    Lazy<CodelistItem> _codelistItem6;
    /// <summary>
    /// Stays null, not a Lazy, when the planogram has no customer group, which is why CustomerGroup
    /// reads it with the null-conditional operator.
    /// </summary>
    Lazy<CustomerGroup> _customerGroup;
    Lazy<SalesTeam> _salesTeam;
    /// <summary>
    /// Id of the saved non-compliance survey answer, or null when none exists. MarkAsCompliant
    /// clears it and MarkAsNonCompliant sets it.
    /// </summary>
    int? _answerInternalId;
    /// <summary>
    /// Null when no survey form is mapped to the planogram's sales team, in which case
    /// GetFormToFillForNonCompliantPlanogram returns null.
    /// </summary>
    int? _formInternalId;
    /// <summary>
    /// Null until a fulfillment row exists for this activity. The mark methods choose update or
    /// insert on it and assign it after inserting, so a second mark on the same instance updates
    /// that row.
    /// </summary>
    int? _planogramFulfillmentInternalId;
    /// <summary>
    /// Cache behind NonCompliantSurveyForm, so the answer object is built at most once per answer
    /// id.
    /// </summary>
    FormAnswer _nonCompliantSurveyFormAnswer;


    internal Planogram(int planogramInternalId, CustomerActivity activity)
    {
      _activity = activity;
      using(var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SQlStatement,
                                                                               true,
                                                                               new DbIntParameter(
                                                                                 "planogramInternalId",
                                                                                 planogramInternalId),
                                                                               new DbIntParameter(
                                                                                 "activityInternalId",
                                                                                 activity.GetActivityInternalId())))
      {
        // A null reader means the query matched no planogram with that id.
        if(dataReader == null)
        {
          throw new RecordNotFoundException();
        }

        // Runs inside the using block because the reader is no longer usable once the block ends.
        this.FillFieldsFromDataReader(dataReader);
      }
    }


    public int PlangoramInternalId { get; internal set; }

    public string Id { get; internal set; }

    public string Name { get; internal set; }

    /// <summary>
    /// Set from the stored row at load and afterwards changed only in memory by the mark methods;
    /// it is not reloaded after a write.
    /// </summary>
    public PlanogramStatus Status { get; internal set; } 

    public byte[] Photo { get; internal set; }

    public byte[] PhotoThumbnail { get; internal set; }

    public DateTime? ValidFrom { get; internal set; }

    public DateTime? ValidTill { get; internal set; }

    public CodelistItem Codelist1Value
    {
      get { return _codelistItem1.Value; }
    }

    public CodelistItem Codelist2Value
    {
      get { return _codelistItem2.Value; }
    }

    public CodelistItem Codelist3Value
    {
      get { return _codelistItem3.Value; }
    }

    public CodelistItem Codelist4Value
    {
      get { return _codelistItem4.Value; }
    }

    public CodelistItem Codelist5Value
    {
      get { return _codelistItem5.Value; }
    }

    public CodelistItem Codelist6Value
    {
      get { return _codelistItem6.Value; }
    }

    public string TextField { get; internal set; }

    public int? IntegerField { get; internal set; }

    public decimal? DecimalField { get; internal set; }

    public FormAnswer NonCompliantSurveyForm
    {
      get
      {
        // Built on first read only when an answer id exists, then cached; with no answer it
        // returns null. MarkAsCompliant empties the cache and MarkAsNonCompliant replaces it with
        // the answer it saved.
        if(_answerInternalId != null && _nonCompliantSurveyFormAnswer == null)
        {
          _nonCompliantSurveyFormAnswer = new FormAnswer(_answerInternalId.Value,
                                                         _activity.User,
                                                         _activity,
                                                         true,
                                                         false,
                                                         (bool?)null,
                                                         (CodelistItem)null);                
        }
        return _nonCompliantSurveyFormAnswer;
      }
    }

    /// <summary>
    /// Each label property asks CustomLabelLoader on every read, and the result depends only on the
    /// CustomLabel key, not on this planogram's data.
    /// </summary>
    public string Codelist1Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCodelist1); }
    }

    public string Codelist2Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCodelist2); }
    }

    public string Codelist3Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCodelist3); }
    }

    public string Codelist4Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCodelist4); }
    }

    public string Codelist5Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCodelist5); }
    }

    public string Codelist6Label
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCodelist6); }
    }

    public string TextFieldLabel
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCustomText); }
    }

    public string DecimalFieldLabel
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCustomDecimal); }
    }

    public string IntegerFieldLabel
    {
      get { return CustomLabelLoader.GetLabel(CustomLabel.PlanogramCustomInteger); }
    }

    public CustomerGroup CustomerGroup
    {
      get { return _customerGroup?.Value; }
    }

    public SalesTeam SalesTeam
    {
      // Unlike CustomerGroup, this Lazy always exists; it yields null from inside when the sales
      // team id was null.
      get { return _salesTeam.Value; }
    }

    /// <summary>
    /// Returns null when no survey form is mapped. Otherwise returns a fresh answer from the form's
    /// Fill with save and delete switched off, so the answer cannot be persisted directly;
    /// MarkAsNonCompliant turns AllowedSave back on before saving it.
    /// </summary>
    public FormAnswer GetFormToFillForNonCompliantPlanogram()
    {
      FormAnswer result = null;
      if(_formInternalId.HasValue)
      {
        FormDefinition planogramNonComplianceSurveyForm = new FormDefinition(_formInternalId.Value, _activity.User, _activity, _activity.Customer, false, null);
        result = planogramNonComplianceSurveyForm.Fill();
        result.AllowedSave = false;
        result.AllowedDelete = false;
      }
      return result;
    }

    public bool CheckIfIsMarkable()
    {
      var result = true;
      // With no fulfillment row yet, nothing is recorded, so marking is allowed without a query.
      // With a row, marking is allowed only when EditablePlanograms pairs that row with this
      // activity.
      if(_planogramFulfillmentInternalId != null)
      {
        using(var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckIfIsMarkableStatement,
                                                                                    true,
                                                                                    new DbIntParameter(
                                                                                      "planogramFulfillmentInternalId",
                                                                                      _planogramFulfillmentInternalId),
                                                                                    new DbIntParameter(
                                                                                      "activityInternalId",
                                                                                      _activity.GetActivityInternalId())))
        {
          result = dataReader != null;
        }
      }
      return result;
    }

    public void MarkAsCompliant()
    { 
      // Throws when the verdict is locked for this activity or the planogram is already compliant;
      // a repeated mark is rejected rather than ignored.
      if(!CheckIfIsMarkable())
      {
        throw new InvalidOperationException();
      }
      if(this.Status == PlanogramStatus.Compliant)
      {
        throw new InvalidOperationException();
      }
      this.Status = PlanogramStatus.Compliant;

      DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
     
      {
        // A previously saved survey answer is deleted. AllowedDelete is set to true first so the
        // delete is permitted.
        if(_answerInternalId != null)
        {
          this.NonCompliantSurveyForm.AllowedDelete = true;
          this.NonCompliantSurveyForm.Delete();
        }
        
        // Cleared before the write below so the answerInternalId parameter is null. Example: a row
        // with FA_ID 42 and a non-compliant status ends up with FA_ID null and status Compliant.
        _answerInternalId = null;
        _nonCompliantSurveyFormAnswer = null;

        if(_planogramFulfillmentInternalId != null)
        {
          DatabaseContext.Current.Database.ExecuteNonQuery(UpdateStatement,
                                                           false,
                                                           new DbIntParameter("planogramStatus", (int)PlanogramStatus.Compliant),
                                                           new DbIntParameter("answerInternalId", _answerInternalId),
                                                           new DbIntParameter("planogramFulfillmentInternalId",
                                                                              _planogramFulfillmentInternalId));
                                                             
        }
        else
        {
          // The generated id is kept in the field, so later marks on this instance take the update
          // branch instead of inserting again.
          var generator = new DatabaseIdGenerator(_activity.User.Device);
          _planogramFulfillmentInternalId =
            generator.GenerateTabId(DatabaseTable.PlanogramFulfillment);

          DatabaseContext.Current.Database.ExecuteNonQuery(InsertStatement,
                                                           false,
                                                           new DbIntParameter("planogramFulfillmentInternalId",
                                                                              _planogramFulfillmentInternalId),
                                                           new DbIntParameter("planogramInternalId",
                                                                              PlangoramInternalId),
                                                           new DbIntParameter("planogramStatus", (int)PlanogramStatus.Compliant),
                                                           new DbDateTimeParameter("planogramDateCreated",
                                                                                   CurrentDateTime.Instance.Get()),
                                                           new DbIntParameter("activityInternalId",
                                                                              _activity.GetActivityInternalId()),
                                                           new DbIntParameter("userInternalId",
                                                                              _activity.User.UserInternalId),
                                                           new DbIntParameter("customerInternalId",
                                                                              _activity.Customer.CustomerInternalId),
                                                           new DbIntParameter("answerInternalId", _answerInternalId));

          // The second insert records the row in EditablePlanograms so CheckIfIsMarkable keeps
          // allowing changes in this activity; both inserts share the surrounding transaction.
          DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryStatement,
                                                           false,
                                                           new DbIntParameter("planogramFulfillmentInternalId",
                                                                              _planogramFulfillmentInternalId),
                                                           new DbIntParameter("activityInternalId",
                                                                              _activity.GetActivityInternalId()));

        }
      });
    }

    /// <summary>
    /// Returns the validation result. When validation fails, nothing is saved or written and Status
    /// stays unchanged. Throws InvalidOperationException when marking is locked or the planogram is
    /// already non-compliant, and ArgumentException for a null or read-only answer.
    /// </summary>
    public FormAnswerValidation MarkAsNonCompliant(FormAnswer nonCompliantSurveyFormAnswer)
    {
      if(!CheckIfIsMarkable())
      {
        throw new InvalidOperationException();
      }

      FormAnswerValidation validationResult = null;

      if(this.Status == PlanogramStatus.NonCompliant)
      {
        throw new InvalidOperationException();
      }
      if(nonCompliantSurveyFormAnswer == null)
      {
        throw new ArgumentException();
      }
      if(nonCompliantSurveyFormAnswer.IsReadOnly)
      {
        throw new ArgumentException();
      }
      DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
      {
        // Validation runs before the save, so a failing answer leaves the database and every field
        // of this instance untouched.
        validationResult = nonCompliantSurveyFormAnswer.Validate();
        if(validationResult.Result)
        {
          // Saving is switched on here because GetFormToFillForNonCompliantPlanogram hands the
          // answer out with saving off.
          nonCompliantSurveyFormAnswer.AllowedSave = true;
          nonCompliantSurveyFormAnswer.Save();
          // The answer id is read after Save and then written to FA_ID in the statement below.
          _answerInternalId = nonCompliantSurveyFormAnswer.AnswerInternalId;
          _nonCompliantSurveyFormAnswer = nonCompliantSurveyFormAnswer;
          // Status changes in memory only for an answer that passed validation and was saved.
          this.Status = PlanogramStatus.NonCompliant;

          // Moving from Compliant to NonCompliant takes the update branch and attaches the new
          // answer id to the existing row.
          if(_planogramFulfillmentInternalId != null)
          {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateStatement,
                                                           false,
                                                           new DbIntParameter("planogramStatus", (int)PlanogramStatus.NonCompliant),
                                                           new DbIntParameter("answerInternalId", _answerInternalId),
                                                           new DbIntParameter("planogramFulfillmentInternalId",
                                                                              _planogramFulfillmentInternalId));

          }
          else
          {
            var generator = new DatabaseIdGenerator(_activity.User.Device);
            _planogramFulfillmentInternalId =
              generator.GenerateTabId(DatabaseTable.PlanogramFulfillment);

            DatabaseContext.Current.Database.ExecuteNonQuery(InsertStatement,
                                                             false,
                                                             new DbIntParameter("planogramFulfillmentInternalId",
                                                                                _planogramFulfillmentInternalId),
                                                             new DbIntParameter("planogramInternalId",
                                                                                PlangoramInternalId),
                                                             new DbIntParameter("planogramStatus", (int)PlanogramStatus.NonCompliant),
                                                             new DbDateTimeParameter("planogramDateCreated",
                                                                                     CurrentDateTime.Instance.Get()),
                                                             new DbIntParameter("activityInternalId",
                                                                                _activity.GetActivityInternalId()),
                                                             new DbIntParameter("userInternalId",
                                                                                _activity.User.UserInternalId),
                                                             new DbIntParameter("customerInternalId",
                                                                                _activity.Customer.CustomerInternalId),
                                                             new DbIntParameter("answerInternalId", _answerInternalId));
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryStatement,
                                                             false,
                                                             new DbIntParameter("planogramFulfillmentInternalId",
                                                                                _planogramFulfillmentInternalId),
                                                             new DbIntParameter("activityInternalId",
                                                                                _activity.GetActivityInternalId()));
          }
        }
      });
      return validationResult;

    }

    private void FillFieldsFromDataReader(DbDataReaderRow dataReader)
    {
      // A null id becomes 0 through GetValueOrDefault.
      this.PlangoramInternalId = dataReader.GetIntValue("PlangoramInternalId").GetValueOrDefault();
      this.Name = dataReader.GetStringValue("Name", true);
      this.Id = dataReader.GetStringValue("Id", true);
      // The stored status is mapped as follows: null means no verdict in this activity yet, the
      // NonCompliant value means non-compliant, and any other value counts as compliant. The
      // writers store the integer value of the PlanogramStatus member.
      var statusValue = dataReader.GetIntValue("Status");
      if(statusValue == null)
      {
        this.Status = PlanogramStatus.NotYetEvaluated;
      }
      else if(statusValue == (int)PlanogramStatus.NonCompliant)
      {
        this.Status = PlanogramStatus.NonCompliant;
      }
      else
      {
        this.Status = PlanogramStatus.Compliant;
      }
      this.Photo = dataReader.GetBlobValue("Photo", true);
      this.PhotoThumbnail = dataReader.GetBlobValue("PhotoThumbnail", true);
      this.ValidFrom = dataReader.GetDateTimeValue("ValidFrom");
      this.ValidTill = dataReader.GetDateTimeValue("ValidTill");
      // Column values are read into locals now so the lazy lambdas capture plain values, not the
      // reader, which is disposed when the constructor's using block ends.
      var codelist1Value = dataReader.GetIntValue("Codelist1Value");
      var codelist2Value = dataReader.GetIntValue("Codelist2Value");
      var codelist3Value = dataReader.GetIntValue("Codelist3Value");
      var codelist4Value = dataReader.GetIntValue("Codelist4Value");
      var codelist5Value = dataReader.GetIntValue("Codelist5Value");
      var codelist6Value = dataReader.GetIntValue("Codelist6Value");
      var salesTeamInternalId = dataReader.GetIntValue("SalesTeamInternalId"); 
      _codelistItem1 = new Lazy<CodelistItem>(() =>
      {
        if(codelist1Value == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PlanogramCodelist1,
                                                      codelist1Value.Value);
      });
      _codelistItem2 = new Lazy<CodelistItem>(() =>
      {
        if(codelist2Value == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PlanogramCodelist2,
                                                      codelist2Value.Value);
      });
      _codelistItem3 = new Lazy<CodelistItem>(() =>
      {
        if(codelist3Value == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PlanogramCodelist3,
                                                      codelist3Value.Value);
      });
      _codelistItem4 = new Lazy<CodelistItem>(() =>
      {
        if(codelist4Value == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PlanogramCodelist4,
                                                      codelist4Value.Value);
      });
      _codelistItem5 = new Lazy<CodelistItem>(() =>
      {
        if(codelist5Value == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PlanogramCodelist5,
                                                      codelist5Value.Value);
      });
      _codelistItem6 = new Lazy<CodelistItem>(() =>
      {
        if(codelist6Value == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PlanogramCodelist6,
                                                      codelist6Value.Value);
      });
      // The sales team object is created only on first access of SalesTeam, and only when the row
      // carried a sales team id.
      _salesTeam = new Lazy<SalesTeam>(() =>
      {
        if(salesTeamInternalId == null)
        {
          return null;
        }
        return new SalesTeam(salesTeamInternalId.Value);
      });
      this.TextField = dataReader.GetStringValue("TextField", true);
      this.IntegerField = dataReader.GetIntValue("IntegerField");
      this.DecimalField = dataReader.GetDecimalValue("DecimalField");
      var customerGroupInternalId = dataReader.GetIntValue("CustomerGroupInternalId");
      // The Lazy is built only when an id exists; otherwise the field stays null and CustomerGroup
      // returns null.
      _customerGroup = customerGroupInternalId != null ? new Lazy<CustomerGroup>(() =>
      {
        return new CustomerGroup(customerGroupInternalId.Value);
      }) : null;

      // These three ids are null when the left joins found no fulfillment row or no survey form;
      // CheckIfIsMarkable, the mark methods and GetFormToFillForNonCompliantPlanogram branch on
      // them.
      _answerInternalId = dataReader.GetIntValue("AnswerInternalId");
      _planogramFulfillmentInternalId = dataReader.GetIntValue("PlanogramFulfillmentInternalId");
      _formInternalId = dataReader.GetIntValue("FormId");

    }
  }
}
