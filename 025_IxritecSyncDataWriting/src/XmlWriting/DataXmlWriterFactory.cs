/*
 * Creates a new DataXmlWriter per call, which at once writes the Data start element and package
 * id.
 */
using System;

namespace Ixritec.Sync.DataWriting.XmlWriting
{
    public class DataXmlWriterFactory : IDataXmlWriterFactory
    {
        public IDataXmlWriter Create(IDataDestination dataDestination, Guid packageId)
        {
            return new DataXmlWriter(dataDestination, packageId);
        }
    }
}
