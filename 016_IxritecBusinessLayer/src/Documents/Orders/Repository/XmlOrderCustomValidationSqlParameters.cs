/*
 * Copies the SQL statement, field and text out of an optional XML configuration struct into
 * settable properties; with no configuration they stay null, and NavigationAction is set only
 * through its setter.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class XmlOrderCustomValidationSqlParameters
    {
        internal XmlOrderCustomValidationSqlParameters(XmlConfigurationSqlParameters? xmlConfigurationSqlParameters)
        {
            // The parameter is a nullable struct, so reading .Value without this check would throw
            // when it is null.
            if (xmlConfigurationSqlParameters != null)
            {
                SqlStatement = xmlConfigurationSqlParameters.Value.SqlStatement;
                SqlField = xmlConfigurationSqlParameters.Value.SqlField;
                Text = xmlConfigurationSqlParameters.Value.Text;
            }
        }

        internal string SqlStatement { get; set; }

        internal string SqlField { get; set; }

        internal string Text { get; set; }

        internal string NavigationAction { get; set; }
    }
}
