namespace Ixritec.ApplicationLayer.Monitorings.Configurations.Xml
{
    /// <summary>
    /// One configured sort entry. For built-in entries, Identifier must match one of the names
    /// handled in ProductListConfiguration. Other entries are looked up as custom sortings.
    /// </summary>
    public class SortingXmlData
    {
        internal SortingXmlData(string identifier, bool isBuiltIn)
        {
            Identifier = identifier;
            IsBuiltIn = isBuiltIn;
        }

        /// <summary>
        /// Уникальный идентификатор сортировки
        /// </summary>
        internal string Identifier { get; private set; }

        /// <summary>
        /// Признак типа сортировки. Если IsBuiltIn = true, то сортировка встроенная. Иначе выполняется поиск для пользовательских сортировок
        /// </summary>
        internal bool IsBuiltIn { get; private set; }
    }
}
