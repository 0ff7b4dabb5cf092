namespace Ixritec.ApplicationLayer.Monitorings.Configurations.Xml
{
    /// <summary>
    /// Attribute names read from the configuration XML. Renaming a constant changes which attribute
    /// is read, so existing settings would no longer match.
    /// </summary>
    internal class XmlConfigurationAtributes
    {
        #region Атрибуты встроенных фильтров

        /// <summary>
        /// Значение фильтра
        /// </summary>
        internal const string ValueString = "Value";

        /// <summary>
        /// Параметр встроенного фильтра
        /// </summary>
        internal const string ParameterString = "Parameter";

        #endregion

        #region Атрибуты встроенных флагов
        /// <summary>
        /// Цвет флага
        /// </summary>
        internal const string ColorString = "Color";

        /// <summary>
        /// Поле, хранящее идентификатор встроенного флага
        /// </summary>
        internal const string IdString = "Id";

        #endregion
    }
}
