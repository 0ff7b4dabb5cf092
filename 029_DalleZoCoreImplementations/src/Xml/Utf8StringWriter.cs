/*
 * A StringWriter that reports UTF-8, so an XmlWriter writing to it declares utf-8 instead of
 * utf-16.
 */
using System.IO;
using System.Text;

namespace DalleZo.Core.Implementations.Xml
{
    internal sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
