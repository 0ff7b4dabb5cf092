/*
 * Wraps a business-layer target for the application layer. Most properties and calculation methods
 * forward straight to the wrapped object, while the target group and territory are wrapped once,
 * in Create, and kept in fields. Instances come only from Create, which is marked as needing
 * scheduler invocation. GetSubTargetsAsync therefore does its loading inside
 * CustomTaskScheduler.Schedule, calls Create for each sub-target in definition order, and returns
 * them in a new CollectionPresenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Territories;
using BlTarget = Ixritec.BusinessLayer.Targets;

namespace Ixritec.ApplicationLayer.Targets
{
    public class Target
    {
        #region Fields

        private readonly BlTarget.Target _target;

        /// <summary>
        /// Set only by Create's object initializer; stays null when the business target has no
        /// group.
        /// </summary>
        private CodelistItem _targetGroup;
        private Territory _territory;

        #endregion

        #region Contructors

        /// <summary>
        /// Private so that every instance goes through Create, which also fills the group and
        /// territory fields.
        /// </summary>
        private Target(BlTarget.Target target)
        {
            _target = target;
        }
        #endregion

        #region Properties

        public CodelistItem TargetGroup
        {
            get { return _targetGroup; }
        }

        public Territory Territory
        {
            get { return _territory; }
        }

        /// <summary>
        /// The digit and decimal-place limits are declared as attributes only; the getter returns
        /// the business value unchanged.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TargetValue
        {
            get { return _target.TargetValue; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Achievement
        {
            get { return _target.Achievement; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Prediction
        {
            get { return _target.Prediction; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DailyNeed
        {
            get { return _target.DailyNeed; }
        }

        public int? Weight
        {
            get { return _target.Weight; }
        }

        public DateTime LastRecalc
        {
            get { return _target.LastRecalc; }
        }

        public DateTime? TargetFrom
        {
            get { return _target.TargetFrom; }
        }

        public DateTime? TargetTill
        {
            get { return _target.TargetTill; }
        }

        public int TargetDefinitionId
        {
            get { return _target.TargetDefinitionId; }
        }

        public int TargetInternalId
        {
            get { return _target.TargetInternalId; }
        }

        public string Subject
        {
            get { return _target.Subject; }
        }

        public string TargetUnitDescription
        {
            get { return _target.TargetUnitDescription; }
        }

        #endregion

        #region Methods

        public decimal? GetActualAchievemntPercentRatio()
        {
            return _target.GetActualAchievemntPercentRatio();
        }

        public decimal? GetOptimalAchievementPercentRatio()
        {
            return _target.GetOptimalAchievementPercentRatio();
        }

        public decimal? GetActualDailyAchievemts()
        {
            return _target.GetActualDailyAchievemts();
        }

        public int GetDaysFromLastUpdate()
        {
            return _target.GetDaysFromLastUpdate();
        }

        public int? GetDaysLeft()
        {
            return _target.GetDaysLeft();
        }

        public decimal? GetEstimation()
        {
            return _target.GetEstimation();
        }

        /// <summary>
        /// The list is filled inside the scheduled delegate and read only after the await
        /// completes, so the presenter receives every loaded sub-target.
        /// </summary>
        public async Task<CollectionPresenter<Target>> GetSubTargetsAsync()
        {
            var result = new List<Target>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blTargets = _target.SubTargets;
                // Items must be loaded before they are projected. Reusing Create gives each
                // sub-target wrapped group and territory objects too, and Create's scheduler
                // requirement is met because this runs inside Schedule.
                blTargets.LoadItems(BlTarget.TargetSorting.DefinitionOrder);

                result.AddRange(blTargets.Select(Create));
            });

            return new CollectionPresenter<Target>(result);
        }
        #endregion

        #region Static Methods

        [SchedulerInvocationRequired]
        internal static Target Create(BlTarget.Target target)
        {
            // A null group or territory on the business target stays null here instead of being
            // wrapped.
            return new Target(target)
            {
                _targetGroup = target.TargetGroup == null ? null : new CodelistItem(target.TargetGroup),
                _territory = target.Territory == null ? null : new Territory(target.Territory)
            };
        }
        #endregion
    }
}
