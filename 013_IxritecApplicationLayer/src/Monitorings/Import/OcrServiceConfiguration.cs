namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    /// <summary>
    /// Access data of the document analysis service, as the application server hands it out.
    /// </summary>
    internal class OcrServiceConfiguration
    {
        internal OcrServiceConfiguration(string key, string endpoint, string locale)
        {
            Key = key;
            Endpoint = endpoint;
            Locale = locale;
        }

        internal string Key { get; }
        internal string Endpoint { get; }
        internal string Locale { get; }
    }
}
