/*
 * Loads one form definition row by its internal id and exposes it with its codelist values, sales
 * team, cost center and answers. The constructor runs the main query, and FillFieldsFromDataReader
 * copies the scalar columns right away. Codelist items, cost center, sales team and the answer
 * collection are wrapped in Lazy, so their lookups run only on first access. Mandatory flags and
 * cost-center tracking are worked out in SQL from the owning activity's type and the customer's
 * currently valid deployment. The permission flags set in the constructor flow into both the
 * lazily built answer collection and every answer created by Fill.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Recommendations;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Form definition, class contain code list and historical answers.
    /// </summary>
    public class FormDefinition
    {
        private const string FormStatement = @"
         select Form.FRM_ID as FormDefinitionInternalId,
                Form.FRM_RealID as Id,
                Form.FRM_NAME as Name,
                Form.FRM_Placed as Created,
                Form.FRM_Expires as ValidTill,
                Form.FRM_Start as ValidFrom,
                Form.FRM_SignatureRequired as SignatureIsMandatory,
                Form.FRM_AllowUseHistoricalAnswer as AllowUseHistoricalAnswer,
                Form.FRM_AllowCopyHistoricalAnswer as AllowCopyHistoricalAnswer,
                Form.FRM_TReserved as TextField,
                Form.FRM_LReserved as IntegerField,
                Form.FRM_NReserved as DecimalField,
                Form.FRM_CL1 as Codelist1,
                Form.FRM_CL2 as Codelist2,
                Form.FRM_CL3 as Codelist3,
                Form.FRM_CL4 as Codelist4,
                Form.FRM_CL5 as Codelist5,
                Form.FRM_CL6 as Codelist6,
                Form.FRM_CostCenter as CostCenter,
                Form.ST_ID as SalesTeamId,
                Form.FRM_AvailableAt as AvailableAt, 
                (Form.FRM_AvailableAt = @listAvailableAtVisit and Form.FRM_HIDDENINLIST = 0 and Form.FRM_Mandatory = 1) or
                (Form.FRM_AvailableAt = @listAvailableAtVisit and Form.FRM_HIDDENINLIST = 1 and exists (select 1 from FormAppointmentTypeAssignment
                                                                                  where Form.FRM_ID = FormAppointmentTypeAssignment.FRM_ID
                                                                                    and FormAppointmentTypeAssignment.APP_Type = @appType
                                                                                    and FormAppointmentTypeAssignment.FATA_Mandatory = 1)) as MandatoryForActivity,
                ((Form.FRM_MANDATORY) and (Form.FRM_AvailableAt = @listAvailableAtOutsideVisit)) as MandatoryForDay,
                ((Form.FRM_AvailableAt = @listAvailableAtVisit) or (Form.FRM_AvailableAt = @listAvailableAtDrivenByTask)) as AllowedCostCenterTracking,
                Form.FRM_Note as Note,
                ActiveDeployment.AD_ID as ActiveDeploymentInternalId,
                Form.FRM_Enabled  as Enabled,
                Form.FRM_DisabledMessage  as DisabledMessage
         from Form
           left join ActiveDeployment 
                    on  Form.FRM_ID = ActiveDeployment.FRM_ID
                    and ActiveDeployment.CUS_ID = @customerId
                    and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidTill is NULL))
                    and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidFrom is NULL))
         where Form.FRM_ID = @formId";

        /// <summary>
        /// Yields a row only when a form with the given internal id exists; CheckIfExists tests for
        /// that row.
        /// </summary>
        private const string CheckFormStatement = @"
         select 1
         from Form
         where FRM_ID = @formId";

        /// <summary>
        /// Yields a row when at least one question placed on the form's rows has an attachment, so
        /// HasAttachments needs only the first row.
        /// </summary>
        private const string HasAttachmentsStatement = @"
         select 1
         from FormRows
            join FormQuestion
              on FormRows.FQ_ID = FormQuestion.FQ_ID
            join FormQuestionAttachment
              on FormQuestion.FQ_ID = FormQuestionAttachment.FQ_ID
        where FormRows.FRM_ID = @formId";


        /// <summary>
        /// Built on the first read of Answers, using the permission flags as they stand at that
        /// moment.
        /// </summary>
        private readonly Lazy<FormAnswerCollection> _formAnswerCollection;
        /// <summary>
        /// May be null; it then selects the customer-less FormAnswerCollection constructor and
        /// makes the deployment join match nothing.
        /// </summary>
        private readonly Customer _customer;

        /// <summary>
        /// Each holder is created in FillFieldsFromDataReader and resolves its item only when its
        /// property is first read; a null column yields null without any lookup.
        /// </summary>
        private Lazy<CodelistItem> _codelistItem1;
        private Lazy<CodelistItem> _codelistItem2;
        private Lazy<CodelistItem> _codelistItem3;
        private Lazy<CodelistItem> _codelistItem4;
        private Lazy<CodelistItem> _codelistItem5;
        private Lazy<CodelistItem> _codelistItem6;
        private Lazy<CodelistItem> _costCenter;
        private Lazy<SalesTeam> _salesTeam;
        internal CodelistItem ParentCostCenter { get; set; }

        /// <summary>
        /// Loads the row immediately and throws RecordNotFoundException if the form id has no row.
        /// activityOwner supplies the appointment type for the mandatory check, customer scopes the
        /// deployment join, and onlyUserAnswers is passed on to the answer collection when it is
        /// first built.
        /// </summary>
        internal FormDefinition(int formDefinitionInternalId,
            User userOwner, CustomerActivity activityOwner, Customer customer, bool onlyUserAnswers = false, CodelistItem parentCostCenter = null)
        {
            var database = DatabaseContext.Current.Database;
            // Defaults let answers be saved and deleted and leave the read-only state unset;
            // internal callers can change them before Answers is first read or Fill is called.
            this.AllowedAnswersSave = true;
            this.AllowedAnswersDelete = true;
            this.ReadOnlyAllAnswers = null;
            this.UserOwner = userOwner;
            this.ActivityOwner = activityOwner;
            this._customer = customer;
            this.ParentCostCenter = parentCostCenter;
            // The three availability identifiers come from the same converter that
            // FillFieldsFromDataReader uses, so the SQL comparisons and the C# AvailableAt agree
            // on their string values.
            using (var dataReaderRow = database.ExecuteQueryTopOne(FormStatement, true,
                new DbStringParameter("listAvailableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit), true),
                new DbStringParameter("listAvailableAtOutsideVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.OutsideVisit), true),
                new DbStringParameter("listAvailableAtDrivenByTask", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.DrivenByTask), true),
                new DbIntParameter("formId", formDefinitionInternalId),
                new DbIntParameter("customerId", customer?.CustomerInternalId),
                new DbIntParameter("appType", activityOwner?.Type.CodelistItemInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())))
            {
                // Stops construction before any Lazy field is assigned, so no half-filled
                // definition is handed out.
                if (dataReaderRow == null) throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }

            // The lambda reads AllowedAnswersSave, AllowedAnswersDelete and ReadOnlyAllAnswers
            // only when it runs, so changes made to them after the first Answers read do not reach
            // the collection.
            this._formAnswerCollection = new Lazy<FormAnswerCollection>(() =>
            {
                // The customer overload is used only when a customer was given; otherwise answers
                // are collected without one.
                var answerCollection = this._customer == null ? new FormAnswerCollection(this, onlyUserAnswers) : new FormAnswerCollection(this, _customer, onlyUserAnswers);
                answerCollection.AllowedAnswersSave = AllowedAnswersSave;
                answerCollection.AllowedAnswersDelete = AllowedAnswersDelete;
                answerCollection.ReadOnlyAllAnswers = ReadOnlyAllAnswers;
                return answerCollection;
            });
        }

        /// <inheritdoc />
        public FormAnswerCollection Answers { get { return _formAnswerCollection.Value; } }
        /// <inheritdoc />
        public int FormDefinitionInternalId { get; internal set; }
        /// <inheritdoc />
        public int? ActiveDeploymentInternalId { get; private set; }
        /// <inheritdoc />
        public string Name { get; internal set; }
        /// <inheritdoc />
        public string Id { get; internal set; }
        /// <inheritdoc />
        public DateTime? ValidFrom { get; internal set; }
        /// <inheritdoc />
        public DateTime? ValidTill { get; internal set; }
        /// <inheritdoc />
        public DateTime Created { get; internal set; }
        /// <inheritdoc />
        public bool SignatureIsMandatory { get; internal set; }
        /// <inheritdoc />   
        public bool MandatoryForActivity { get; internal set; }
        /// <inheritdoc />   
        public bool MandatoryForDay { get; internal set; }

        //Integer, Decimal and TextField
        /// <inheritdoc />
        public int? IntegerField { get; internal set; }
        /// <inheritdoc />
        public decimal? DecimalField { get; internal set; }
        /// <inheritdoc />
        public string TextField { get; internal set; }

        //CodelistX
        /// <inheritdoc />
        public CodelistItem Codelist1Value { get { return _codelistItem1.Value; } }
        /// <inheritdoc />
        public CodelistItem Codelist2Value { get { return _codelistItem2.Value; } }
        /// <inheritdoc />
        public CodelistItem Codelist3Value { get { return _codelistItem3.Value; } }
        /// <inheritdoc />
        public CodelistItem Codelist4Value { get { return _codelistItem4.Value; } }
        /// <inheritdoc />
        public CodelistItem Codelist5Value { get { return _codelistItem5.Value; } }
        /// <inheritdoc />
        public CodelistItem Codelist6Value { get { return _codelistItem6.Value; } }

        /// <inheritdoc />
        public static string Codelist1Label
        {
            // Static and looked up on each get, so every instance shares the configured label and
            // no value is cached here.
            get {return CustomLabelLoader.GetLabel(CustomLabel.FormCodelist1); }
        }

        /// <inheritdoc />
        public static string Codelist2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCodelist2); }
        }

        /// <inheritdoc />
        public static string Codelist3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCodelist3); }
        }

        /// <inheritdoc />
        public static string Codelist4Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCodelist4); }
        }

        /// <inheritdoc />
        public static string Codelist5Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCodelist5); }
        }

        /// <inheritdoc />
        public static string Codelist6Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCodelist6); }
        }

        /// <inheritdoc />
        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCustomText); }
        }

        /// <inheritdoc />
        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCustomInteger); }
        }

        /// <inheritdoc />
        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.FormCustomDecimal); }
        }

        /// <inheritdoc />
        public bool AllowUseHistoricalAnswer { get; set; }

        /// <inheritdoc />
        public bool AllowCopyHistoricalAnswer { get; set; }

        /// <inheritdoc />
        public bool PreviewMode { get; set; }
        public string Note { get; internal set; }
        /// <summary>
        /// The SalesTeam object is constructed only on first access, and only when the row had a
        /// sales team id.
        /// </summary>
        public SalesTeam SalesTeam { get { return _salesTeam.Value; } }
        /// <inheritdoc />
        public bool Enabled { get; private set; }
        /// <inheritdoc />
        public string DisabledMessage { get; private set; }
        internal User UserOwner { get; private set; }
        internal CustomerActivity ActivityOwner { get; private set; }
        internal bool AllowedAnswersSave { get; set; }
        internal bool AllowedAnswersDelete { get; set; }
        internal bool? ReadOnlyAllAnswers { get; set; }
        internal bool AllowedCostCenterTracking { get; private set; }
        /// <summary>
        /// Resolved lazily from the CostCenter column; see FillFieldsFromDataReader.
        /// </summary>
        internal CodelistItem CostCenter { get { return _costCenter.Value; } }
        internal FormAvailableAt AvailableAt { get; private set; }

        /// <inheritdoc />
        public FormAnswer Fill()
        {
            // Creates a new answer without a recommendation, carrying this definition's owners,
            // customer and current save and delete permissions.
            return new FormAnswer(this, UserOwner, _customer, ActivityOwner, null,
                AllowedAnswersSave, AllowedAnswersDelete);
        }

        /// <inheritdoc />
        public FormAnswer Fill(Recommendation recommendation)
        {
            // Same as Fill() but ties the new answer to the given recommendation.
            return new FormAnswer(this, UserOwner, _customer, ActivityOwner, recommendation,
                AllowedAnswersSave, AllowedAnswersDelete);
        }

        /// <inheritdoc />
        public bool HasAttachments()
        {
            // Queries the database on every call; nothing is cached.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(HasAttachmentsStatement, true,
                  new DbIntParameter("formId", FormDefinitionInternalId)))
            {
                return dataReaderRow != null;
            }
        }

        /// <summary>
        /// Lets callers test an id cheaply before running the constructor, which would throw for a
        /// missing form.
        /// </summary>
        internal static bool CheckIfExists(int formDefinitionInternalId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckFormStatement, true,
                  new DbIntParameter("formId", formDefinitionInternalId)))
            {
                return dataReaderRow != null;
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Must be read first, because the signature and historical-answer flags below depend
            // on it.
            AvailableAt = FormAvailableAtToDbValueConverter.Convert(dataReaderRow.GetStringValue("AvailableAt", true));
            // A null id would become 0 here.
            FormDefinitionInternalId = dataReaderRow.GetIntValue("FormDefinitionInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            Id = dataReaderRow.GetStringValue("Id", true);
            ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
            Created = dataReaderRow.GetDateTimeValue("Created").GetValueOrDefault();
            // Customer modification request forms never require a signature; the &&
            // short-circuits, so the column is not read for them. For other forms a null column
            // would make .Value throw InvalidOperationException.
            SignatureIsMandatory = (!AvailableAt.Equals(FormAvailableAt.CusModificationRequest))
                                   && dataReaderRow.GetBoolValue("SignatureIsMandatory").Value;
            // Both values are already computed by the query from availability, list visibility and
            // appointment type assignment.
            MandatoryForActivity = dataReaderRow.GetBoolValue("MandatoryForActivity").Value;
            MandatoryForDay = dataReaderRow.GetBoolValue("MandatoryForDay").Value;

            TextField = dataReaderRow.GetStringValue("TextField", true);
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");

            // Each id goes into its own local so that every Lazy lambda below captures its own
            // value, not a shared one.
            var codelist1 = dataReaderRow.GetIntValue("Codelist1");
            var codelist2 = dataReaderRow.GetIntValue("Codelist2");
            var codelist3 = dataReaderRow.GetIntValue("Codelist3");
            var codelist4 = dataReaderRow.GetIntValue("Codelist4");
            var codelist5 = dataReaderRow.GetIntValue("Codelist5");
            var codelist6 = dataReaderRow.GetIntValue("Codelist6");
            var salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");

            // For example, with FRM_CL1 = 12 the first read of Codelist1Value calls
            // GetCodelistItem(FormCodelist1, 12); with a null column it returns null and never
            // touches the codelist.
            _codelistItem1 =
                new Lazy<CodelistItem>(() => !codelist1.HasValue ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.FormCodelist1, (int)codelist1));

            _codelistItem2 =
                new Lazy<CodelistItem>(() => !codelist2.HasValue ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.FormCodelist2, (int)codelist2));

            _codelistItem3 =
                new Lazy<CodelistItem>(() => !codelist3.HasValue ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.FormCodelist3, (int)codelist3));

            _codelistItem4 =
                new Lazy<CodelistItem>(() => !codelist4.HasValue ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.FormCodelist4, (int)codelist4));

            _codelistItem5 =
                new Lazy<CodelistItem>(() => !codelist5.HasValue ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.FormCodelist5, (int)codelist5));

            _codelistItem6 =
                new Lazy<CodelistItem>(() => !codelist6.HasValue ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.FormCodelist6, (int)codelist6));

            // Only the id is kept until first use; a null id gives a null SalesTeam.
            _salesTeam =
                new Lazy<SalesTeam>(() => !salesTeamId.HasValue ? null :
                    new SalesTeam((int)salesTeamId));

            // As with the signature, historical answers can be neither used nor copied on customer
            // modification request forms, whatever the stored flags say.
            AllowUseHistoricalAnswer = (!AvailableAt.Equals(FormAvailableAt.CusModificationRequest))
                                       && dataReaderRow.GetBoolValue("AllowUseHistoricalAnswer").Value;
            AllowCopyHistoricalAnswer = (!AvailableAt.Equals(FormAvailableAt.CusModificationRequest))
                                       && dataReaderRow.GetBoolValue("AllowCopyHistoricalAnswer").Value;

            // Cost center items are looked up in the CostCenter codelist rather than a form
            // codelist.
            var costCenterId = dataReaderRow.GetIntValue("CostCenter");
            _costCenter =
                new Lazy<CodelistItem>(() => !costCenterId.HasValue ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, (int)costCenterId));

            // Already derived in SQL from AvailableAt; it is not a stored column.
            AllowedCostCenterTracking = dataReaderRow.GetBoolValue("AllowedCostCenterTracking").Value;
            Note = dataReaderRow.GetStringValue("Note", true);
            // Null when the customer has no deployment of this form valid on the current date, or
            // when no customer was given.
            ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");

            // Like the other flags read with .Value, a null column here would throw
            // InvalidOperationException.
            Enabled = dataReaderRow.GetBoolValue("Enabled").Value;
            DisabledMessage = dataReaderRow.GetStringValue("DisabledMessage", true);
        }
    }
}
