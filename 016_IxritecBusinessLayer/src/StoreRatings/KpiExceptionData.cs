namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa agregująca wyjątki wskaźnika KPI gotowe do konkretnego formatowania.
    /// </summary>
    public abstract class KpiExceptionData
    {
        /// <summary>
        /// Typ wyjątku.
        /// </summary>
        public KpiExceptionDataType ExceptionDataType { get; protected set; }
        /// <summary>
        /// Ilość wyjątków.
        /// </summary>
        public int Count { get; protected set; }
        /// <summary>
        /// Constructed only through subclasses, which set the type and count.
        /// </summary>
        protected KpiExceptionData() { }
    }
}
