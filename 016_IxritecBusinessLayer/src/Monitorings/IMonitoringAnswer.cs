/*
 * Public and internal contracts for a monitoring answer. The public interface exposes read-only
 * state, the definition, the digital process status and per-product question availability. The
 * internal interface adds settable keys that tie the answer to a monitoring, sales team, customer,
 * flags, product group, campaign, activity and user, plus access to expression parsing and
 * configuration repositories.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Monitorings.MonitoringQuestionExpressionParser;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Products;
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Monitorings
{
    public interface IMonitoringAnswer
    {
        bool IsReadOnly { get; }
        
        MonitoringDefinition MonitoringDefinition { get; }
        DigitalProcessStatus DigitalProcessStatus { get; }
        int? MonitoringAnswerInternalId { get; }
        bool GetQuestionIsAvailableForMonitoringProduct(MonitoringQuestion question, Product product);
        /// <summary>
        /// Returns a List&lt;int&gt; for the question across several products; when products is
        /// omitted it is null, and handling that is left to the implementation.
        /// </summary>
        List<int> GetQuestionIsAvailableForMonitoringProducts(MonitoringQuestion question, IEnumerable<Product> products = null);

        CustomMonitoringExtensions GetCustomMonitoringExtensions();
    }

    internal interface IMonitoringAnswerInternal : IMonitoringAnswer
    {
        int MonitoringId { get; set; }
        int? ActiveDeploymentInternalId { get; }

        int MonitoringSalesTeamId { get; set; }

        Customer Customer { get; set; }

        Flags Flags { get; set; }
        int? ProductGroupId { get; set; }
        int? CampaignId { get; set; }
        int? ActivityId { get; set; }

        DateTime? ActivityStartDate { get; set; }

        int UserId { get; set; }
        /// <summary>
        /// Redeclares the base property with a setter, hiding it, so the id can be written only
        /// through the internal interface while public callers can only read it.
        /// </summary>
        int? MonitoringAnswerInternalId { get; set; }

        DateTime? AnsweredDate { get; set; }
        /// <summary>
        /// A Guid id, read-only, kept apart from the nullable internal id above.
        /// </summary>
        Guid TemporaryAnswerInternalId { get; }

        bool IsOpenEdit { get; }

        ExpressionParserRepository ExpressionParserRepository { get; }

        void SetListedProductsForMonitorings(bool clearCache = false);

        MonitoringConfigurationRepository GetMonitoringConfigurationRepository();
    }
}
