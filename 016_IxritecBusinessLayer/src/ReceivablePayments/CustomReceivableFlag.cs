/*
 * Evaluates a configured custom flag once, when it is constructed. The flag's SQL statement is run
 * through the open item's configuration repository, and the named boolean field of the returned
 * row becomes IsActive; the extension id and display text are kept alongside it. The value is not
 * evaluated again afterwards.
 */
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class CustomReceivableFlag
    {
        internal CustomReceivableFlag(OpenItem openItem, string extensionId, string text, string sqlStatement, string sqlField)
        {
            using (DbDataReaderRow resultRow = openItem.ReceivablePaymentConfigurationRepository.Value
                .GetResultCustomSqlStatement(sqlStatement, null, null))
            {
                // No result row, or a null field, means inactive.
                IsActive = resultRow != null && resultRow.GetBoolValue(sqlField) == true;
            }

            ExtensionId = extensionId;
            Text = text;
        }

        public string Text { get; internal set; }
        public bool IsActive { get; internal set; }
        public string ExtensionId { get; internal set; }
    }
}
