/*
 * Wraps one business-layer CustomerActivity as a read-only history view for the application layer.
 * Simple scalar properties read straight through to the wrapped activity, while codelist values,
 * labels, the customer, the user and every related collection are fetched inside
 * CustomTaskScheduler.Schedule. Each of those methods writes into a local variable captured by the
 * lambda and returns it after the await. The historical collection methods share one shape: take a
 * collection from the activity's customer, build a filter builder tied to this activity, call
 * LoadItems with it, wrap each business item in its application-layer type, and return the list
 * inside a Collection or CollectionPresenter.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Locations;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Objectives;
using Ixritec.ApplicationLayer.PosMaterials;
using Ixritec.ApplicationLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Instances can only be created inside this assembly, from an existing CustomerActivity. The
    /// wrapped reference is readonly, so one ActivityHistory always describes the same activity
    /// object.
    /// </summary>
    public class ActivityHistory
    {
        /// <summary>
        /// The reference is stored without a null check, so a null activity only fails later, on
        /// the first member that reads it.
        /// </summary>
        internal ActivityHistory(BusinessLayer.Activities.CustomerActivity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Returns the same nullable internal id that Equals compares, so two wrappers with equal
        /// values here are treated as equal.
        /// </summary>
        public int? ActivityHistoryInternaId
        {
            get { return _activity.ActivityInternalId; }
        }

        public decimal? DecimalField
        {
            get { return _activity.DecimalField; }
        }

        public string Description
        {
            get { return _activity.Description; }
        }

        /// <summary>
        /// Reading .Value on the nullable End throws InvalidOperationException when the activity
        /// has no end time; Start below behaves the same way.
        /// </summary>
        public DateTime End
        {
            get { return _activity.End.Value; }
        }

        public string Id
        {
            get { return _activity.Id; }
        }

        public int? IntegerField
        {
            get { return _activity.IntegerField; }
        }

        public string Note
        {
            get { return _activity.Note; }
        }

        /// <summary>
        /// A plain numeric cast from the business priority with no range check. A business value
        /// with no matching ActivityPriority member still passes through as an unnamed enum value;
        /// Status below is cast the same way.
        /// </summary>
        public ActivityPriority Priority
        {
            get { return (ActivityPriority)_activity.Priority; }
        }

        public DateTime Start
        {
            get { return _activity.Start.Value; }
        }

        public ActivityStatus Status
        {
            get { return (ActivityStatus)_activity.Status; }
        }

        public string TextField
        {
            get { return _activity.TextField; }
        }

        /// <summary>
        /// Exposes the wrapped activity typed as the base Activity class, which lets Equals read
        /// another instance's internal id.
        /// </summary>
        internal BusinessLayer.Activities.Activity ActivityBl
        {
            get { return _activity; }
        }

        /// <summary>
        /// Equality rests only on ActivityInternalId; no other field is compared. Any object that
        /// is not an ActivityHistory, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            var last = obj as ActivityHistory;
            if (last != null)
            {
                var id = ActivityBl.ActivityInternalId;
                var otherId = last.ActivityBl.ActivityInternalId;
                // Both the value and its presence must match. For example, ids 5 and 5 give true;
                // null and null give 0 == 0 and false == false, so true; null and 0 give 0 == 0
                // but false != true, so false. The single & evaluates both sides, which gives the
                // same result here as && would.
                result = id.GetValueOrDefault() == otherId.GetValueOrDefault() & id.HasValue == otherId.HasValue;
            }
            return result;
        }

        /// <summary>
        /// The result starts as a zero TimeSpan and is overwritten inside the scheduled action. The
        /// method returns it only after the await, once the action has run.
        /// </summary>
        public async Task<TimeSpan> GetActualDurationAsync()
        {
            var result = new TimeSpan();
            await CustomTaskScheduler.Schedule(() => result = _activity.ActualDuration);
            return result;
        }

        /// <summary>
        /// The label is read from a static member of Activity, so every instance returns the same
        /// text. The other label getters in this class follow the same pattern.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.Codelist1Label);
            return result;
        }

        /// <summary>
        /// Returns null when the activity has no value for this codelist; otherwise it wraps the
        /// business item in a new CodelistItem. Codelists 2 to 6 and the reason, purpose and type
        /// getters work the same way.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Codelist1Value != null)
                {
                    result = new CodelistItem(_activity.Codelist1Value);
                }
            });
            return result;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.Codelist2Label);
            return result;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Codelist2Value != null)
                {
                    result = new CodelistItem(_activity.Codelist2Value);
                }
            });
            return result;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.Codelist3Label);
            return result;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Codelist3Value != null)
                {
                    result = new CodelistItem(_activity.Codelist3Value);
                }
            });
            return result;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.Codelist4Label);
            return result;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Codelist4Value != null)
                {
                    result = new CodelistItem(_activity.Codelist4Value);
                }
            });
            return result;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.Codelist5Label);
            return result;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Codelist5Value != null)
                {
                    result = new CodelistItem(_activity.Codelist5Value);
                }
            });
            return result;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.Codelist6Label);
            return result;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Codelist6Value != null)
                {
                    result = new CodelistItem(_activity.Codelist6Value);
                }
            });
            return result;
        }

        /// <summary>
        /// Loads all current objectives that the customer holds for this activity, with no filter
        /// builder. It then keeps only those whose business status is Completed, so a customer with
        /// no completed objectives yields an empty presenter.
        /// </summary>
        public async Task<CollectionPresenter<CurrentObjective>> GetCurrentCompletedObjectivesAsync()
        {
            var objectives = new System.Collections.Generic.List<CurrentObjective>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Customer is dereferenced without a null check, so this method and the historical
                // collection methods below need the activity to have a customer. Without one, the
                // failure happens inside the scheduled action.
                var currentObjectives = _activity.Customer.GetObjectivesForCustomer(_activity).CurrentObjectives;
                currentObjectives.LoadItems();
                foreach (var current in currentObjectives)
                {
                    if (current.Status == BusinessLayer.Objectives.ObjectiveStatus.Completed)
                    {
                        objectives.Add(new CurrentObjective(current));
                    }
                }
            });
            return new CollectionPresenter<CurrentObjective>(objectives);
        }

        /// <summary>
        /// Unlike the collection methods, this getter checks Customer for null and returns null
        /// instead of failing.
        /// </summary>
        public async Task<Customer> GetCustomerAsync()
        {
            Customer result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Customer != null)
                {
                    result = new Customer(_activity.Customer);
                }
            });
            return result;
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.DecimalFieldLabel);
            return result;
        }

        /// <summary>
        /// The filter limits the customer's final compensations to those created on this activity
        /// before LoadItems fills the collection. Each loaded item is wrapped once.
        /// </summary>
        public async Task<Collection<FinalCompensation>> GetHistoricalCompensationsAsync()
        {
            var compensations = new System.Collections.Generic.List<FinalCompensation>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var finalCompensations = _activity.Customer.FinalCompensations;
                var builder = new BusinessLayer.Documents.Compensations.FinalCompensationCollectionFilterBuilder();
                builder.FilterFinalCompensationsCreatedOnActivity(_activity);
                finalCompensations.LoadItems(builder);
                foreach (var compensation in finalCompensations)
                {
                    compensations.Add(new FinalCompensation(compensation));
                }
            });
            return new Collection<FinalCompensation>(compensations);
        }

        /// <summary>
        /// A single Customer wrapper is built before the loop, and every FinalContract created in
        /// this call shares it.
        /// </summary>
        public async Task<Collection<FinalContract>> GetHistoricalContractsAsync()
        {
            var contracts = new System.Collections.Generic.List<FinalContract>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var finalContracts = _activity.Customer.FinalContracts;
                var builder = new BusinessLayer.Contracts.FinalContractCollectionFilterBuilder();
                builder.FilterFinalContractsCreatedOnActivity(_activity);
                finalContracts.LoadItems(builder);
                var customer = new Customer(_activity.Customer);
                foreach (var contract in finalContracts)
                {
                    contracts.Add(FinalContract.Create(contract, false, customer));
                }
            });
            return new Collection<FinalContract>(contracts);
        }

        /// <summary>
        /// Each answer is paired with a new FormDefinition wrapper built from that answer's own
        /// definition, so answers to different forms keep their own definitions.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyFormAnswer>> GetHistoricalFormAnswersAsync()
        {
            var formAnswers = new System.Collections.Generic.List<ReadOnlyFormAnswer>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var historicalFormAnswers = _activity.Customer.HistoricalFormAnswers;
                var builder = new BusinessLayer.Forms.FormAnswerCollectionFilterBuilder();
                builder.FilterFormAnswersFilledOnActivity(_activity);
                historicalFormAnswers.LoadItems(builder);
                foreach (var answer in historicalFormAnswers)
                {
                    formAnswers.Add(new ReadOnlyFormAnswer(answer, new FormDefinition(answer.FormDefinition)));
                }
            });
            return new CollectionPresenter<ReadOnlyFormAnswer>(formAnswers);
        }

        /// <summary>
        /// Two filters are stacked on one builder: locations created on this activity, and
        /// read-only locations. These are in addition to the activity already being passed to
        /// GetLocations.
        /// </summary>
        public async Task<Collection<ReadOnlyLocation>> GetHistoricalLocationsAsync()
        {
            var readOnlyLocations = new System.Collections.Generic.List<ReadOnlyLocation>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var historicalLocations = _activity.Customer.GetLocations(_activity);
                var builder = new BusinessLayer.Locations.LocationCollectionFilterBuilder();
                builder.FilterLocationsCreatedOnActivity(_activity);
                builder.FilterReadOnlyLocations();
                historicalLocations.LoadItems(builder);
                foreach (var loc in historicalLocations)
                {
                    readOnlyLocations.Add(new ReadOnlyLocation(loc));
                }
            });
            return new Collection<ReadOnlyLocation>(readOnlyLocations);
        }

        /// <summary>
        /// The filters restrict answers to those filled by this activity's user and on this
        /// activity. Each definition wrapper also receives the customer.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalMonitoringAnswer>> GethistoricalMonitoringsAsync()
        {
            var monitorings = new System.Collections.Generic.List<HistoricalMonitoringAnswer>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // The builder is fully configured before the collection is fetched and loaded, so
                // LoadItems sees both filters.
                var builder = new BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollectionFilterBuilder();
                builder.FilterMonitoringAnswersFilledBy(_activity.User);
                builder.FilterMonitoringAnswersFilledOn(_activity);
                var historicalMonitoringAnswers = _activity.Customer.GetHistoricalMonitorings();
                historicalMonitoringAnswers.LoadItems(builder);
                foreach (var ans in historicalMonitoringAnswers)
                {
                    monitorings.Add(new HistoricalMonitoringAnswer(ans, new MonitoringDefinition(ans.MonitoringDefinition, _activity.Customer)));
                }
            });
            return new CollectionPresenter<HistoricalMonitoringAnswer>(monitorings);
        }

        /// <summary>
        /// Unlike the other collection methods, this one hands the loaded business collection to
        /// the presenter together with a projection, instead of wrapping each item here. The result
        /// stays null only if the scheduled action does not complete.
        /// </summary>
        public async Task<FinalOrdersListPresenter> GetFinalOrdersListPresenterAsync()
        {
            FinalOrdersListPresenter result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var finalOrderCollectionFilterBuilder = new BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder();
                finalOrderCollectionFilterBuilder.FilterFinalOrdersCreatedOnActivity(_activity);
                var finalOrders = _activity.Customer.FinalOrders;
                finalOrders.LoadItems(finalOrderCollectionFilterBuilder);
                result = new FinalOrdersListPresenter(finalOrders, x => new FinalOrder(x));
            });
            return result;
        }

        /// <summary>
        /// Planograms are collected only when the activity is Closed; for any other status the
        /// method returns an empty presenter. Among the loaded planograms, only Compliant and
        /// NonCompliant ones are kept, and every other status is skipped.
        /// </summary>
        public async Task<CollectionPresenter<Planograms.Planogram>> GetHistoricalPlanogramsAsync()
        {
            var planograms = new System.Collections.Generic.List<Planograms.Planogram>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Status == BusinessLayer.Activities.ActivityStatus.Closed)
                {
                    var planograms1 = _activity.Customer.GetPlanograms(_activity);
                    planograms1.LoadItems();
                    foreach (var planogram in planograms1)
                    {
                        if (planogram.Status == BusinessLayer.Planograms.PlanogramStatus.Compliant || planogram.Status == BusinessLayer.Planograms.PlanogramStatus.NonCompliant)
                        {
                            planograms.Add(new Planograms.Planogram(planogram));
                        }
                    }
                }
            });
            return new CollectionPresenter<Planograms.Planogram>(planograms);
        }

        /// <summary>
        /// Loads the customer's POS audits filtered to those created on this activity, and wraps
        /// each one as a PosAudit.
        /// </summary>
        public async Task<CollectionPresenter<PosAudit>> GetHistoricalPosAuditsAsync()
        {
            var posAudits = new System.Collections.Generic.List<PosAudit>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var finalPosAudits = _activity.Customer.PosAudits;
                var builder = new BusinessLayer.PosMaterials.PosAudits.FinalPosAuditCollectionFilterBuilder();
                builder.FilterPosAuditsCreatedOnActivity(_activity);
                finalPosAudits.LoadItems(builder);
                foreach (var posAudit in finalPosAudits)
                {
                    posAudits.Add(new PosAudit(posAudit));
                }
            });
            return new CollectionPresenter<PosAudit>(posAudits);
        }

        /// <summary>
        /// Movements created on this activity are loaded, and then each one is converted to a
        /// delivery or pickup wrapper by CreatePosMaterialMovement.
        /// </summary>
        public async Task<Collection<PosMaterialMovement>> GetHistoricalPosMaterialMovementsAsync()
        {
            var posMaterialMovements = new System.Collections.Generic.List<PosMaterialMovement>();
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PosMaterials.PosMaterialMovementCollection current = _activity.Customer.PosMaterialMovements;
                BusinessLayer.PosMaterials.PosMaterialMovementCollectionFilterBuilder builder = new BusinessLayer.PosMaterials.PosMaterialMovementCollectionFilterBuilder();
                builder.FilterPosMaterialMovementsCreatedOnActivity(_activity);
                current.LoadItems(builder);
                foreach (var posMaterial in current)
                {
                    posMaterialMovements.Add(CreatePosMaterialMovement(posMaterial));
                }
            });
            return new Collection<PosMaterialMovement>(posMaterialMovements);
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.IntegerFieldLabel);
            return result;
        }

        /// <summary>
        /// Returns null when no no-order reason is set; otherwise it returns a wrapped codelist
        /// item.
        /// </summary>
        public async Task<CodelistItem> GetNoOrderReasonAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.NoOrderReason != null)
                {
                    result = new CodelistItem(_activity.NoOrderReason);
                }
            });
            return result;
        }

        /// <summary>
        /// The start and end out-of-position reasons are read from two separate business properties
        /// and are wrapped independently.
        /// </summary>
        public async Task<CodelistItem> GetOutOfPositionReasonStartAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.OutOfPositionStartReason != null)
                {
                    result = new CodelistItem(_activity.OutOfPositionStartReason);
                }
            });
            return result;
        }

        public async Task<CodelistItem> GetOutOfPositionReasonEndAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.OutOfPositionEndReason != null)
                {
                    result = new CodelistItem(_activity.OutOfPositionEndReason);
                }
            });
            return result;
        }

        public async Task<CodelistItem> GetNoVisitReasonAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.NoVisitReason != null)
                {
                    result = new CodelistItem(_activity.NoVisitReason);
                }
            });
            return result;
        }

        public async Task<CodelistItem> GetPurposeAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Purpose != null)
                {
                    result = new CodelistItem(_activity.Purpose);
                }
            });
            return result;
        }

        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => result = BusinessLayer.Activities.Activity.TextFieldLabel);
            return result;
        }

        public async Task<CodelistItem> GetTypeAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.Type != null)
                {
                    result = new CodelistItem(_activity.Type);
                }
            });
            return result;
        }

        /// <summary>
        /// Returns null when the activity has no user; otherwise it returns a new User wrapper on
        /// each call.
        /// </summary>
        public async Task<User> GetUserAsync()
        {
            User result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity.User != null)
                {
                    result = new User(_activity.User);
                }
            });
            return result;
        }

        /// <summary>
        /// Computed synchronously as End minus Start, for example Start 09:00 and End 10:30 give
        /// 01:30:00. If End is earlier than Start the TimeSpan is negative, and a missing Start or
        /// End throws from .Value.
        /// </summary>
        public TimeSpan PlannedDuration()
        {
            var ed = _activity.End;
            var es = ed.Value;
            return es.Subtract(_activity.Start.Value);
        }

        /// <summary>
        /// Delivery and DeliveryRequest movements both become delivery movements. Every other type,
        /// including any type added later, falls through to the pickup wrapper.
        /// </summary>
        static PosMaterialMovement CreatePosMaterialMovement(BusinessLayer.PosMaterials.PosMaterialMovement posMaterialMovement)
        {
            PosMaterialMovement result;
            if (posMaterialMovement.Type == BusinessLayer.PosMaterials.PosMaterialMovementType.Delivery || posMaterialMovement.Type == BusinessLayer.PosMaterials.PosMaterialMovementType.DeliveryRequest)
            {
                result = new PosMaterialDeliveryMovement(posMaterialMovement);
            }
            else
            {
                result = new PosMaterialPickupMovement(posMaterialMovement);
            }
            return result;
        }

        /// <summary>
        /// The wrapped business activity, typed as CustomerActivity so that customer-specific
        /// members such as Customer are reachable; every member of this class reads through it.
        /// </summary>
        private readonly BusinessLayer.Activities.CustomerActivity _activity;
    }
}
