/*
 * Raised for missing nodes, paths or attributes; only this assembly can construct it.
 */
using System;

namespace DalleZo.Core.Implementations.Xml
{
    public class XmlDocumentException : Exception
    {
        internal XmlDocumentException(string message)
            : base(message)
        {
        }
    }
}
