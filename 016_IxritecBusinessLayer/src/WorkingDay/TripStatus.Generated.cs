namespace Ixritec.BusinessLayer.WorkingDay
{
    using DalleZo.Core.Implementations;
    
    /// <summary>
    /// Статус поездки 
    /// GENERATED: DO NOT EDIT
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("", "")]
    public enum TripStatus: int
    {
        /// <summary>
        /// Не стартована 
        /// </summary>
        NotStarted = 0,

        /// <summary>
        /// Идет 
        /// </summary>
        Running = 1,

        /// <summary>
        /// Завершена 
        /// </summary>
        Finished = 2,
    }
}
