namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Generická trieda pre výsledky služieb aktivít.
    /// </summary>
    /// <typeparam name="T">Typ návratovej hodnoty služby.</typeparam>
    public class RequestActivityServiceResult<T>
    {
        /// <summary>
        /// Konštruktor triedy RequestActivityServiceResult.
        /// </summary>
        public RequestActivityServiceResult(T value, RequestActivityServiceResultType type)
        {
            // Value may still be set when Type reports a failure, so callers should check Type
            // before using Value.
            Value = value;
            Type = type;
        }

        /// <summary>
        /// ENum s výsledkami requestu voči služby.
        /// </summary>
        public RequestActivityServiceResultType Type { get; }

        /// <summary>
        /// Návratová hodnota služby.
        /// </summary>
        public T Value { get; }
    }
}
