namespace Ixritec.ApplicationLayer.Monitorings.Configurations.Xml
{
    /// <summary>
    /// Класс, идентифицирующий флаг
    /// </summary>
    public class ProductFlagsXmlData
    {
        /// <summary>
        /// Инициализирует новый объект класса ProductFlagsXmlData
        /// </summary>
        /// <param name="id">Уникальный идентификатор флага</param>
        /// <param name="color">Строка с кодом цвета флага, например #55ff0000</param>
        /// <param name="isBuiltIn">Тип флага</param>
        public ProductFlagsXmlData(string id, string color, bool isBuiltIn)
        {
            Id = id;
            Color = color;
            IsBuiltIn = isBuiltIn;
        }

        /// <summary>
        /// Уникальный идентификатор флага
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Строка с кодом цвета флага, например #55ff0000
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Признак типа флага. Если IsBuiltIn = true, то флаг встроенный
        /// </summary>
        public bool IsBuiltIn { get; private set; }
    }
}
