/*
 * Base for product flags that fixes the active state and the colour at construction. The colour is
 * parsed once from text into MonitoringProductFlagColors.
 */
using System;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    public abstract class MonitoringProductFlag
    {
        private readonly bool _isActive;
        private readonly MonitoringProductFlagColors _color;

        internal MonitoringProductFlag(bool isActive, string color)
        {
            _isActive = isActive;
            _color = GetColorEnum(color);
        }

        #region Properties
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
        }

        public MonitoringProductFlagColors Color
        {
            get
            {
                return _color;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Null, empty or whitespace text falls back to Red. Any other text goes to Enum.Parse,
        /// which is case-sensitive here, so a misspelled name throws ArgumentException out of the
        /// constructor.
        /// </summary>
        private MonitoringProductFlagColors GetColorEnum(string colorText)
        {
            var color = MonitoringProductFlagColors.Red;

            if (!string.IsNullOrWhiteSpace(colorText))
            {
                color = (MonitoringProductFlagColors)Enum.Parse(typeof(MonitoringProductFlagColors), colorText);
            }

            return color;
        }
        #endregion
    }
}
