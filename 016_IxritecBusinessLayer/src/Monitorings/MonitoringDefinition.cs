/*
 * Loads one monitoring definition row and exposes it, alongside the data tied to it, to the rest
 * of the business layer. Each constructor runs a single query keyed by the definition id, with the
 * customer, the current date and the activity type as parameters, and copies the row into
 * properties through FillFieldsFromDataReader. Related objects such as campaign, sales team,
 * codelist items, question collections, attachments and historical answers are held in lazies and
 * built only on first read. An instance built from an activity can read and fill the answer stored
 * for that activity. An instance built from a customer and user can fill answers only when
 * PreviewMode is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Attachments;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// One definition as seen by a given customer, and optionally by an activity; an unknown id
    /// fails in the constructor rather than giving an empty object.
    /// </summary>
    public class MonitoringDefinition
    {
        /// <summary>
        /// Compared with MTDR_InitType of the share-of-shelf row in
        /// GetShareOfShelfCalculationStatement; this value selects the Facings answer type.
        /// </summary>
        private const int SosInitFromFacings = 6;
        /// <summary>
        /// Compared with MTDR_InitType of the share-of-shelf row; this value selects the
        /// LinearSpace answer type.
        /// </summary>
        private const int SosInitFromLinearSpace = 7;

        private const string MonitoringDefinitionStatement = @"
         select MonitoringDef.MTD_ID as MonitoringDefinitionInternalId,
                MonitoringDef.MTD_Name as Name,
                MonitoringDef.MTD_RealID as Id,
                MonitoringDef.MTD_From as ValidFrom,
                MonitoringDef.MTD_Till as ValidTill,
                MonitoringDef.ST_ID as SalesTeamId,
                MonitoringDef.MA_ID as CampaignId,
                MonitoringDef.GRP_IDPrd as ProductGroupId,
                MonitoringDef.MTD_SLAPriority as SLAPriority,
                MonitoringDef.MTD_TReserved as TReserved,
                MonitoringDef.MTD_LReserved as LReserved,
                MonitoringDef.MTD_NReserved as NReserved,
                MonitoringDef.MTD_CL1 as Codelist1,
                MonitoringDef.MTD_CL2 as Codelist2,
                MonitoringDef.MTD_CL3 as Codelist3,
                MonitoringDef.MTD_CL4 as Codelist4,
                MonitoringDef.MTD_CL5 as Codelist5,
                MonitoringDef.MTD_CL6 as Codelist6,
                MonitoringDef.MTD_CostCenter as CostCenter,
                MonitoringDef.MTD_DigitalMerchandising as DigitalMerchandising,
                (    ((MTD_AvailableAt <> @availableAtVisit and MTD_AvailableAt is not null) and MonitoringDef.MTD_Mandatory = 1)
                     or ((MTD_AvailableAt = @availableAtVisit or MTD_AvailableAt is null) and MonitoringDef.MTD_HIDDENINLIST = 0 and MonitoringDef.MTD_Mandatory = 1)
                     or ((MTD_AvailableAt = @availableAtVisit or MTD_AvailableAt is null) and MonitoringDef.MTD_HIDDENINLIST = 1 and exists (select 1 from MonitoringAppointmentTypeAssignment
                                                                                     where MonitoringDef.MTD_ID = MonitoringAppointmentTypeAssignment.MTD_ID
                                                                                       and MonitoringAppointmentTypeAssignment.APP_Type = @appType
                                                                                       and MonitoringAppointmentTypeAssignment.MATA_Mandatory = 1))) as MandatoryForActivity,                
                MonitoringDef.MTD_Flags as MTDFlags,
                MonitoringDef.HIE_ID as HierarchyId,
                MonitoringDef.HIN_ID as HierarchyNodeId,
                (select MonitoringDefRow.MTDR_ID
                   from MonitoringDefRow
                  where MonitoringDefRow.MTD_ID = MonitoringDef.MTD_ID
                    and MonitoringDefRow.MTDR_StopAnswer is not null limit 1) as StopAnswerQuestionInternalId,
                MonitoringDef.MTD_Note as Note,
                ActiveDeployment.AD_ID as ActiveDeploymentInternalId,
                MonitoringDef.MTD_Enabled as Enabled,
                MonitoringDef.MTD_DisabledMessage as DisabledMessage
         from MonitoringDef
            left join ActiveDeployment 
                    on  MonitoringDef.MTD_ID = ActiveDeployment.MTD_ID
                    and ActiveDeployment.CUS_ID = @customerId
                    and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidTill is NULL))
                    and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidFrom is NULL))
         where MonitoringDef.MTD_ID = @mtdId limit 1";

        /// <summary>
        /// Picks the newest answer to this definition within one activity; ordering by the
        /// local-time stamp descending plus limit 1 gives one id or no row.
        /// </summary>
        private const string GetCurrentAnswerIdStatement = @"
         select MonitoringAns.MTA_ID as CurrentAnswerId
         from MonitoringAns
         where MonitoringAns.MTD_ID = @mtdId
           and MonitoringAns.APP_ID = @appId
           order by datetime(MonitoringAns.MTA_DateTime,'localtime') desc limit 1";

        /// <summary>
        /// Yields a row only when the id exists; only its presence is used, by CheckIfExists.
        /// </summary>
        private const string CheckMonitoringDefinitionStatement = @"
         select 1
         from MonitoringDef
         where MTD_ID = @monitoringId";

        private const string GetShareOfShelfCalculationStatement = @"
         select InitQuestion.MTDR_ID as AnsId,
                InitQuestion.MTDR_AnsType as AnsType
         from MonitoringDefRow as InitQuestion
         where InitQuestion.MTD_ID = @monitoringId
               and InitQuestion.MTDR_AnsType = (
                  select case SosQuestion.MTDR_InitType 
                           when @linearSpaceInitType then @linearSpaceAnsType
                           when @facingInitType then @facingAnsType
                           else null
                         end
                  from MonitoringDefRow as SosQuestion
                  where SosQuestion.MTD_ID = @monitoringId
                        and SosQuestion.MTDR_AnsType = @SOSQuestionType
                  limit 1)";
        /// <summary>
        /// Null for the customer/user constructor, which blocks FillMonitoring outside preview and
        /// makes CurrentAnswer null.
        /// </summary>
        private readonly CustomerActivity _activity;
        private readonly Customer _customer;
        private readonly User _user;
        private readonly int _monitoringDefinitionId;
        /// <summary>
        /// These lazies capture this and are created after FillFieldsFromDataReader, so each
        /// collection sees a fully filled definition when first read.
        /// </summary>
        private readonly Lazy<MonitoringCategoryQuestionCollection> _monitoringCategoryQuestionCollection;
        private readonly Lazy<MonitoringSceneTypeCollection> _monitoringSceneTypeCollection;
        private readonly Lazy<MonitoringProductRepository> _monitoringProductRepository;
        private readonly Lazy<MonitoringAttachmentCollection> _attachments;
        /// <summary>
        /// Assigned in FillFieldsFromDataReader from the row, not in the constructors, so they are
        /// set only once the query has succeeded.
        /// </summary>
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
        private Lazy<Campaign> _campaign;
        private Lazy<CodelistItem> _costCenter;
        private Lazy<SalesTeam> _salesTeam;
        private Lazy<HistoricalMonitoringAnswerCollection> _historicalAnswers;
        /// <summary>
        /// Built on first access of MonitoringQuestions and then reused.
        /// </summary>
        private MonitoringQuestionCollection _monitoringQuestionCollection;
        /// <summary>
        /// Zero when the row has no sales team, because the column is read with GetValueOrDefault.
        /// </summary>
        private int _salesTeamInternalId;
        /// <summary>
        /// Null until PreviewModeDate is assigned.
        /// </summary>
        private DateTime? _previewModeDateTime;

        /// <summary>
        /// Read-only construction from a customer and user. The customer may be null, and then no
        /// deployment is joined. The appType parameter is null, so hidden definitions count as
        /// mandatory only through the first case of the query.
        /// </summary>
        internal MonitoringDefinition(int monitoringDefinitionId, Customer customer, User user)
        {
            _monitoringDefinitionId = monitoringDefinitionId;
            _customer = customer;
            _user = user;

            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(MonitoringDefinitionStatement, true, new DbParameter[]
            {
                new DbIntParameter("mtdId", monitoringDefinitionId),
                new DbIntParameter("customerId", customer?.CustomerInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("appType", null),
                new DbStringParameter("availableAtVisit", MonitoringAvailableAtToDbValueConverter.GetDbIdentifier(MonitoringAvailableAt.Visit))
            }))
            {
                // A missing row means no definition with this id; RecordNotFoundException is
                // thrown before any field or lazy is set.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }

            _monitoringCategoryQuestionCollection = new Lazy<MonitoringCategoryQuestionCollection>(() => new MonitoringCategoryQuestionCollection(this));
            _monitoringSceneTypeCollection = new Lazy<MonitoringSceneTypeCollection>(() => new MonitoringSceneTypeCollection(this, _customer));
            _monitoringProductRepository = new Lazy<MonitoringProductRepository>(() => new MonitoringProductRepository());
            _historicalAnswers = new Lazy<HistoricalMonitoringAnswerCollection>(() => new HistoricalMonitoringAnswerCollection(_customer, this));
            _attachments = new Lazy<MonitoringAttachmentCollection>(() => new MonitoringAttachmentCollection(this));
        }

        /// <summary>
        /// Construction within an activity: the customer, user and activity type come from the
        /// activity. parentCostCenter is the fallback when the definition itself has no cost
        /// center.
        /// </summary>
        internal MonitoringDefinition(int monitoringDefinitionId, CustomerActivity activity, CodelistItem parentCostCenter = null)
        {
            ParentCostCenter = parentCostCenter;
            _monitoringDefinitionId = monitoringDefinitionId;
            _customer = activity.Customer;
            _activity = activity;
            _user = activity.User;

            // Same query as the other constructor, but @appType is the activity type's internal
            // id, so hidden definitions can be mandatory through their appointment-type
            // assignment.
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(MonitoringDefinitionStatement, true, new DbParameter[]
            {
                new DbIntParameter("mtdId", monitoringDefinitionId),
                new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("appType", activity?.Type.CodelistItemInternalId),
                new DbStringParameter("availableAtVisit", MonitoringAvailableAtToDbValueConverter.GetDbIdentifier(MonitoringAvailableAt.Visit))
            }))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }

            _monitoringCategoryQuestionCollection = new Lazy<MonitoringCategoryQuestionCollection>(() => new MonitoringCategoryQuestionCollection(this));
            _monitoringSceneTypeCollection = new Lazy<MonitoringSceneTypeCollection>(() => new MonitoringSceneTypeCollection(this, _customer));
            _monitoringProductRepository = new Lazy<MonitoringProductRepository>(() => new MonitoringProductRepository());
            _historicalAnswers = new Lazy<HistoricalMonitoringAnswerCollection>(() => new HistoricalMonitoringAnswerCollection(_customer, this));
            _attachments = new Lazy<MonitoringAttachmentCollection>(() => new MonitoringAttachmentCollection(this));
        }

        public int MonitoringDefinitionInternalId { get; internal set; }

        /// <summary>
        /// Id of the deployment valid today for this customer, or null when none matched in the
        /// query's left join.
        /// </summary>
        public int? ActiveDeploymentInternalId { get; private set; }

        public string Name { get; internal set; }

        public string Id { get; internal set; }

        public DateTime? ValidFrom { get; internal set; }

        public DateTime? ValidTill { get; internal set; }

        /// <summary>
        /// Result of the three-case expression in MonitoringDefinitionStatement, computed in SQL
        /// for the customer and activity type given at construction.
        /// </summary>
        public bool MandatoryForActivity { get; internal set; }

        public string Note { get; internal set; }

        public bool IsDigitalMerchandising { get; private set; }

        public SLAPriority? SLA { get; private set; }

        public HistoricalMonitoringAnswerCollection HistoricalAnswers
        {
            get { return _historicalAnswers.Value; }
        }

        /// <summary>
        /// Null without an activity or when no answer is stored. Each read queries the database
        /// again and returns a new EditableMonitoringAnswer for the newest stored answer, with the
        /// definition's cost center or else the parent's.
        /// </summary>
        public EditableMonitoringAnswer CurrentAnswer
        {
            get
            {
                EditableMonitoringAnswer answer = null;
                if (_activity != null)
                {
                    var currentAnswerId = GetCurrentAnswer();
                    if (currentAnswerId != null)
                    {
                        answer = new EditableMonitoringAnswer(_monitoringDefinitionId, currentAnswerId, _activity, CostCenter ?? ParentCostCenter);
                    }
                }

                return answer;
            }
        }

        public MonitoringQuestionCollection MonitoringQuestions => _monitoringQuestionCollection ?? (_monitoringQuestionCollection = new MonitoringQuestionCollection(_monitoringDefinitionId));

        public MonitoringCategoryQuestionCollection MonitoringCategoryQuestions => _monitoringCategoryQuestionCollection.Value;

        public MonitoringSceneTypeCollection MonitoringSceneTypes => _monitoringSceneTypeCollection.Value;

        /// <summary>
        /// Static labels come from CustomLabelLoader, so they are the same for every instance; only
        /// the matching Value properties depend on the row.
        /// </summary>
        public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCodelist1);

        /// <summary>
        /// Null when the row's codelist column is null; otherwise the item is looked up on first
        /// read and cached.
        /// </summary>
        public CodelistItem Codelist1Value => _codelist1Value.Value;

        public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCodelist2);

        public CodelistItem Codelist2Value => _codelist2Value.Value;

        public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCodelist3);

        public CodelistItem Codelist3Value => _codelist3Value.Value;

        public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCodelist4);

        public CodelistItem Codelist4Value => _codelist4Value.Value;

        public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCodelist5);

        public CodelistItem Codelist5Value => _codelist5Value.Value;

        public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCodelist6);

        public CodelistItem Codelist6Value => _codelist6Value.Value;

        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCustomText);

        /// <summary>
        /// Filled from the TReserved column; IntegerField and DecimalField come from LReserved and
        /// NReserved.
        /// </summary>
        public string TextField { get; private set; }

        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCustomInteger);

        public int? IntegerField { get; private set; }

        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.MonitoringDefinitionCustomDecimal);

        public decimal? DecimalField { get; private set; }

        public Campaign Campaign => _campaign.Value;

        public SalesTeam SalesTeam => _salesTeam.Value;

        public MonitoringAttachmentCollection Attachments => _attachments.Value;

        public bool Enabled { get; private set; }

        public string DisabledMessage { get; private set; }

        internal Customer Customer => _customer;

        internal CustomerActivity Activity => _activity;

        /// <summary>
        /// When true, FillMonitoring builds an answer from customer and user without an activity,
        /// and GetCurrentAnswer skips the database.
        /// </summary>
        public bool PreviewMode { get; set; }

        /// <summary>
        /// Without an assigned value each read returns DateTime.Now, so two reads can differ.
        /// </summary>
        public DateTime PreviewModeDate
        {
            get => _previewModeDateTime ?? DateTime.Now;
            set => _previewModeDateTime = value;
        }

        /// <summary>
        /// Null when the row has no cost center; answer creation falls back to ParentCostCenter in
        /// that case.
        /// </summary>
        internal CodelistItem CostCenter => _costCenter.Value;

        /// <summary>
        /// Set only by the activity constructor; null otherwise.
        /// </summary>
        internal CodelistItem ParentCostCenter { get; private set; }

        internal int SalesTeamInternalId => _salesTeamInternalId;

        internal int? ProductGroupId { get; private set; }

        internal int? CampaignId { get; private set; }

        internal Flags Flags { get; private set; }

        /// <summary>
        /// Id of the first question of this definition with a stop answer, or null if none has one.
        /// </summary>
        internal int? StopAnswerQuestionInternalId { get; private set; }

        internal int? HierarchyId { get; private set; }

        internal int? HierarchyNodeId { get; private set; }

        /// <summary>
        /// Outside preview mode this needs an activity and throws InvalidOperationException without
        /// one. It passes the newest stored answer id, which is null when none exists, together
        /// with the cost center, or the parent cost center when the definition has none.
        /// </summary>
        public EditableMonitoringAnswer FillMonitoring()
        {
            EditableMonitoringAnswer answer;

            if (PreviewMode)
            {
                answer = new EditableMonitoringAnswer(_monitoringDefinitionId, _customer, _user);
            }
            else
            {
                if (_activity == null)
                {
                    throw new InvalidOperationException("Can not fill monitoring in read only context!");
                }

                answer = new EditableMonitoringAnswer(_monitoringDefinitionId, GetCurrentAnswer(), _activity, CostCenter ?? ParentCostCenter);
            }

            return answer;
        }

        /// <summary>
        /// The product repository is created on first use and counts products for this definition.
        /// </summary>
        public int GetMonitoringProductsCount()
        {
            return _monitoringProductRepository.Value.GetMonitoringProductsCount(this);
        }

        /// <summary>
        /// Returns null when the definition has no share-of-shelf row, or when its init type is
        /// neither 6 nor 7. Otherwise the factory builds the question whose id and answer type the
        /// query returned. For example, init type 7 gives a LinearSpace question built from that
        /// row's MTDR_ID.
        /// </summary>
        public MonitoringQuestion GetShareOfShelfCalculationQuestion()
        {
            MonitoringQuestion monitoringQuestion = null;

            using (var readerRows = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetShareOfShelfCalculationStatement, true, new DbParameter[]
            {
                new DbIntParameter("monitoringId", _monitoringDefinitionId),
                new DbIntParameter("linearSpaceInitType", SosInitFromLinearSpace),
                new DbIntParameter("linearSpaceAnsType", (int)MonitoringQuestionDataType.LinearSpace),
                new DbIntParameter("facingInitType", SosInitFromFacings),
                new DbIntParameter("facingAnsType", (int)MonitoringQuestionDataType.Facings),
                new DbIntParameter("SOSQuestionType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf)
            }))
            {
                // A null row means no matching question, so monitoringQuestion stays null.
                if (readerRows != null)
                {
                    var answerId = readerRows.GetIntValue("AnsId");
                    var answerType = readerRows.GetIntValue("AnsType");

                    var monitoringQuestionFactory = new MonitoringQuestionFactory(_monitoringDefinitionId);
                    // The GetValueOrDefault calls turn a null column into 0 before the id and type
                    // reach the factory.
                    monitoringQuestion = monitoringQuestionFactory.CreateQuestion(answerId.GetValueOrDefault(), (MonitoringQuestionDataType)answerType.GetValueOrDefault());
                }
            }

            return monitoringQuestion;
        }

        /// <summary>
        /// Static, so callers can test an id before construction and avoid the
        /// RecordNotFoundException the constructors throw.
        /// </summary>
        internal static bool CheckIfExists(int monitoringDefinitionInternalId)
        {
            bool monitoringExists;
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckMonitoringDefinitionStatement, true, new DbParameter[]
            {
                new DbIntParameter("monitoringId", monitoringDefinitionInternalId)
            }))
            {
                monitoringExists = readerRow != null;
            }

            return monitoringExists;            
        }

        /// <summary>
        /// Both callers check _activity first, because GetActivityInternalId is called on it here.
        /// In preview mode the result is always null and no query runs.
        /// </summary>
        private int? GetCurrentAnswer()
        {
            int? answerId = null;

            if (!PreviewMode)
            {
                using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetCurrentAnswerIdStatement, true, new DbParameter[]
                {
                    new DbIntParameter("mtdId", _monitoringDefinitionId),
                    new DbIntParameter("appId", _activity.GetActivityInternalId())
                }))
                {
                    if (readerRow != null)
                    {
                        answerId = readerRow.GetIntValue("CurrentAnswerId");
                    }
                }
            }

            return answerId;
        }

        /// <summary>
        /// Called once per constructor while the reader row is open. Values are copied into
        /// properties or captured in local variables for the lazies, so nothing here reads the row
        /// later.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            MonitoringDefinitionInternalId = readerRow.GetIntValue("MonitoringDefinitionInternalId").GetValueOrDefault();
            Name = readerRow.GetStringValue("Name");
            Id = readerRow.GetStringValue("Id");
            ValidFrom = readerRow.GetDateTimeValue("ValidFrom");
            ValidTill = readerRow.GetDateTimeValue("ValidTill");
            // MandatoryForActivity, DigitalMerchandising and Enabled use .Value on the nullable
            // result, so a null in any of these columns throws here.
            MandatoryForActivity = readerRow.GetBoolValue("MandatoryForActivity").Value;
            Note = readerRow.GetStringValue("Note");
            CampaignId = readerRow.GetIntValue("CampaignId");
            // Reads CampaignId when the lazy first runs, so the campaign is built only when the
            // row had one; otherwise the result is null.
            _campaign = new Lazy<Campaign>(() => CampaignId == null ? null : new Campaign(CampaignId.Value));
            ProductGroupId = readerRow.GetIntValue("ProductGroupId");

            var slaConverter = new SLAPriorityToDbValueConverter();
            var slaValue = readerRow.GetStringValue("SLAPriority");
            // The converter runs only for a non-null string; a null column leaves SLA null.
            SLA = slaValue == null ? null : (SLAPriority?)slaConverter.Convert(slaValue);
            TextField = readerRow.GetStringValue("TReserved");
            IntegerField = readerRow.GetIntValue("LReserved");
            DecimalField = readerRow.GetDecimalValue("NReserved");

            var codelist1 = readerRow.GetIntValue("Codelist1");
            var codelist2 = readerRow.GetIntValue("Codelist2");
            var codelist3 = readerRow.GetIntValue("Codelist3");
            var codelist4 = readerRow.GetIntValue("Codelist4");
            var codelist5 = readerRow.GetIntValue("Codelist5");
            var codelist6 = readerRow.GetIntValue("Codelist6");

            // A null sales team becomes 0, and the SalesTeam lazy below is built with that 0
            // rather than returning null.
            var salesTeamId = readerRow.GetIntValue("SalesTeamId").GetValueOrDefault();
            _salesTeamInternalId = salesTeamId;

            // Each lambda captures its own local id, so a null column gives a null item and no
            // lookup ever runs.
            _codelist1Value = new Lazy<CodelistItem>(() => codelist1 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringDefinitionCodelist1, codelist1.Value));
            _codelist2Value = new Lazy<CodelistItem>(() => codelist2 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringDefinitionCodelist2, codelist2.Value));
            _codelist3Value = new Lazy<CodelistItem>(() => codelist3 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringDefinitionCodelist3, codelist3.Value));
            _codelist4Value = new Lazy<CodelistItem>(() => codelist4 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringDefinitionCodelist4, codelist4.Value));
            _codelist5Value = new Lazy<CodelistItem>(() => codelist5 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringDefinitionCodelist5, codelist5.Value));
            _codelist6Value = new Lazy<CodelistItem>(() => codelist6 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringDefinitionCodelist6, codelist6.Value));
            _salesTeam = new Lazy<SalesTeam>(() => new SalesTeam(salesTeamId));

            var costCenterId = readerRow.GetIntValue("CostCenter");
            _costCenter = new Lazy<CodelistItem>(() => costCenterId == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterId.Value));

            IsDigitalMerchandising = readerRow.GetBoolValue("DigitalMerchandising").Value;

            // A null flags column gives a Flags built from 0.
            Flags = new Flags(readerRow.GetIntValue("MTDFlags").GetValueOrDefault());

            StopAnswerQuestionInternalId = readerRow.GetIntValue("StopAnswerQuestionInternalId");

            HierarchyId = readerRow.GetIntValue("HierarchyId");
            HierarchyNodeId = readerRow.GetIntValue("HierarchyNodeId");

            // Null unless the join in MonitoringDefinitionStatement found a deployment valid today
            // for this customer.
            ActiveDeploymentInternalId = readerRow.GetIntValue("ActiveDeploymentInternalId");
            Enabled = readerRow.GetBoolValue("Enabled").Value;
            DisabledMessage = readerRow.GetStringValue("DisabledMessage");
        }
    }
}
