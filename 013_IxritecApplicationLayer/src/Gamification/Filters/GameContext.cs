/*
 * GameContext describes the situation in which gamification KPIs (quests) are judged: an optional
 * object type, a flag for showing finished quests, and a list of typed fields. Each field carries
 * a value and a database parameter named "@context_" plus a short field name. Static factories
 * build contexts from a customer, activity, task, monitoring, form or editable document. The async
 * factories first load the related customer, sales team or order type. GetIsKpiValidForContext
 * then filters KPIs against the context, and GameContextField maps field types to database names
 * and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.ApplicationLayer.Gamification.Filters
{
    /// <summary>
    /// Holds the object type and the context fields that KPI filtering and database queries use; a
    /// context is built only through the static factories because every constructor is private.
    /// </summary>
    class GameContext
    {
        private readonly GameObjectType? _gameObjectType;

        public GameObjectType? GameObjectType => _gameObjectType;

        public List<GameContextField> GameContextFields { get; }

        public bool ShowFinishedQuests { get; set; }

        /// <summary>
        /// Creates an empty field list here because the factories' object initializers write
        /// "GameContextFields = { ... }", which calls Add on this existing get-only list rather
        /// than assigning a new one.
        /// </summary>
        private GameContext(GameObjectType? gameObjectType)
        {
            _gameObjectType = gameObjectType;
            GameContextFields = new List<GameContextField>();
        }

        /// <summary>
        /// Single-field context with no object type, so GetIsKpiValidForContext skips the
        /// object-type check and KPIs of any type pass it.
        /// </summary>
        private GameContext(GameContextFieldType type, string value)
        {
            _gameObjectType = null;
            GameContextFields = new List<GameContextField>
            {
                new GameContextField(type, value)
            };
        }

        private GameContext(GameContextFieldType type, int? value)
        {
            _gameObjectType = null;
            GameContextFields = new List<GameContextField>
            {
                new GameContextField(type, value)
            };
        }

        public static GameContext CreateGameContextForCustomer(Customer customer)
        {
            return new GameContext(GameContextFieldType.Customer, customer.CustomerInternalId);
        }

        public static GameContext CreateGameContextForActivity(CustomerActivity activity, Customer customer)
        {
            // A null object type leaves KPIs of every object type eligible; only the appointment
            // and customer fields narrow this context.
            return new GameContext((JsonSerializableData.GameObjectType?)null)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Appointment, activity.ActivityInternalId),
                    new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId)
                }
            };
        }

        public static GameContext CreateGameContextForMonitoringQuests(CustomerActivity activity, Customer customer, MonitoringDefinition monitoringDefinition)
        {
            GameContext gameContext = new GameContext(JsonSerializableData.GameObjectType.Monitorings);
                
            gameContext.GameContextFields.Add(new GameContextField(GameContextFieldType.Appointment, activity.ActivityInternalId));
            gameContext.GameContextFields.Add(new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId));
            // Without a definition, no MonitoringDefinition field is added at all, so
            // ContainsFieldValue reports false for it rather than finding a null value.
            if (monitoringDefinition != null)
            {
                gameContext.GameContextFields.Add(new GameContextField(GameContextFieldType.MonitoringDefinition,
                    monitoringDefinition.MonitoringDefinitionInternalId));
            }
            return gameContext;
        }

        public static GameContext CreateGameContextForTaskQuests(CustomerActivity activity, Customer customer, Tasks.Task task)
        {
            // A null task still adds a Task field, but with a null value, so ContainsFieldValue is
            // true for it while its ValueAsString is null.
            return new GameContext(JsonSerializableData.GameObjectType.Task)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Appointment, activity.ActivityInternalId),
                    new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId),
                    new GameContextField(GameContextFieldType.Task, task?.TaskBl.TaskInternalId)
                }
            };
        }

        public static GameContext CreateGameContextForActivityQuests(Customer customer)
        {
            return new GameContext(JsonSerializableData.GameObjectType.Appointment)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId)
                }
            };
        }

        public static GameContext CreateGameContextForOrderQuests(CustomerActivity activity, Customer customer)
        {
            return new GameContext(JsonSerializableData.GameObjectType.Orders)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Appointment, activity.ActivityInternalId),
                    new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId)
                }
            };
        }

        public static GameContext CreateGameContextForFormQuests(CustomerActivity activity, Customer customer, FormDefinition formDefinition)
        {
            GameContext gameContext = new GameContext(JsonSerializableData.GameObjectType.Forms)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Appointment, activity.ActivityInternalId),
                    new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId)
                }
            };
            // As with monitorings, a missing form definition omits the FormDefinition field
            // entirely instead of storing null.
            if (formDefinition != null)
            {
                gameContext.GameContextFields.Add(new GameContextField(GameContextFieldType.FormDefinition,
                    formDefinition.FormDefinitionBl.FormDefinitionInternalId));
            }
            return gameContext;
        }

        public static GameContext CreateGameContextForCustomerFilter(string dbFieldName)
        {
            return new GameContext(GameContextFieldType.Customer, dbFieldName);
        }

        /// <summary>
        /// Awaits the customer, sales team and order type one after another before building the
        /// context; each result is dereferenced without a null check, so a missing one throws here.
        /// </summary>
        public static async Task<GameContext> CreateGameContextForEditableOrderDraftAsync(EditableOrderDraft orderDraft)
        {
            Customer customer = await orderDraft.GetCustomerAsync();
            SalesTeam salesTeam = await orderDraft.GetSalesTeamAsync();
            OrderTypeSTData orderType = await orderDraft.GetTypeAsync();

            return new GameContext(JsonSerializableData.GameObjectType.Orders)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId),
                    new GameContextField(GameContextFieldType.SalesTeam, salesTeam.BlSalesTeam.SalesTeamInternalId),
                    new GameContextField(GameContextFieldType.DocumentType, orderType.Type.CodelistItemInternalId)
                },
                ShowFinishedQuests = false
            };
        }

        public static async Task<GameContext> CreateGameContextForEditableMonitoringAnswerAsync(EditableMonitoringAnswer monitoringAnswer)
        {
            // The customer is read directly from the answer, while the sales team comes from the
            // monitoring definition and must be awaited.
            Customer customer = monitoringAnswer.Customer;
            SalesTeam salesTeam = await monitoringAnswer.MonitoringDefinition.GetSalesTeamAsync();

            return new GameContext(JsonSerializableData.GameObjectType.Monitorings)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Customer, customer.CustomerInternalId),
                    new GameContextField(GameContextFieldType.SalesTeam, salesTeam.BlSalesTeam.SalesTeamInternalId),
                    new GameContextField(GameContextFieldType.MonitoringDefinition, monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId)
                },
                ShowFinishedQuests = false
            };
        }

        public static async Task<GameContext> CreateGameContextForEditableFormAnswerAsync(EditableFormAnswer formAnswer)
        {
            // Customer and sales team go through null-conditional access below, so a missing one
            // yields a field with a null value rather than an exception.
            Customer customer = await formAnswer.GetCustomerAsync();
            SalesTeam salesTeam = await formAnswer.FormDefinition.GetSalesTeamAsync();

            return new GameContext(JsonSerializableData.GameObjectType.Forms)
            {
                GameContextFields =
                {
                    new GameContextField(GameContextFieldType.Customer, customer?.CustomerInternalId),
                    new GameContextField(GameContextFieldType.SalesTeam, salesTeam?.BlSalesTeam.SalesTeamInternalId),
                    new GameContextField(GameContextFieldType.FormDefinition, formAnswer.FormDefinition.FormDefinitionBl.FormDefinitionInternalId)
                },
                ShowFinishedQuests = false
            };
        }

        /// <summary>
        /// Applies a chain of rejections to a KPI and returns true only if it survives all of them;
        /// the order matters because the completion check at the end is the costliest and needs the
        /// KPI's calculator.
        /// </summary>
        public bool GetIsKpiValidForContext(GameKpi kpi, UserGame game, bool justForCurrentLevel = false)
        {
            // Internal KPIs and KPIs without a calculator are never shown, which also guarantees
            // that the calculator used further down exists.
            if (kpi.Internal || kpi.GameKpiData.Calculator == null)
            {
                return false;
            }

            // Drops KPIs tied to a lower level than the player's current one; for example, with
            // current level 3, a level-2 KPI is rejected while a level-4 KPI passes unless
            // justForCurrentLevel is set.
            if (kpi.Level != null && kpi.Level.Value < game.GetCurrentLevel())
            {
                return false;
            }

            // With justForCurrentLevel, higher-level KPIs are also rejected, leaving only KPIs
            // with no level or exactly the current level.
            if (justForCurrentLevel && kpi.Level != null && kpi.Level.Value > game.GetCurrentLevel())
            {
                return false;
            }

            // The object-type filter applies only when the context has a type; the KPI's type
            // string is converted before comparing.
            if (GameObjectType != null)
            {
                var kpiObjectType = GameObjectTypeConverter.StringToGameObjectType(kpi.ObjectType);
                if (!GameObjectType.Equals(kpiObjectType))
                {
                    return false;
                }
            }

            // When finished quests are hidden, open quests always pass; any other KPI passes only
            // while its progress is still below its target.
            if (!ShowFinishedQuests)
            {
                var kpiDataCalculator = kpi.GetCalculator();
                if (kpi.IsOpenQuest())
                {
                    return true;
                }

                var target = kpiDataCalculator.GetTarget();
                GameKpi denominatorKpi = null;
                if (kpi.GameKpiData.DenominatorKpi != null)
                {
                    // A ratio KPI is paired with its denominator KPI by id from the same game; if
                    // none matches, a null denominator value is passed to the calculator.
                    denominatorKpi = game.Kpis.FirstOrDefault(x => x.Id == kpi.GameKpiData.DenominatorKpi.Id);
                }

                var progress = kpiDataCalculator.GetProgress(kpi.KpiValue, denominatorKpi?.KpiValue);
                // Strictly less than the target keeps the quest; for example, target 10 with
                // progress 7 is shown, but progress 10 counts as finished and is hidden.
                return progress.CompareTo(target.Value) < 0;
            }

            return true;
        }

        /// <summary>
        /// Returns the value of the first field of the given type. If no such field exists, Find
        /// yields null and the property access throws, so callers check ContainsFieldValue first.
        /// </summary>
        public string GetFieldValue(GameContextFieldType fieldType)
        {
            return GameContextFields.Find(f => f.GameContextFieldType == fieldType).ValueAsString;
        }

        /// <summary>
        /// True when at least one field of the type exists, even if its value is null.
        /// </summary>
        public bool ContainsFieldValue(GameContextFieldType fieldType)
        {
            return GameContextFields.Find(f => f.GameContextFieldType == fieldType) != null;
        }
    }

    /// <summary>
    /// One typed context value, kept both as a string and as a named database parameter built from
    /// the same value.
    /// </summary>
    class GameContextField
    {
        internal GameContextField(GameContextFieldType contextFieldType, string value)
        {
            GameContextFieldType = contextFieldType;
            // The parameter name is "@context_" plus the short name, for example
            // "@context_salesTeam" for a SalesTeam field.
            DbParameter = new DbStringParameter("@context_" + GetDbNameForContextFieldType(contextFieldType), value, true);
            ValueAsString = value;
        }

        internal GameContextField(GameContextFieldType contextFieldType, int? value)
        {
            GameContextFieldType = contextFieldType;
            DbParameter = new DbIntParameter("@context_" + GetDbNameForContextFieldType(contextFieldType), value);
            // A null integer gives a null string, matching the null parameter value.
            ValueAsString = value?.ToString();
        }

        internal GameContextFieldType GameContextFieldType { get; }
        internal string ValueAsString { get; }
        internal DbParameter DbParameter { get; }

        /// <summary>
        /// Maps a field type to the short name used in parameter names; an enum value with no case
        /// here yields null.
        /// </summary>
        internal static string GetDbNameForContextFieldType(GameContextFieldType contextFieldType)
        {
            String query = null;
            switch (contextFieldType)
            {
                case GameContextFieldType.Appointment:
                    query = "appointment";
                    break;
                case GameContextFieldType.Customer:
                    query = "customer";
                    break;
                case GameContextFieldType.MonitoringDefinition:
                    query = "monitoring";
                    break;
                case GameContextFieldType.Task:
                    query = "task";
                    break;
                case GameContextFieldType.SalesTeam:
                    query = "salesTeam";
                    break;
                case GameContextFieldType.DocumentType:
                    query = "documentType";
                    break;
                case GameContextFieldType.FormDefinition:
                    query = "form";
                    break;
            }
            return query;
        }

        /// <summary>
        /// Reverse of GetDbNameForContextFieldType. Matching is case-sensitive, so "salesteam" is
        /// rejected, and any unknown name throws ArgumentException instead of returning a default.
        /// </summary>
        internal static GameContextFieldType GetGameContextFieldTypeByName(string name)
        {
            switch (name)
            {
                case "appointment": return GameContextFieldType.Appointment;
                case "customer": return GameContextFieldType.Customer;
                case "monitoring": return GameContextFieldType.MonitoringDefinition;
                case "task": return GameContextFieldType.Task;
                case "salesTeam": return GameContextFieldType.SalesTeam;
                case "documentType": return GameContextFieldType.DocumentType;
                case "form": return GameContextFieldType.FormDefinition;
                default: throw new ArgumentException($"Cannot parse {name} to GameContextFieldType");
            }
        }
    }
}
