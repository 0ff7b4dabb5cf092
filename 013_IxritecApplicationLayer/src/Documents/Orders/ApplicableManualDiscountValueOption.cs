/*
 * Presents one selectable value of a manual discount. It is filled either from an option already
 * applied to an order or from an option of a discount definition. Both paths copy the value,
 * description and ids through their own Set...Properties method, and for surcharges the value is
 * shown as its absolute amount. Equality uses the pair of discount id and option id.
 */
using System;
using ApplicableManualDiscountOptionBusinessLayer = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualDiscountValueOption;
using ManualDiscountOptionBusinessLayer = Ixritec.BusinessLayer.Discounts.ManualDiscountValueOption;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
	public class ApplicableManualDiscountValueOption
	{
		private readonly ManualDiscountOptionBusinessLayer _manualDiscountValueOption;
		private ApplicableManualDiscountOptionBusinessLayer _applicableManualDiscountValueOption;
		/// <summary>
		/// Fixed at construction; it decides on every refresh whether Value is turned positive.
		/// </summary>
		private bool _isSurcharge;

		internal ApplicableManualDiscountValueOption(ApplicableManualDiscountOptionBusinessLayer applicableManualDiscountValueOption, bool isSurcharge)
		{
			this._applicableManualDiscountValueOption = applicableManualDiscountValueOption;
			_isSurcharge = isSurcharge;
			SetApplicableManualDiscountProperties();
		}

		internal ApplicableManualDiscountValueOption(ManualDiscountOptionBusinessLayer manualDiscountDefinition, bool isSurcharge)
		{
			_manualDiscountValueOption = manualDiscountDefinition;
			_isSurcharge = isSurcharge;
			SetManualDiscountValueOptionProperties();
		}
		internal ApplicableManualDiscountOptionBusinessLayer BlApplicableManualDiscountValueOption
		{
			get
			{
				return _applicableManualDiscountValueOption;
			}
			// Assigning a non-null option refreshes all public properties from it. Assigning null
			// keeps the values of the previous option.
			set
			{
				this._applicableManualDiscountValueOption = value;
				if (_applicableManualDiscountValueOption != null)
				{
					SetApplicableManualDiscountProperties();
				}
			}
		}

		public decimal? Value { get; private set; }

		public string Description { get; private set; }

		public int InternalId { get; private set; }

		internal int DiscountInternalId { get; private set; }

		/// <summary>
		/// Two options match only if both DiscountInternalId and InternalId agree. For example,
		/// option 3 of discount 10 differs from option 3 of discount 11.
		/// </summary>
		public override bool Equals(object obj)
		{
			var result = false;
			ApplicableManualDiscountValueOption otherApplicableManualDiscountValueOption = obj as ApplicableManualDiscountValueOption;
			if (otherApplicableManualDiscountValueOption != null)
			{
				result = DiscountInternalId == otherApplicableManualDiscountValueOption.DiscountInternalId && InternalId == otherApplicableManualDiscountValueOption.InternalId;
			}
			return result;
		}

		private void SetManualDiscountValueOptionProperties()
		{
			decimal? manualDiscountValue = _manualDiscountValueOption.Value;
			// For a surcharge, a stored -2.5 is shown as 2.5 and null stays null. For a normal
			// discount the value passes through unchanged, sign included.
			Value = !_isSurcharge ? manualDiscountValue : manualDiscountValue.HasValue ? Math.Abs(manualDiscountValue.Value) : (decimal?)null;
			Description = _manualDiscountValueOption.Description;
			InternalId = _manualDiscountValueOption.ManualDiscountValueOptionInternalId;
			DiscountInternalId = _manualDiscountValueOption.DiscountInternalId;
		}

		private void SetApplicableManualDiscountProperties()
		{
			decimal? manualDiscountValue = _applicableManualDiscountValueOption.Value;
			// Same sign conversion as for definition options, applied to the option attached to
			// the order.
			Value = !_isSurcharge ? manualDiscountValue : manualDiscountValue.HasValue ? Math.Abs(manualDiscountValue.Value) : (decimal?)null;
			Description = _applicableManualDiscountValueOption.Description;
			InternalId = _applicableManualDiscountValueOption.ManualDiscountValueOptionInternalId;
			DiscountInternalId = _applicableManualDiscountValueOption.DiscountInternalId;
		}
	}
}
