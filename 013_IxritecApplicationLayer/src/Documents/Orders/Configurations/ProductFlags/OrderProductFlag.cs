/*
 * Base for evaluated product flags: it stores the active state and converts the configured colour
 * text into an OrderProductFlagColors value once, in the constructor, so both properties are
 * read-only afterwards.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    public abstract class OrderProductFlag
    {
        #region Fields

        private readonly bool _isActive;

        private readonly OrderProductFlagColors _color;

        #endregion

        #region Constructors

        protected OrderProductFlag(bool isActive, string color)
        {
            this._isActive = isActive;

            this._color = GetColorEnum(color);
        }

        #endregion

        #region Public Properties

        public bool IsActive
        {
            get
            {
                return this._isActive;
            }
        }

        public OrderProductFlagColors Color
        {
            get
            {
                return this._color;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Null, empty or whitespace text yields Red. Any other text goes through Enum.Parse, which
        /// matches member names case-sensitively and throws ArgumentException when nothing matches,
        /// so a bad colour in the configuration makes flag construction fail.
        /// </summary>
        private OrderProductFlagColors GetColorEnum(string colorText)
        {
            OrderProductFlagColors color = OrderProductFlagColors.Red;

            if (!string.IsNullOrWhiteSpace(colorText))
            {
                color = (OrderProductFlagColors)Enum.Parse(typeof(OrderProductFlagColors), colorText);
            }

            return color;
        }

        #endregion
    }
}
