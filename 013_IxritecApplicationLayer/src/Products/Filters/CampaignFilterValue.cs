/*
 * One entry of the campaign filter. It is either the "all campaigns" choice, with a null Campaign,
 * or one specific campaign, and in both cases it carries the campaign period it was built for.
 */
using System;
using Ixritec.ApplicationLayer.Campaigns;
using CampaignPeriod = Ixritec.BusinessLayer.Campaigns.CampaignPeriod;

namespace Ixritec.ApplicationLayer.Products.Filters
{
        public class CampaignFilterValue
        {
                #region Constructors

                internal CampaignFilterValue(Campaign value, CampaignFilterType type, CampaignPeriod period)
                {
                        Campaign = value;
                        Type = type;
                        Period = period;
                }

                #endregion

                #region Properties

                public Campaign Campaign { get; private set; }

                public CampaignFilterType Type { get; private set; }

                /// <summary>
                /// This is internal because only the filter code reads it, to pass the period to
                /// the product filter builder.
                /// </summary>
                internal CampaignPeriod Period { get; private set; }

                #endregion

                #region Equality members

                /// <summary>
                /// Campaign, Type and Period are compared with the static object.Equals. For that
                /// reason, two "All" entries compare equal when their periods match, even though
                /// both have a null Campaign.
                /// </summary>
                public bool Equals(CampaignFilterValue filterValue)
                {
                        return
                            filterValue != null &&
                            Equals(filterValue.Campaign, Campaign) &&
                            Equals(filterValue.Type, Type) &&
                            Equals(filterValue.Period, Period);
                }

                #endregion
        }
}
