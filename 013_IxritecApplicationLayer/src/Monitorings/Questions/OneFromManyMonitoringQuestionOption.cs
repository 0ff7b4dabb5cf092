using System;
using BlOneFromManyMonitoringQuestionOption = Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Represents presentation one from many question option.
    /// </summary>
    public class OneFromManyMonitoringQuestionOption
    {
        /// <summary>
        /// Options compare by their internal id, not by reference; see Equals.
        /// </summary>
        private readonly BlOneFromManyMonitoringQuestionOption _oneFromManyMonitoringQuestionOption;

        /// <summary>
        /// Constructor for paring BL one from many monitoring question option to AL one from many question
        /// </summary>
        /// <param name="oneFromManyMonitoringQuestionOption">One from many BL monitoring question option</param>
        internal OneFromManyMonitoringQuestionOption(BlOneFromManyMonitoringQuestionOption oneFromManyMonitoringQuestionOption)
        {
            _oneFromManyMonitoringQuestionOption = oneFromManyMonitoringQuestionOption;
        }

        /// <summary>
        /// Gets internal id of current option
        /// </summary>
        public int InternalId
        {
            get { return _oneFromManyMonitoringQuestionOption.MonitoringQuestionOptionInternalId; }
        }

        /// <summary>
        /// Gets value which represents current option
        /// </summary>
        public string Value
        {
            get { return _oneFromManyMonitoringQuestionOption.Value; }
        }

        /// <summary>
        /// Get referenced BL one from many option
        /// </summary>
        internal BlOneFromManyMonitoringQuestionOption BlOneFromManyMonitoringQuestionOption { get { return _oneFromManyMonitoringQuestionOption; } }

        /// <summary>
        /// Returns true if obj is equal to this. Compares monitoring question option internal ids of this and obj.
        /// Returns false if obj is null.
        /// </summary>
        /// <param name="obj">Object which we want to compare</param>
        public override bool Equals(object obj)
        {
            // Any object that is not an option, including null, becomes null here and returns
            // false.
            OneFromManyMonitoringQuestionOption comparedOneFromManyQuestionOption = obj as OneFromManyMonitoringQuestionOption;
            if (comparedOneFromManyQuestionOption == null)
                return false;
            // When both sides wrap a business layer option, equality is decided by the option
            // internal id alone.
            if (BlOneFromManyMonitoringQuestionOption != null && comparedOneFromManyQuestionOption.BlOneFromManyMonitoringQuestionOption != null)
                return BlOneFromManyMonitoringQuestionOption.MonitoringQuestionOptionInternalId == comparedOneFromManyQuestionOption.BlOneFromManyMonitoringQuestionOption.MonitoringQuestionOptionInternalId;
            // If either wrapped option is null, this falls back to reference equality. GetHashCode
            // is overridden to match.
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns hash code consistent with Equals, based on the option internal id when a business layer option is wrapped.
        /// </summary>
        public override int GetHashCode()
        {
            if (BlOneFromManyMonitoringQuestionOption != null)
                return BlOneFromManyMonitoringQuestionOption.MonitoringQuestionOptionInternalId.GetHashCode();
            return base.GetHashCode();
        }
    }
}
