/*
 * Builds a package writer bound to one destination and package id.
 */
using System;

namespace Ixritec.Sync.DataWriting.XmlWriting
{
    public interface IDataXmlWriterFactory
    {
        IDataXmlWriter Create(IDataDestination dataDestination, Guid packageId);
    }
}
