using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ixritec.ApplicationLayer.Campaigns.Data;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    /// <summary>
    /// Campaign filter data container. Such parameters like: TimeRange, SelectedDate, CampaignTypeId, CampaignPeriodTypes are saved in JSON format.
    /// </summary>
    [DataContract]
    internal class SerializedCampaignsFilterSettings
    {
        /// <summary>
        /// Backing field may stay null after deserialization, because data contract deserialization
        /// skips constructors; the getter covers that.
        /// </summary>
        private List<CampaignPeriodType> _campaignPeriodTypes;

        public SerializedCampaignsFilterSettings()
        {
        }

        /// <summary>
        /// Sample in JSON: { 'campaignWithinPeriod': 2 }
        /// </summary>
        [DataMember(Name = "campaignWithinPeriod")]
        internal CampaignDisplayedDaysType? TimeRange { get; set; }

        /// <summary>
        /// Sample in JSON: { 'selectedDate': '2022-08-02T15:32:36.4775164+03:00' }
        /// </summary>
        [DataMember(Name = "selectedDate")]
        internal DateTime? From { get; set; }

        /// <summary>
        /// Sample in JSON: { 'campaignType': 0 }; 1, 2
        /// </summary>
        [DataMember(Name = "campaignType")]
        internal int? CampaignTypeId { get; set; }

        /// <summary>
        /// Sample in JSON: { 'campaignFilteringPeriods': [ { 'Id': 4 } ] }
        /// </summary>
        [DataMember(Name = "campaignFilteringPeriods")]
        internal List<CampaignPeriodType> CampaignPeriodTypes
        {
            // Never returns null: it creates and keeps an empty list on first read, so callers can
            // add to it directly.
            get
            {
                return _campaignPeriodTypes ?? (_campaignPeriodTypes = new List<CampaignPeriodType>());
            }

            // Setting null is allowed; the next read replaces it with a new empty list.
            set
            {
                _campaignPeriodTypes = value;
            }
        }
    }
}
