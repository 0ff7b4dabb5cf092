/*
 * Represents a monitoring product of the initial kind. It passes every constructor argument to the
 * base product unchanged and adds only a fixed Type value.
 */
using System;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using BlCampaign = Ixritec.BusinessLayer.Campaigns.Campaign;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.ApplicationLayer.Monitorings.Data;
using BusinessLayerSalesTeam = Ixritec.BusinessLayer.SalesTeams.SalesTeam;
using Ixritec.BusinessLayer.Customers;
using ValidationStatus = Ixritec.ApplicationLayer.Monitorings.Data.ValidationStatus;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class EditableInitialMonitoringProduct : EditableMonitoringProduct
    {
        #region constructors

        /// <summary>
        /// All dependencies go straight to the base constructor, and this class adds no state of
        /// its own.
        /// </summary>
        internal EditableInitialMonitoringProduct(BlobUploader blobUploader, BusinessLayer.Monitorings.EditableInitialMonitoringProduct editableInitialMonitoringProduct, CollectionPresenter<MonitoringQuestion> monitoringQuestions, Func<ValidationStatus, Task> updateAnswerValidationStatus, Customer customer, BlCampaign campaign, BusinessLayerSalesTeam salesTeam, EditableMonitoringAnswer editableMonitoringAnswer)
            : base(blobUploader, editableInitialMonitoringProduct, monitoringQuestions, updateAnswerValidationStatus, customer, campaign, salesTeam, editableMonitoringAnswer)
        {

        }

        #endregion

        #region public members

        /// <summary>
        /// Always reports Initial, so callers can tell this product apart from other editable
        /// product types without a type check.
        /// </summary>
        public override EditableMonitoringProductType Type
        {
            get { return EditableMonitoringProductType.Initial; }
        }

        #endregion
    }
}
