/*
 * Holds form answers keyed by FA_ID and tells the base collection which FormAnswer rows to load,
 * through a where-clause fragment and parameters chosen per constructor. Each constructor also
 * sets the save, delete and read-only flags and the owners that Load hands to every FormAnswer it
 * builds. All constructors order by last change, else posting time, newest first, with FA_ID as
 * tiebreak. LoadItems lets a FormAnswerCollectionFilterBuilder turn its deferred read-only and
 * editable flags into filters, based on the activity owner, before the base collection runs the
 * query.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormAnswerCollection : BusinessObjectCollection<int, FormAnswer>
    {
        /// <summary>
        /// Null for the customer and user constructors, which is why Load reads ParentCostCenter
        /// through a null-conditional.
        /// </summary>
        private readonly FormDefinition _formDefinition;
        private const string OnlyFormStatement = @"
         and FormAnswer.FRM_ID = @formId";

        private const string OnlyCustomerStatement = @"
         and FormAnswer.CUS_ID = @customerId";

        private const string OnlyUserStatement = @"
         and FormAnswer.USR_ID = @userId";

        private const string OnlyNotActivityStatement = @"
         and FormAnswer.APP_ID is null";


        private const string OnlyVisitAndTaskAnswersStatement = @"
         join Form
           on Form.FRM_ID = FormAnswer.FRM_ID
          and Form.FRM_AvailableAt in (@listAvailableAtVisit, @listAvailableAtDrivenByTask)";

        private readonly User _userOwner;
        private readonly CustomerActivity _activityOwner;

        /// <summary>
        /// Answers to one form that are not tied to any activity (APP_ID null); onlyUserAnswers
        /// narrows them to the form's UserOwner, which must then be non-null because its id is read
        /// here.
        /// </summary>
        internal FormAnswerCollection(FormDefinition formDefinition, bool onlyUserAnswers)
            : base("FA_ID", "FormAnswer", OnlyFormStatement + OnlyNotActivityStatement,
                   new DbIntParameter("formId",formDefinition.FormDefinitionInternalId),
                   new DbDateTimeParameter("orderByCurrentDate", CurrentDateTime.Instance.Get().AddDays(1)))
        {
            _formDefinition = formDefinition;

            AllowedAnswersSave = true;
            AllowedAnswersDelete = true;
            ReadOnlyAllAnswers = null;
            _userOwner = formDefinition.UserOwner;
            _activityOwner = null;
            if (onlyUserAnswers)
            {
                AddDefaultCondition(OnlyUserStatement, new DbIntParameter("userId", formDefinition.UserOwner.UserInternalId));
            }
            
            // The coalesce falls back to @orderByCurrentDate, which is now plus one day, so an
            // answer with neither FA_LastChanged nor FA_Posted sorts ahead of answers stamped up
            // to now; equal times fall back to FA_ID, highest id first.
            SetItemsOrder(new SortingDescription("datetime(coalesce(FormAnswer.FA_LastChanged, FormAnswer.FA_Posted, @orderByCurrentDate),'localtime')", SortingDirection.Descending), new SortingDescription("FormAnswer.FA_ID", SortingDirection.Descending));
        }

        /// <summary>
        /// Answers to one form for one customer, with no APP_ID restriction; the activity owner
        /// comes from the form definition, so LoadItems and every loaded answer see it.
        /// </summary>
        internal FormAnswerCollection(FormDefinition formDefinition, Customer customer, bool onlyUserAnswers)
            : base("FA_ID", "FormAnswer", OnlyFormStatement + OnlyCustomerStatement,
                   new DbIntParameter("formId",formDefinition.FormDefinitionInternalId),
                   new DbIntParameter("customerId",customer.CustomerInternalId),
                   new DbDateTimeParameter("orderByCurrentDate", CurrentDateTime.Instance.Get().AddDays(1)))
        {
            _formDefinition = formDefinition;

            AllowedAnswersSave = true;
            AllowedAnswersDelete = true;
            ReadOnlyAllAnswers = null;
            _userOwner = formDefinition.UserOwner;
            _activityOwner = formDefinition.ActivityOwner;
            if (onlyUserAnswers)
            {
                AddDefaultCondition(OnlyUserStatement, new DbIntParameter("userId", formDefinition.UserOwner.UserInternalId));
            }
            SetItemsOrder(new SortingDescription("datetime(coalesce(FormAnswer.FA_LastChanged, FormAnswer.FA_Posted, @orderByCurrentDate),'localtime')", SortingDirection.Descending), new SortingDescription("FormAnswer.FA_ID", SortingDirection.Descending));
        }

        /// <summary>
        /// All answers for a customer whose form is available at a visit or via a task, joined in
        /// the table expression; OnlyReadOnlyAnswersStatement then drops answers listed in
        /// EditableFormAnswers or with status 1 or 8. That static field is already set here, since
        /// static fields are initialized before any instance constructor runs. No form definition
        /// or owners are kept.
        /// </summary>
        internal FormAnswerCollection(Customer customer)
            : base("FA_ID", $@"FormAnswer
         join Form
           on Form.FRM_ID = FormAnswer.FRM_ID
          and Form.FRM_AvailableAt in (@listAvailableAtVisit, @listAvailableAtDrivenByTask)", $@"
         and FormAnswer.CUS_ID = @customerId{OnlyReadOnlyAnswersStatement}",
                   new DbStringParameter("listAvailableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit), true),
                   new DbStringParameter("listAvailableAtDrivenByTask", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.DrivenByTask), true),
                   new DbIntParameter("customerId",customer.CustomerInternalId),
                   new DbDateTimeParameter("orderByCurrentDate", CurrentDateTime.Instance.Get().AddDays(1)))
        {
            AllowedAnswersSave = true;
            AllowedAnswersDelete = true;
            ReadOnlyAllAnswers = null;
            _userOwner = null;
            _activityOwner = null;
            SetItemsOrder(new SortingDescription("datetime(coalesce(FormAnswer.FA_LastChanged, FormAnswer.FA_Posted, @orderByCurrentDate),'localtime')", SortingDirection.Descending), new SortingDescription("FormAnswer.FA_ID", SortingDirection.Descending));
        }

        /// <summary>
        /// Every answer filled in by one user, loaded read-only with saving and deleting turned
        /// off.
        /// </summary>
        internal FormAnswerCollection(User user)
            : base("FA_ID", "FormAnswer", $"{OnlyUserStatement}",
                   new DbIntParameter("userId", user.UserInternalId),
                   new DbDateTimeParameter("orderByCurrentDate", CurrentDateTime.Instance.Get().AddDays(1)))
        {
            AllowedAnswersSave = false;
            AllowedAnswersDelete = false;
            ReadOnlyAllAnswers = true;
            _userOwner = user;
            _activityOwner = null;
            SetItemsOrder(new SortingDescription("datetime(coalesce(FormAnswer.FA_LastChanged, FormAnswer.FA_Posted, @orderByCurrentDate),'localtime')", SortingDirection.Descending), new SortingDescription("FormAnswer.FA_ID", SortingDirection.Descending));
        }
        /// <summary>
        /// Read by Load at the moment each FormAnswer is created, so changing a flag affects only
        /// answers created afterwards.
        /// </summary>
        internal bool AllowedAnswersSave { get; set; }
        internal bool AllowedAnswersDelete { get; set; }
        /// <summary>
        /// Null in the form and customer constructors and true in the user constructor; the
        /// nullable value is passed to FormAnswer as it is.
        /// </summary>
        internal bool? ReadOnlyAllAnswers { get; set; }

        public FormAnswer GetFormAnswer(int answerInternalid)
        {
            return GetObjectByInternalId(answerInternalid);
        }

        public FormAnswer GetFormAnswerAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// SetParamtersForFilters must run before base.LoadItems so the read-only and editable
        /// flags exist as SQL filters when the query is built; a null _activityOwner (first,
        /// customer and user constructors, or a form definition without one) selects the
        /// non-activity variants.
        /// </summary>
        public IEnumerable<int> LoadItems(FormAnswerCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetParamtersForFilters(_activityOwner);
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Builds each answer from its primary key with this collection's owners and permission
        /// flags; the cost center is null when the collection has no form definition.
        /// </summary>
        protected override FormAnswer Load(int primaryKey)
        {
            return new FormAnswer(primaryKey, _userOwner, _activityOwner, AllowedAnswersSave, AllowedAnswersDelete, ReadOnlyAllAnswers, _formDefinition?.ParentCostCenter);
        }

        /// <summary>
        /// Excludes answers listed in EditableFormAnswers and answers whose FA_Status is 1 or 8;
        /// the two numbers are formatted into the SQL text, not bound as parameters.
        /// </summary>
        private static readonly string OnlyReadOnlyAnswersStatement = string.Format(@"
         and FormAnswer.FA_ID not in (select EditableFormAnswers.ANS_ID
                                        from EditableFormAnswers)
         and FormAnswer.FA_Status not in({0}, {1})", 1, 8);
    }
}
