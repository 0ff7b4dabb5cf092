/*
 * Holds one row of the compensated total by reason. A row is either tied to a reason codelist
 * item, or it is an "Other" row from the parameterless constructor, whose Reason stays null. Only
 * the statistics layer sets the amount.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class CompensatedTotalValueByReasonStatistics
    {
        #region Constructor
        private CodelistItem _reasonItem;
        private readonly TypeOfCompensatedTotalValueByReasonStatistics _type;

        internal CompensatedTotalValueByReasonStatistics(CodelistItem reasonItem)
        {
            this._reasonItem = reasonItem;
            _type = TypeOfCompensatedTotalValueByReasonStatistics.CompensatedReason;
        }
        /// <summary>
        /// Leaves Reason null; callers tell this row apart by Type being Other.
        /// </summary>
        internal CompensatedTotalValueByReasonStatistics()
        {
            _type = TypeOfCompensatedTotalValueByReasonStatistics.Other;
        }
        #endregion

        #region Get Properties

        public CodelistItem Reason { get { return this._reasonItem; } }
        public TypeOfCompensatedTotalValueByReasonStatistics Type { get { return this._type; } }
        /// <summary>
        /// The amount excludes VAT and is filled in after construction.
        /// </summary>
        public decimal CompensatedTotalValueWithoutVAT { get; internal set; }

        #endregion
    }
}
