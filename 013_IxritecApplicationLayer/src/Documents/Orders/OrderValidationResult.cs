/*
 * Represents one failed order check in this layer. It carries the result type, an identification
 * of the generic enumeration T, optional custom text and id, a navigation target and a
 * business-layer campaign. The three constructors take this layer's ValidationResultType, the
 * business-layer result type cast by number, or a business-layer enum identification that is
 * converted to T. The campaign is wrapped in this layer's Campaign type only on first read.
 * Hashing combines the same four values that Equals compares.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Infrastructure;
using BlCampaign = Ixritec.BusinessLayer.Campaigns.Campaign;
using BlValidationResultType = Ixritec.BusinessLayer.Infrastructure.ValidationResultType;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// One failed order check, identified by a value of the failure enumeration T. Results with the
    /// same type, identification, custom text and custom id are equal, so sets of results can be
    /// compared.
    /// </summary>
    public class OrderValidationResult<T>
    {
        /// <summary>
        /// The business-layer campaign as received. It is kept so that the wrapper can be created
        /// later, when Campaign is first read.
        /// </summary>
        private readonly BlCampaign _campaign;
        /// <summary>
        /// Cached wrapper around _campaign. It is created on the first read of Campaign and reused
        /// on every later read.
        /// </summary>
        private Campaigns.Campaign _uiCampaign;

        internal OrderValidationResult(ValidationResultType type, T identification, string customValidationText = null, string customValidationId = null, BlCampaign campaign = null, OrderCustomValidationNavigationActionType customValidationNavigationActionType = OrderCustomValidationNavigationActionType.None)
        {
            Type = type;
            Identification = identification;
            CustomValidationText = customValidationText;
            CustomValidationId = customValidationId;
            _campaign = campaign;
            CustomValidationNavigationActionType = customValidationNavigationActionType;
        }

        /// <summary>
        /// The business-layer result type is cast by its number, so each value must have the same
        /// number in both enumerations.
        /// </summary>
        internal OrderValidationResult(BlValidationResultType type, T identification, string customValidationText = null, string customValidationId = null, BlCampaign campaign = null, OrderCustomValidationNavigationActionType customValidationNavigationActionType = OrderCustomValidationNavigationActionType.None)
            : this((ValidationResultType)type, identification, customValidationText, customValidationId, campaign, customValidationNavigationActionType)
        {
        }

        /// <summary>
        /// Takes a business-layer identification and converts it to T by name; a name T does not
        /// have keeps its number.
        /// </summary>
        internal OrderValidationResult(BlValidationResultType type, Enum identification, string customValidationText = null, string customValidationId = null, BlCampaign campaign = null, OrderCustomValidationNavigationActionType customValidationNavigationActionType = OrderCustomValidationNavigationActionType.None)
            : this((ValidationResultType)type, ConvertIdentification(identification), customValidationText, customValidationId, campaign, customValidationNavigationActionType)
        {
        }

        /// <summary>
        /// Unlike the other properties, this one can be changed inside the assembly. Changing it
        /// also changes the result's equality and hash code.
        /// </summary>
        public ValidationResultType Type { get; internal set; }

        public T Identification { get; }

        public string CustomValidationText { get; }

        public string CustomValidationId { get; }

        public OrderCustomValidationNavigationActionType CustomValidationNavigationActionType { get; }

        /// <summary>
        /// The campaign the check is about, or null.
        /// </summary>
        public Campaigns.Campaign Campaign
        {
            get
            {
                // The wrapper is created only once. With no business-layer campaign, _uiCampaign
                // stays null and every read returns null.
                if (_uiCampaign == null && _campaign != null)
                {
                    _uiCampaign = new Campaigns.Campaign(_campaign);
                }

                return _uiCampaign;
            }
        }

        private static T ConvertIdentification(Enum identification)
        {
            // A name T also declares wins over the number: a business-layer value with that name
            // becomes the T value of the same name, even if the numbers differ. If T does not have
            // the name, the integer is cast straight to T, which may give a value T does not name.
            return Enum.IsDefined(typeof(T), identification.ToString())
                ? (T)Enum.Parse(typeof(T), identification.ToString())
                : (T)Enum.ToObject(typeof(T), Convert.ToInt32(identification));
        }

        /// <summary>
        /// Campaign and CustomValidationNavigationActionType are not compared, so two results that
        /// differ only in those are equal. An object of any other type gives false because the as
        /// cast yields null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as OrderValidationResult<T>;
            return other != null
                && Type == other.Type
                && EqualityComparer<T>.Default.Equals(Identification, other.Identification)
                && string.Equals(CustomValidationText, other.CustomValidationText)
                && string.Equals(CustomValidationId, other.CustomValidationId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each part is combined by multiplying the running value by 397 and XORing in the
                // next hash. The unchecked block lets overflow wrap instead of throwing, and null
                // strings contribute 0.
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ EqualityComparer<T>.Default.GetHashCode(Identification);
                hashCode = (hashCode * 397) ^ (CustomValidationText != null ? CustomValidationText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CustomValidationId != null ? CustomValidationId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
