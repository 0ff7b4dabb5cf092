/*
 * Wraps a merged-result XML document whose root is MergedResult and reads the session id, stitched
 * photo size, merged data and error text from it. The constructor parses the text and keeps the
 * root, and each getter then looks up its child element on demand, so nothing else is cached.
 */
using System;
using System.Xml.Linq;

namespace AndroidRallatoService.Monitorings
{
    internal class SendMergedResultXml
    {
        internal const string ElementMergedResult = "MergedResult";
        internal const string ElementSessionId = "SessionId";
        private const string ElementStitchedPhotoHeight = "StitchedPhotoHeight";
        private const string ElementStitchedPhotoWidth = "StitchedPhotoWidth";
        private const string ElementError = "Error";
        private const string ElementData = "Data";

        private readonly XmlReader _xmlReader;
        private readonly XElement _mainElement;

        internal SendMergedResultXml(string xmlText)
        {
            // Parsing happens once here, so every getter below works on the same root element.
            _xmlReader = new XmlReader(xmlText, ElementMergedResult);
            _mainElement = _xmlReader.GetMainElement();
        }

        /// <summary>
        /// The SessionId text must be a GUID, or the Guid constructor throws.
        /// </summary>
        internal Guid SessionId() =>
            new Guid(_xmlReader.GetElement(_mainElement, ElementSessionId).Value);

        internal int GetStitchedPhotoWidth()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementStitchedPhotoWidth);
            // Calling .Value on the nullable result throws InvalidOperationException when the
            // reader yields null, so width and height are required values.
            return _xmlReader.GetElementIntValue(element).Value;
        }

        internal int GetStitchedPhotoHeight()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementStitchedPhotoHeight);
            return _xmlReader.GetElementIntValue(element).Value;
        }

        internal string GetData()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementData);
            return _xmlReader.GetElementStringValue(element);
        }
        internal string GetError()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementError);
            return _xmlReader.GetElementStringValue(element);
        }
    }
}
