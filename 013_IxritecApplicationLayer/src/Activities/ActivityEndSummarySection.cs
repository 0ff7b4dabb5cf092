using System;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Class represents side of <see cref="BusinessLayer.Activities.ActivityEndSummarySectionCollection"/> for programming in upper layers.
    /// </summary>
    public class ActivityEndSummarySection
    {
        /// <summary>
        /// Maps the business-layer section type onto the matching application-layer value. Any type
        /// not listed throws ArgumentException, so a new business type needs a case here.
        /// </summary>
        internal ActivityEndSummarySection(BusinessLayer.Activities.ActivityEndSummarySection blSection)
        {
            BlActivityEndSummarySection = blSection;

            switch (BlActivityEndSummarySection.Type)
            {
                case BusinessLayer.Activities.ActivityEndSummarySectionType.ActivityNote:
                    Type = ActivityEndSummarySectionType.ActivityNote;
                    break;
                case BusinessLayer.Activities.ActivityEndSummarySectionType.NextActivity:
                    Type = ActivityEndSummarySectionType.NextActivity;
                    break;
                case BusinessLayer.Activities.ActivityEndSummarySectionType.NoOrderReason:
                    Type = ActivityEndSummarySectionType.NoOrderReason;
                    break;
                case BusinessLayer.Activities.ActivityEndSummarySectionType.Statistics:
                    Type = ActivityEndSummarySectionType.Statistics;
                    break;
                case BusinessLayer.Activities.ActivityEndSummarySectionType.StoreRatingChange:
                    Type = ActivityEndSummarySectionType.StoreRatingChange;
                    break;
                case BusinessLayer.Activities.ActivityEndSummarySectionType.MyGames:
                    Type = ActivityEndSummarySectionType.MyGames;
                    break;
                default:
                    throw new System.ArgumentException("Unknown section type");
            }
        }

        /// <summary>
        /// Gets an instance of <see cref="ActivityEndSummarySectionType"/> representing type of this <see cref="ActivityEndSummarySection"/>.
        /// </summary>
        public ActivityEndSummarySectionType Type { get; }

        /// <summary>
        /// Gets or sets a value indicating wheter this <see cref="ActivityEndSummarySection"/> should be visible.
        /// </summary>
        public bool IsVisible
        {
            get { return this.BlActivityEndSummarySection.IsVisible; }
            set { this.BlActivityEndSummarySection.IsVisible = value; }
        }

        /// <summary>
        /// Gets an instance of <see cref="BusinessLayer.Activities.ActivityEndSummarySection"/> representing current underlying bl entity.
        /// </summary>
        internal BusinessLayer.Activities.ActivityEndSummarySection BlActivityEndSummarySection { get; }
    }
}
