/*
 * Four string fields for an XML-configured SQL query; a default instance leaves all four null.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure
{
    internal struct XmlConfigurationSqlParameters
    {
        internal string SqlStatement;
        internal string SqlField;
        internal string Text;
        internal string Type;
    }
}
